// Sceneries and tracks, run from the start (the menu's single race): the lists with their stars,
// unlocking for cash, and the interstitial that a track's selection asks (the selection as far as
// the track load: SingleRaceStartTests).
using System.Collections.Generic;
using Xunit;

public class SceneryTests
{
	const string ToSceneries = "tap GUIScrollerMainMenu SelectSingle\nwait 1\n";

	// 25 stars in all, 5 of them on the circuit's first two tracks: the country (21 needed) is open.
	static Dictionary<string, int> Stars(int cash)
	{
		return new Dictionary<string, int> { { "user_cash", cash }, { "user_stars", 25 }, { "scn_100_stars", 5 }, { "trk_101_stars", 3 }, { "trk_102_stars", 2 } };
	}

	[Fact]
	public void TheListsShowTheirStarsAndUnlockPrices()
	{
		string output = GameRun.Run(Economy.Player(Stars(0)), Economy.ToMenu + ToSceneries
			+ "show GUIScrollerSelectScenery\ntap ITEMScenery:100 SelectThis\nwait 1\nshow GUIScrollerSelectTrack");
		Assert.Contains("title: Circuit", output);
		Assert.Contains("sceneryStars: 5", output);
		Assert.Equal(new[] { "sceneryUnlockStars: /45", "sceneryUnlockStars: /72", "sceneryUnlockStars: /102" }, GameRun.Lines(output, "sceneryUnlockStars"));
		// Unlocking all costs 300 less 10 a starred track; the circuit's tracks 90 less the same.
		Assert.Equal(new[] { "priceText: 280", "priceText: 70" }, GameRun.Lines(output, "priceText"));
		for (int track = 1; track <= 10; track++)
			Assert.Contains("trackNumber: " + track, output);
	}

	[Fact]
	public void UnlockingAllSceneriesTakesCashOnTheSecondPress()
	{
		string output = GameRun.Run(Economy.Player(Stars(500)), Economy.ToMenu + ToSceneries
			+ "tap ITEMUnlock:unlockBubble PressThis\nwait 0.5\ntap ITEMUnlock:unlockBubble PressThis\nwait 1\nshow GUIScrollerSelectScenery\n"
			+ "pref user_cash\npref scn_all_unlocked\ntap ITEMScenery:500 SelectThis\nwait 1\nshow GUIScrollerSelectTrack");
		Assert.Contains("Local transaction 0 of -280 cash saved.", output);
		Assert.Contains("Analytics event: Purchase / Unlock all sceneries", output);
		Assert.Contains("user_cash = 220", output);
		Assert.Contains("scn_all_unlocked = 1", output);
		// The bubbles are made again, all open, and the unlock bubble is gone.
		Assert.Equal(5, GameRun.Lines(output, "sceneryStars").Count);
		Assert.DoesNotContain("sceneryUnlockStars", output);
		Assert.DoesNotContain("priceText", output);
		Assert.Contains("trackNumber: 41", output);
	}

	[Fact]
	public void UnlockingASceneryTracksOpensThem()
	{
		string output = GameRun.Run(Economy.Player(Stars(100)), Economy.ToMenu + ToSceneries
			+ "tap ITEMScenery:100 SelectThis\nwait 1\ntap ITEMTrack:105 SelectThis\nwait 1\ntap ITEMUnlock:unlockBubbleCircuit PressThis\nwait 0.5\ntap ITEMUnlock:unlockBubbleCircuit PressThis\nwait 1\n"
			+ "pref user_cash\npref scn_100_unlocked\ntap ITEMTrack:105 SelectThis\nwait 2");
		Assert.Contains("Local transaction 0 of -70 cash saved.", output);
		Assert.Contains("user_cash = 30", output);
		Assert.Contains("scn_100_unlocked = 1", output);
		// Locked before, track 105 loads once bought.
		Assert.Single(GameRun.Lines(output, "Loading track 105..."));
	}

	[Fact]
	public void LockedSceneriesSelectNothingAndUnlockingNeedsCashAndASecondPress()
	{
		// The coast needs 45 stars; 50 cash is short of 280; one press only shows the confirm bar.
		string output = GameRun.Run(Economy.Player(Stars(50)), Economy.ToMenu + ToSceneries
			+ "tap ITEMScenery:300 SelectThis\nwait 1\nshow GUIScrollerSelectTrack\ntap ITEMUnlock:unlockBubble PressThis\nwait 1\nshow GUIScreenShop\npref user_cash\npref scn_all_unlocked");
		Assert.Contains("GUIScrollerSelectTrack is hidden", output);
		Assert.Contains("textShop: SHOP", output);
		Assert.Contains("user_cash = 50", output);
		Assert.Contains("scn_all_unlocked = (none)", output);

		output = GameRun.Run(Economy.Player(Stars(500)), Economy.ToMenu + ToSceneries
			+ "tap ITEMUnlock:unlockBubble PressThis\nwait 2\npref user_cash\npref scn_all_unlocked");
		Assert.Contains("user_cash = 500", output);
		Assert.Contains("scn_all_unlocked = (none)", output);
	}

	[Fact]
	public void TheInterstitialOfATrackIsSkippedByItsStepsOrNotLoaded()
	{
		// The first session shows one at the tenth request; from the fifth on at every request, but
		// none is ever loaded; a player without ads is asked nothing.
		string select = Economy.ToMenu + ToSceneries + "tap ITEMScenery:100 SelectThis\nwait 1\ntap ITEMTrack:101 SelectThis\nwait 2";
		string first = GameRun.Run(Economy.Player(new Dictionary<string, int>()), select);
		Assert.Contains("Interstitial session number 1.", first);
		Assert.Contains("An interstitial has been requested, but requests are 1 out of 10 and will be skipped.", first);

		string later = GameRun.Run(Economy.Player(new Dictionary<string, int> { { "settings_sessionCount", 9 } }), select);
		Assert.Contains("An interstitial has been requested and it will be shown due to having reached the number of requests for this step. Requests: 0, step number: 0.", later);
		Assert.Contains("New request step length: 1.", later);

		string noAds = GameRun.Run(Economy.Player(new Dictionary<string, int> { { "user_removeAds", 1 } }), select);
		Assert.Contains("Loading track 101...", noAds);
		Assert.DoesNotContain("An interstitial has been requested", noAds);
	}
}
