// The first scene, as its scene file would hold it: one object per manager, the objects found by
// name, its data (language file, cars, difficulty table, avatars) and the few links a job needs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class FirstScene
{
	static readonly string dataFolder = Path.Combine(AppContext.BaseDirectory, "Data");

	// The scene's prefabs, under an inactive folder: only their copies come to life.
	static Transform prefabs;

	public static void Load()
	{
		// As a scene load does: the objects are made inactive, their data set, then they come to life.
		List<GameObject> roots = new List<GameObject>();
		// The language comes first: the screens under GameManager localize their texts as they wake.
		LanguageManager language = Make<LanguageManager>(roots, "LanguageManager");
		GameManager game = Make<GameManager>(roots, "GameManager");
		game.gameObject.AddComponent<PauseManager>();
		Make<BackendManager>(roots, "BackendManager");
		Make<TimeManager>(roots, "TimeManager");
		PurchaseManager purchases = Make<PurchaseManager>(roots, "PurchaseManager");
		Make<FuelManager>(roots, "FuelManager");
		Make<FacebookManager>(roots, "FacebookManager");
		AvatarManager avatars = Make<AvatarManager>(roots, "AvatarManager");
		Make<UnityAdsManager>(roots, "UnityAdsManager");
		Make<GoogleAdsManager>(roots, "GoogleAdsManager");
		Make<NotificationManager>(roots, "NotificationManager");
		Make<LogManager>(roots, "LogManager");
		SceneryTrackList trackLists = Make<SceneryTrackList>(roots, "SceneryTrackList");
		Make<SimulationSystem>(roots, "SimulationSystem");
		Make<GoogleAnalyticsV4>(roots, "GoogleAnalyticsV4");
		// The game data tool: it prints the game's configuration at the start and removes itself.
		Make<GenerateGameDataJSON>(roots, "GenerateGameDataJSON");
		// Found by name: the cars screen's camera.
		Make<Camera>(roots, "UIcamera");
		// The two sort anchors of the UI that the loading panel moves between, outside the panel itself.
		Transform sortTop = new GameObject("SortTop").transform;
		Transform sortBottom = new GameObject("SortBottom").transform;
		GameObject folder = new GameObject("Prefabs");
		folder.SetActive(false);
		prefabs = folder.transform;

		language.languageFile = new TextAsset(File.ReadAllText(Path.Combine(dataFolder, "lang.json")));
		game.availableCars = LoadCars(Path.Combine(dataFolder, "cars.json"));
		// A single race's rivals: RaceManager.InitGrid reads the row of the player's star count (0-150),
		// the chances that the third, second and first rival is held back.
		game.difficultyLevels = new TextAsset(File.ReadAllText(Path.Combine(dataFolder, "difficulty.txt")));
		// The avatar pictures: AvatarManager picks one of 15 default avatars by id, and the matchmaking
		// roller of the challenge screen cycles through the fake ones.
		avatars.defaultAvatars = Blanks("avatar_", 15);
		avatars.fakeRollerAvatars = Blanks("roller_", 15);
		game.guiElements.loadingPanel.SortTop = sortTop;
		game.guiElements.loadingPanel.SortBottom = sortBottom;
		// The age popup's InputField shows its text in ageText and keeps the age in range as the edit ends.
		GUIAgePopup agePopup = game.guiElements.agePopup;
		agePopup.inputField.textComponent = agePopup.ageText;
		agePopup.inputField.onEndEdit.AddListener(delegate { agePopup.EditAge(); });
		LinkEconomy(game.guiElements, purchases, trackLists);
		LinkOnline(game.guiElements);
		LinkMenus(game.guiElements);

		// Every screen holds its content under its AnimationHandle, hidden until the screen fades in.
		foreach (FieldInfo field in typeof(GameManager.GUIElements).GetFields())
		{
			if (field.GetValue(game.guiElements) is MonoBehaviour screen)
				screen.transform.Find("AnimationHandle").gameObject.SetActive(false);
		}

		foreach (GameObject root in roots)
			root.SetActive(true);
	}

	// The links of the popup, the shop and the scenery and track lists.
	static void LinkEconomy(GameManager.GUIElements gui, PurchaseManager purchases, SceneryTrackList lists)
	{
		// Each popup button sits with its label in a group that the popup shows or hides.
		GUICustomizablePopup popup = gui.customPopup;
		Group(popup.transform, popup.leftButton, popup.leftTextObject);
		Group(popup.transform, popup.centerButton, popup.centerTextObject);
		Group(popup.transform, popup.rightButton, popup.rightTextObject);
		Group(popup.transform, popup.closeButton);

		// The cars screen's labels are on the buttons and bar they name.
		GUIScreenCars cars = gui.carsView;
		Label(cars.buttonUse, cars.textUse);
		Label(cars.buttonSelected, cars.textSelected);
		Label(cars.buttonLocked, cars.textLocked);
		Label(cars.buttonPrice, cars.textPriceButton);
		Label(cars.orPurchaseStatusBar, cars.textOrPurchase);
		Label(cars.buttonBuy, cars.textBuy);
		// The buy button that a tap on the price shows holds the Button its purchase listens on.
		cars.buttonBuyComponent.transform.SetParent(cars.buttonBuy.transform, false);

		// Each repair cost of the garage shows in its group, hidden once the part is full.
		GUIScreenGarage garage = gui.garageView;
		Label(garage.gripCostGroup, garage.gripCostText);
		Label(garage.suspCostGroup, garage.suspCostText);
		Label(garage.brakeCostGroup, garage.brakeCostText);
		Label(garage.accelCostGroup, garage.accelCostText);
		Label(garage.speedCostGroup, garage.speedCostText);

		// The slot machine's three pull arrows; a value bar each for cash, fuel and energy (coins are
		// the default); the offer bundles are pages of the shop's offer section.
		GUIScreenShop shop = gui.shopView;
		Label(shop.removeAdsShopButton, shop.textRemoveAds);
		Label(shop.offerButton, shop.textSpecialOffer);
		shop.arrows = new Image[] { Part<Image>(shop.transform, "Arrow1"), Part<Image>(shop.transform, "Arrow2"), Part<Image>(shop.transform, "Arrow3") };
		shop.cashBar.AddComponent<GUIValueContainer>().valueItem = GUIValueContainer.ValueItem.Cash;
		shop.fuelBar.AddComponent<GUIValueContainer>().valueItem = GUIValueContainer.ValueItem.Fuel;
		shop.energyBar.AddComponent<GUIValueContainer>().valueItem = GUIValueContainer.ValueItem.Energy;
		purchases.bundleScroller.SetParent(shop.shopOffer.transform, false);

		// The packs of the shop's sections, under its AnimationHandle: each section's _0 pack for a
		// rewarded ad, the store's coin, cash and fuel products, the energy packs for coins. A title is
		// what the pack grants, where the code says it (UnityAdsManager, PurchaseManager, BuyEnergy).
		Transform handle = shop.transform.Find("AnimationHandle");
		foreach (GameObject section in new[] { shop.shopCoin, shop.shopCash, shop.shopFuel, shop.shopEnergy })
			section.transform.SetParent(handle, false);
		string[] coins = { "50", "12000", "33000", "72000", "150000", "500000", "1250000" };
		string[] cash = { "1", "100", "300", "700", "1500", "5000", "12500" };
		string[] fuel = { "0", "1", "6", "7", "5" };
		string[] energy = { "2", "5", "15", "30", "50", "80" };
		string[] energyPrices = { null, "5500", "15000", "25000", "37500", "50000" };
		for (int i = 0; i < coins.Length; i++)
			ShopEntry(shop.shopCoin, "coin_" + i, coins[i], null, i > 0, shop.BuyCoin);
		for (int i = 0; i < cash.Length; i++)
			ShopEntry(shop.shopCash, "buck_" + i, cash[i], null, i > 0, shop.BuyCash);
		for (int i = 0; i < fuel.Length; i++)
			ShopEntry(shop.shopFuel, "fuel_" + fuel[i], i == 0 ? "2" : null, null, i > 0, shop.BuyFuel);
		for (int i = 0; i < energy.Length; i++)
			ShopEntry(shop.shopEnergy, i.ToString(), energy[i], energyPrices[i], false, shop.BuyEnergy);
		shop.fuelAdElement = shop.shopFuel.transform.Find("ShopEntry_fuel_0").gameObject;
		shop.adElements = new[] { shop.shopCoin.transform.Find("ShopEntry_coin_0").gameObject, shop.shopCash.transform.Find("ShopEntry_buck_0").gameObject,
			shop.fuelAdElement, shop.shopEnergy.transform.Find("ShopEntry_0").gameObject };

		// Prefabs: the instant offer page (an info page: sized by its LayoutElement), the bubble pages
		// and the bubbles.
		INFO_InstantOffer instantOffer = Part<INFO_InstantOffer>(prefabs, "Page_InstantOffer");
		instantOffer.bundlePage.isInstantOffer = true;
		instantOffer.gameObject.AddComponent<LayoutElement>();
		gui.infoView.pageInstantOffer = instantOffer.gameObject;
		GameObject[] pages = { Part<PAGESceneryMain>(prefabs, "Page_SceneryMain").gameObject, Part<PAGESceneryLocked>(prefabs, "Page_SceneryLocked").gameObject, Part<PAGETrackMain>(prefabs, "Page_TrackMain").gameObject };
		ITEMScenery scenery = Part<ITEMScenery>(prefabs, "ItemScenery");
		scenery.pageManager.availablePages = pages;
		lists.itemScenery = scenery.gameObject;
		ITEMTrack track = Part<ITEMTrack>(prefabs, "ItemTrack");
		track.pageManager.availablePages = pages;
		lists.itemTrack = track.gameObject;

		// The bubbles go in the lists of the screens, each track list in its scroll view, with an
		// unlock bubble first.
		GUIScrollerSelectScenery sceneries = gui.scrollerSelectScenery;
		GUIScrollerSelectTrack tracks = gui.scrollerSelectTrack;
		lists.sceneryScroller = sceneries.scrollGroup;
		lists.circuitScroller = tracks.scrollerCircuit;
		lists.countryScroller = tracks.scrollerCountry;
		lists.coastScroller = tracks.scrollerCoast;
		lists.desertScroller = tracks.scrollerDesert;
		lists.mountainScroller = tracks.scrollerMountain;
		tracks.scrollerCircuit.transform.SetParent(tracks.tracksCircuit.transform, false);
		tracks.scrollerCountry.transform.SetParent(tracks.tracksCountry.transform, false);
		tracks.scrollerCoast.transform.SetParent(tracks.tracksCoast.transform, false);
		tracks.scrollerDesert.transform.SetParent(tracks.tracksDesert.transform, false);
		tracks.scrollerMountain.transform.SetParent(tracks.tracksMountain.transform, false);
		Unlock(sceneries.unlockBubble, sceneries.scrollGroup, ITEMUnlock.Mode.Sceneries, 0);
		Unlock(tracks.unlockBubbleCircuit, tracks.scrollerCircuit, ITEMUnlock.Mode.Tracks, 100);
		Unlock(tracks.unlockBubbleCountry, tracks.scrollerCountry, ITEMUnlock.Mode.Tracks, 200);
		Unlock(tracks.unlockBubbleCoast, tracks.scrollerCoast, ITEMUnlock.Mode.Tracks, 300);
		Unlock(tracks.unlockBubbleDesert, tracks.scrollerDesert, ITEMUnlock.Mode.Tracks, 400);
		Unlock(tracks.unlockBubbleMountain, tracks.scrollerMountain, ITEMUnlock.Mode.Tracks, 500);
	}

	// The challenge screen's ten bet chips (50 to 5M), the challenge detail's track bubble page and
	// the tournament ladder's podium (its first three rows).
	static void LinkOnline(GameManager.GUIElements gui)
	{
		// The labels on what they name: the empty list's note, the rematch and Facebook buttons, the
		// ladder's week, result and next-week groups.
		Label(gui.challengeView.noChallengesText, gui.challengeView.textNoChallenges);
		Label(gui.challengeDetailView.buttonRematch, gui.challengeDetailView.textRematch);
		Label(gui.friendListView.FBInviteButton, gui.friendListView.textInvite);
		Label(gui.friendListView.FBConnectButton, gui.friendListView.textLogin, gui.friendListView.textLoginPrize);
		GUIScreenTournamentLadder ladderView = gui.tournamentLadderView;
		Label(ladderView.tournamentCurrentGroup, ladderView.currentTour, ladderView.currentTime);
		Label(ladderView.tournamentResultGroup, ladderView.resultTour);
		Label(ladderView.tournamentNextGroup, ladderView.resultTime);
		for (int i = 1; i <= 10; i++)
			Part<ENTRYChallengeBet>(gui.challengeView.ficheList, "Bet" + i);
		gui.challengeDetailView.pageManager.availablePages = new[] { Part<PAGEChallengeMain>(prefabs, "Page_ChallengeMain").gameObject };
		Transform ladder = gui.tournamentLadderView.transform.Find("AnimationHandle");
		gui.tournamentLadderView.entriesPodium = new GUITournamentEntry[3];
		for (int i = 0; i < 3; i++)
		{
			gui.tournamentLadderView.entriesPodium[i] = Part<GUITournamentEntry>(ladder, "Podium" + (i + 1));
			gui.tournamentLadderView.entriesPodium[i].isPodium = true;
		}
	}

	// The info panel's pages scroll in its ScrollRect, snapped page by page; its level-up page (sized by
	// its LayoutElement, as every page) shows the prize on a page of its own.
	static void LinkMenus(GameManager.GUIElements gui)
	{
		// The labels on the buttons they name: the pause panel's, the age popup's OK, the main menu's
		// Facebook login bubble.
		Label(gui.pauseView.restartButton, gui.pauseView.textRestart);
		Label(gui.pauseView.exitButton, gui.pauseView.textExit);
		Label(gui.agePopup.buttonObject, gui.agePopup.buttonText);
		Label(gui.scrollerMainMenu.fbBubbleGroupLogin, gui.scrollerMainMenu.textLogin, gui.scrollerMainMenu.textLoginPrize);
		GUIInfo info = gui.infoView;
		info.scroller.SetParent(info.scrollRect.transform, false);
		info.scrollRect.gameObject.AddComponent<GUISnapScroller>().group = info.scroller;
		INFO_LevelUp levelUp = Part<INFO_LevelUp>(prefabs, "Page_LevelUp");
		levelUp.gameObject.AddComponent<LayoutElement>();
		levelUp.pageManager.availablePages = new[] { Part<PAGESingleLevelPrize>(prefabs, "Page_SingleLevelPrize").gameObject };
		info.pageLevelUp = levelUp.gameObject;
	}

	// A pack: a tap on it shows its confirm button, a second one within 2 s buys it. The _0 packs play
	// a rewarded ad; in-app ones take their price from the store.
	static void ShopEntry(GameObject section, string id, string title, string price, bool inApp, UnityAction<string> buy)
	{
		GUIShopEntry entry = Part<GUIShopEntry>(section.transform, "ShopEntry_" + id);
		entry.id = id;
		entry.title = title;
		entry.price = price;
		entry.inAppPurchase = inApp;
		entry.buyWithAd = !inApp && price == null;
		entry.buttonAction.AddListener(delegate { buy(id); });
		entry.gameObject.AddComponent<Button>().onClick.AddListener(entry.PressThis);
	}

	// The lists ask their children for components they may not have: an unlock bubble holds what it
	// uses and is no placeholder, so nothing else is made on request (the bubble prefabs neither).
	static void Unlock(ITEMUnlock bubble, GameObject list, ITEMUnlock.Mode mode, int sceneryID)
	{
		bubble.mode = mode;
		bubble.sceneryID = sceneryID;
		bubble.gameObject.AddComponent<CanvasGroup>();
		bubble.gameObject.AddComponent<LayoutElement>();
		bubble.gameObject.isPlaceholder = false;
		bubble.transform.SetParent(list.transform, false);
	}

	// A label sits on the object it names, so it shows and hides with it.
	static void Label(GameObject owner, params Text[] labels)
	{
		foreach (Text label in labels)
			label.transform.SetParent(owner.transform, false);
	}

	static T Part<T>(Transform owner, string name) where T : Component
	{
		GameObject obj = new GameObject(name);
		obj.transform.SetParent(owner, false);
		return obj.AddComponent<T>();
	}

	static void Group(Transform owner, params Component[] members)
	{
		Transform group = Part<Transform>(owner, members[0].name + "Group");
		foreach (Component member in members)
			member.transform.SetParent(group, false);
	}

	static T Make<T>(List<GameObject> roots, string name) where T : Component
	{
		GameObject obj = new GameObject(name);
		obj.SetActive(false);
		roots.Add(obj);
		return obj.AddComponent<T>();
	}

	static Texture2D[] Blanks(string name, int count)
	{
		Texture2D[] textures = new Texture2D[count];
		for (int i = 0; i < count; i++)
			textures[i] = new Texture2D(8, 8) { name = name + (i + 1) };
		return textures;
	}

	// Each entry of cars.json is a car prefab: a Car component whose fields are the entry's keys, and
	// the renderer its model held.
	static List<GameObject> LoadCars(string path)
	{
		List<GameObject> cars = new List<GameObject>();
		foreach (Hashtable entry in (ArrayList)JSON.JsonDecode(File.ReadAllText(path)))
		{
			GameObject obj = new GameObject("Car_" + entry["ID"]);
			obj.transform.SetParent(prefabs);
			obj.AddComponent<MeshRenderer>();
			Set(obj.AddComponent<Car>(), entry);
			cars.Add(obj);
		}
		return cars;
	}

	static void Set(object target, Hashtable values)
	{
		foreach (DictionaryEntry entry in values)
		{
			FieldInfo field = target.GetType().GetField((string)entry.Key);
			field.SetValue(target, Value(entry.Value, field.FieldType));
		}
	}

	static object Value(object json, Type type)
	{
		if (type == typeof(ObscuredString))
			return (ObscuredString)(string)json;
		if (type == typeof(ObscuredInt))
			return (ObscuredInt)(int)(double)json;
		if (type == typeof(ObscuredFloat))
			return (ObscuredFloat)(float)(double)json;
		if (type == typeof(ObscuredBool))
			return (ObscuredBool)(bool)json;
		if (type.IsEnum)
			return Enum.Parse(type, (string)json);
		if (type == typeof(Color))
		{
			Hashtable c = (Hashtable)json;
			return new Color((float)(double)c["r"], (float)(double)c["g"], (float)(double)c["b"], (float)(double)c["a"]);
		}
		if (type.IsArray)
		{
			// Elements are made as a scene's serialized ones (a new filled instance), then set.
			ArrayList list = (ArrayList)json;
			Array array = Array.CreateInstance(type.GetElementType(), list.Count);
			for (int i = 0; i < list.Count; i++)
			{
				object element = Activator.CreateInstance(type.GetElementType());
				FillAssets(element);
				Set(element, (Hashtable)list[i]);
				array.SetValue(element, i);
			}
			return array;
		}
		return Convert.ChangeType(json, type);
	}

	// A blank asset for each asset field of a serialized element (a paint's material).
	static void FillAssets(object element)
	{
		foreach (FieldInfo field in element.GetType().GetFields())
		{
			if (typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType) && field.GetValue(element) == null)
				field.SetValue(element, Activator.CreateInstance(field.FieldType, true));
		}
	}
}
