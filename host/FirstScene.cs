// The first scene, as its scene file would hold it: one object per manager, the objects found by
// name, its data (language file, cars, difficulty table, avatars) and the few links a job needs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

public static class FirstScene
{
	static readonly string dataFolder = Path.Combine(AppContext.BaseDirectory, "Data");

	// Where an InputField shows its text: its text component in the scene.
	public static readonly Dictionary<InputField, Text> inputTexts = new Dictionary<InputField, Text>();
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
		// The age popup's InputField shows its text in ageText.
		inputTexts[game.guiElements.agePopup.inputField] = game.guiElements.agePopup.ageText;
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
		cars.textUse.transform.SetParent(cars.buttonUse.transform, false);
		cars.textSelected.transform.SetParent(cars.buttonSelected.transform, false);
		cars.textLocked.transform.SetParent(cars.buttonLocked.transform, false);
		cars.textPriceButton.transform.SetParent(cars.buttonPrice.transform, false);
		cars.textOrPurchase.transform.SetParent(cars.orPurchaseStatusBar.transform, false);

		// Each repair cost of the garage shows in its group, hidden once the part is full.
		GUIScreenGarage garage = gui.garageView;
		garage.gripCostText.transform.SetParent(garage.gripCostGroup.transform, false);
		garage.suspCostText.transform.SetParent(garage.suspCostGroup.transform, false);
		garage.brakeCostText.transform.SetParent(garage.brakeCostGroup.transform, false);
		garage.accelCostText.transform.SetParent(garage.accelCostGroup.transform, false);
		garage.speedCostText.transform.SetParent(garage.speedCostGroup.transform, false);

		// The slot machine's three pull arrows; a value bar each for cash, fuel and energy (coins are
		// the default); the offer bundles are pages of the shop's offer section.
		GUIScreenShop shop = gui.shopView;
		shop.arrows = new Image[] { Part<Image>(shop.transform, "Arrow1"), Part<Image>(shop.transform, "Arrow2"), Part<Image>(shop.transform, "Arrow3") };
		shop.cashBar.AddComponent<GUIValueContainer>().valueItem = GUIValueContainer.ValueItem.Cash;
		shop.fuelBar.AddComponent<GUIValueContainer>().valueItem = GUIValueContainer.ValueItem.Fuel;
		shop.energyBar.AddComponent<GUIValueContainer>().valueItem = GUIValueContainer.ValueItem.Energy;
		purchases.bundleScroller.SetParent(shop.shopOffer.transform, false);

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
		GUIInfo info = gui.infoView;
		info.scroller.SetParent(info.scrollRect.transform, false);
		info.scrollRect.gameObject.AddComponent<GUISnapScroller>().group = info.scroller;
		INFO_LevelUp levelUp = Part<INFO_LevelUp>(prefabs, "Page_LevelUp");
		levelUp.gameObject.AddComponent<LayoutElement>();
		levelUp.pageManager.availablePages = new[] { Part<PAGESingleLevelPrize>(prefabs, "Page_SingleLevelPrize").gameObject };
		info.pageLevelUp = levelUp.gameObject;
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
