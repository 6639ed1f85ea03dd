// The menus from the title screen: main menu, bars, info pages and tutorials, level-up prize, daily spin.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MenuTests
{
	const string Start = "wait 5\ntap GUIIntro PressStart\nwait 3\n";

	static string Player(Dictionary<string, int> ints = null)
	{
		return GameRun.ReturningPlayer(ints, new Dictionary<string, string> { { "settings_language", "en" }, { "slot_playDays", GameRun.SpinTaken() } });
	}

	[Fact]
	public void MainMenuOpensTheSceneriesAndSaysOnlineScreensAreLoading()
	{
		// Opened once the server answered: ChallengeTests, TournamentTests and OfferTests start there.
		string output = GameRun.Run(Player(new Dictionary<string, int> { { "tutorial_single", 1 } }), Start
			+ "show GUIScrollerMainMenu\ntap GUIScrollerMainMenu SelectRateUs\ntap FacebookManager PressLike\n"
			+ "tap GUIScrollerMainMenu SelectChallenge\nwait 1\nshow GUICustomizablePopup\ntap GUICustomizablePopup Close\nwait 1\n"
			+ "tap GUIScrollerMainMenu SelectTournament\nwait 1\nshow GUICustomizablePopup\ntap GUICustomizablePopup Close\nwait 1\n"
			+ "tap GUIScrollerMainMenu SelectSingle\nwait 2\nshow GUIScrollerSelectScenery\nshow GUIScrollerMainMenu");
		Assert.Contains("textSingle: Single race", output);
		Assert.Contains("textTournament: Tournament", output);
		Assert.Contains("OpenURL: market://details?id=", output);
		// Off Android the like button opens the web page.
		Assert.Contains("OpenURL: https://www.fb.me/", output);
		Assert.Contains("mainText: Challenges are loading. Try again in a moment.", output);
		Assert.Contains("mainText: Tournaments are loading. Try again in a moment.", output);
		Assert.Contains("title: Country", output);
		Assert.Contains("GUIScrollerMainMenu is hidden", output);
	}

	[Fact]
	public void TopBarOpensTheShopGoesBackAndHome()
	{
		string output = GameRun.Run(Player(new Dictionary<string, int> { { "tutorial_shop", 1 }, { "tutorial_single", 1 } }), Start
			+ "tap GUIBarTop SelectCoins\nwait 2\nshow GUIScreenShop\ntap GUIScreenShop GoBack\nwait 2\nshow GUIScreenShop\n"
			+ "tap GUIScrollerMainMenu SelectSingle\nwait 2\npress GUIBarTop backButton\nwait 2\nshow GUIScrollerMainMenu\n"
			+ "tap GUIBarTop SelectHome\nwait 2\nshow GUIScrollerMainMenu\nshow GUIIntro");
		Assert.Single(GameRun.Lines(output, "textShop: SHOP"));
		Assert.Contains("GUIScreenShop is hidden", output);
		// Back from the scenery list shows the main menu again; home hides it for the title screen.
		Assert.Contains("textSingle: Single race", output);
		Assert.Contains("GUIScrollerMainMenu is hidden", output);
		Assert.Contains("introText: TAP TO START", output);
	}

	[Fact]
	public void BottomBarShowsThePlayerAndOpensItsScreens()
	{
		string data = GameRun.ReturningPlayer(new Dictionary<string, int> { { "user_exp", 300 }, { "tutorial_shop", 1 } },
			new Dictionary<string, string> { { "slot_playDays", GameRun.SpinTaken() }, { "user_fbFirstName", "Ada" }, { "user_fbLastName", "Lovelace" } });
		string output = GameRun.Run(data, Start + "show GUIBarBottom\ntap GameManager AddExperience 2\ntap GUIBarBottom Refresh\nshow GUIBarBottom\n"
			+ "tap GUIBarBottom SelectUser\nwait 2\nshow GUIScreenUser\ntap GUIBarBottom SelectGarage\nwait 2\nshow GUIScreenCars\n"
			+ "tap GUIBarBottom SelectFriends\nwait 1\nshow GUICustomizablePopup\ntap GUIBarBottom SelectShop\nwait 2\nshow GUIScreenShop");
		// 300 experience is level 3; 200 more make level 4.
		Assert.Equal(new[] { "playerLevel: 3", "playerLevel: 4" }, GameRun.Lines(output, "playerLevel:"));
		Assert.Contains("playerName: Ada L.", output);
		Assert.Contains("usernameText: Ada L.", output);
		Assert.Contains("textCarTitle: Compact", output);
		Assert.Contains("mainText: Friends are not available right now.", output);
		Assert.Contains("textShop: SHOP", output);
	}

	[Fact]
	public void FirstVisitOfTheSceneryListShowsItsTutorialOnce()
	{
		string output = GameRun.Run(Player(), Start + "tap GUIScrollerMainMenu SelectSingle\nwait 2\nshow GUIInfo\npref tutorial_single\n"
			+ "tap INFO_TextImage PressForceSlide\nwait 1\ntap INFO_TextImage PressButton\nwait 1\nshow GUIInfo\n"
			+ "press GUIBarTop backButton\nwait 1\ntap GUIScrollerMainMenu SelectSingle\nwait 2\nshow GUIInfo");
		Assert.Contains("upperText: Single race", output);
		Assert.Contains("buttonText: OK", output);
		Assert.Contains("tutorial_single = 1", output);
		// Closed by its button, and not shown on the second visit.
		Assert.Equal(2, GameRun.Lines(output, "GUIInfo is hidden").Count);
	}

	[Fact]
	public void LevelUpPageGrantsThePrizeOfTheNewLevel()
	{
		// Experience as a race's end gives it, then the level-up page as the race screen opens it.
		string levelUp = "\ntap GUIInfo AddPageLevelUp\nwait 1\n";
		string data = Player(new Dictionary<string, int> { { "user_coins", 100 } });
		string output = GameRun.Run(data, Start + "tap GameManager AddExperience 1" + levelUp + "pref user_coins\n"
			+ "tap GameManager AddExperience 1.5" + levelUp + "pref user_cash\n"
			+ "tap GameManager AddExperience 2" + levelUp + "pref slot_spins\n"
			+ "tap GameManager AddExperience 2.5" + levelUp + "pref user_energy\n"
			+ "tap GameManager AddExperience 15" + levelUp + "tap INFO_LevelUp PressButton\nwait 1\ntap GUIBarBottom Refresh\nshow GUIBarBottom");
		// Levels 2 to 5: 500 coins, 5 cash, a spin, 3 energy; level 9: an hour of free fuel.
		Assert.Contains("user_coins = 600", output);
		Assert.Contains("user_cash = 5", output);
		Assert.Contains("Local transaction 0 of 5 cash saved.", output);
		Assert.Contains("slot_spins = 1", output);
		Assert.Contains("user_energy = 3", output);
		Assert.Contains("Free play active for 3600 seconds.", output);
		Assert.Contains("playerLevel: 9", output);
	}

	[Fact]
	public void DailySpinOpensTheShopOnceADay()
	{
		string data = GameRun.ReturningPlayer();
		int day = GameRun.Today();
		string first = GameRun.Run(data, Start + "show GUIScreenShop\npref slot_spins\npref slot_playDays");
		string again = GameRun.Run(data, Start + "show GUIScreenShop\npref slot_spins");
		Assert.Contains("Received a Daily Spin. Player has now 1 total spins.", first);
		Assert.Contains("prizeValue: Daily free spin!", first);
		// The day the run began, or the next if it went past midnight.
		Assert.Contains(GameRun.Lines(first, "slot_playDays =")[0], new[] { "slot_playDays = " + day, "slot_playDays = " + GameRun.Today() });
		Assert.Contains("Already received today's Daily Spin.", again);
		Assert.Contains("GUIScreenShop is hidden", again);
		Assert.Contains("slot_spins = 1", again);
	}
}

// What the screens receive but do not print: the pictures of avatars, the position of the info pages.
[Collection("InProcess")]
public class MenuPictureTests
{
	public MenuPictureTests(InProcessGame booted)
	{
	}

	[Fact]
	public void AGuestGetsItsDefaultAvatarAndOtherGuestsTheirs()
	{
		GUIBarBottom bar = GameManager.Instance.guiElements.bottomBar;
		AvatarManager avatars = AvatarManager.Instance;
		int own = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("user_tempAvatarId");
		bar.Refresh();
		Assert.Same(avatars.defaultAvatars[own - 1], bar.playerAvatar.texture);

		// Guest 37 gets picture 37 mod 14 (the next one when that is the player's own); no name, the blank one.
		avatars.GetAvatarByID("", "Guest_37", bar);
		Player.Step(0.1f);
		Assert.Same(avatars.defaultAvatars[own == 10 ? 10 : 9], bar.playerAvatar.texture);
		avatars.GetAvatarByID("", "", bar);
		Player.Step(0.1f);
		Assert.Same(avatars.blankAvatar, bar.playerAvatar.texture);
	}

	[Fact]
	public void TheInfoPanelSlidesAndSnapsPageByPage()
	{
		GUIInfo info = GameManager.Instance.guiElements.infoView;
		info.AddPageTextImage("one", string.Empty, null, string.Empty);
		info.AddPageTextImage("two", string.Empty, null, "ok");
		info.Init(GUIInfo.Character.Girl, null);
		Player.Step(0.5f);
		Assert.Equal(0f, info.scrollRect.horizontalNormalizedPosition, 2);
		info.scroller.GetChild(0).GetComponent<INFO_TextImage>().PressForceSlide();
		Player.Step(1f);
		Assert.Equal(1f, info.scrollRect.horizontalNormalizedPosition, 2);
		info.scroller.GetChild(1).GetComponent<INFO_TextImage>().PressButton();
		Player.Step(1f);
		Assert.Equal(0, info.scroller.childCount);

		// A medium flick from the second of three pages settles on the third; a release between
		// pages then snaps to the nearest one.
		foreach (string page in new[] { "one", "two", "three" })
			info.AddPageTextImage(page, string.Empty, null, string.Empty);
		info.Init(GUIInfo.Character.Girl, null);
		Player.Step(0.5f);
		info.scrollRect.horizontalNormalizedPosition = 0.6f;
		info.scrollRect.velocity = new Vector2(-450f, 0f);
		Player.Step(0.02f);
		info.scrollRect.velocity = Vector2.zero;
		Player.Step(1f);
		Assert.Equal(1f, info.scrollRect.horizontalNormalizedPosition, 2);
		info.scrollRect.horizontalNormalizedPosition = 0.45f;
		Player.Step(1f);
		Assert.Equal(0.5f, info.scrollRect.horizontalNormalizedPosition, 2);
		info.Close();
		Player.Step(1f);

		// A lone page stays in place.
		info.AddPageTextImage("one", string.Empty, null, "ok");
		info.Init(GUIInfo.Character.Girl, null);
		Player.Step(0.5f);
		Assert.Equal(0f, info.scrollRect.horizontalNormalizedPosition, 2);
		info.Close();
		Player.Step(1f);
	}

	[Fact]
	public void AClosedPopupWaitsForNoAnswer()
	{
		// Closed by its button, then shown again and closed by force.
		GUICustomizablePopup popup = GameManager.Instance.guiElements.customPopup;
		popup.Init(() => popup.FadeOut(), "ok", "a question", false);
		Assert.True(popup.waitingForUserResponse);
		popup.centerButton.onClick.Invoke();
		Assert.False(popup.waitingForUserResponse);
		popup.Init(() => popup.FadeOut(), "ok", "a question", false);
		Player.Step(0.5f);
		popup.ForceClosePopup();
		Assert.False(popup.waitingForUserResponse);
	}
}
