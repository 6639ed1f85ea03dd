// The start of the game: boot to the title screen, a returning player, the age question of a first run.
using System.Collections.Generic;
using Xunit;

/// <summary>
/// Each test runs the game from saved data with a script of commands and checks the printed log;
/// the first two start their own BackendServer and pass its URL to the run.
/// </summary>
public class BootTests
{
	[Fact]
	public void BootShowsTheTitleScreen()
	{
		using (BackendServer server = new BackendServer())
		{
			// A new player's data: the run waits for the boot, then prints the title screen's
			// texts and the saved selected car.
			string output = GameRun.Run(GameRun.NewPlayer(), "wait 5\nshow GUIIntro\npref user_selectedCar", server.Url);
			GameRun.AssertInOrder(output,
				"First run: language and settings set.",
				"Language: en.",
				"Graphics quality level 3.",
				"Car 100 added to the owned cars.",
				"Checking game version...",
				"Received version check data.",
				"Successfully got timestamp from server.",
				"Successfully retrieved game data.",
				"Sceneries and tracks ready: 5 sceneries, 50 tracks.",
				"Loading track 101...",
				"Title screen.",
				"introText: TAP TO START",
				"user_selectedCar = 100");
		}
	}

	[Fact]
	public void ReturningPlayerReachesTheMainMenu()
	{
		// Today's free spin was taken already, so no shop opens over the menu; the saved purse stays.
		string data = GameRun.ReturningPlayer(new Dictionary<string, int> { { "user_coins", 700 } }, new Dictionary<string, string> { { "slot_playDays", GameRun.SpinTaken() } });
		using (BackendServer server = new BackendServer())
		{
			string output = GameRun.Run(data, "wait 5\ntap GUIIntro PressStart\nwait 3\nshow GUIIntro\nshow GUIScrollerMainMenu\npref user_coins", server.Url);
			// The returning player's saved data skips the first-run setup that a new player's boot
			// logs.
			Assert.DoesNotContain("First run", output);
			GameRun.AssertInOrder(output,
				"Title screen.",
				"Successfully logged in with backend.",
				"Already received today's Daily Spin.",
				"GUIIntro is hidden",
				"textSingle: Single race",
				"textTournament: Tournament",
				"user_coins = 700");
		}
	}

	[Fact]
	public void FirstRunAsksTheAgeKeepsItInRangeAndRefusesAnEmptyOne()
	{
		// No server is started here. The first press, with the field empty, leaves the popup open
		// and nothing saved; typing 3 shows 5, and 120 is saved as 99 once the button is pressed,
		// so the age is held between 5 and 99.
		string output = GameRun.Run(GameRun.NewPlayer(),
			"wait 5\ntap GUIIntro PressStart\nwait 2\npress GUIAgePopup button\nwait 1\nshow GUIAgePopup\npref user_age\n" +
			"type GUIAgePopup inputField 3\nshow GUIAgePopup\ntype GUIAgePopup inputField 120\nwait 1\npress GUIAgePopup button\nwait 2\nshow GUIAgePopup\npref user_age\nshow GUIInfo");
		GameRun.AssertInOrder(output,
			"questionText: How old are you?",
			"user_age = (none)",
			"ageText: 5",
			"GUIAgePopup is hidden",
			"user_age = 99",
			"upperText: Welcome! Let's learn to race.");
	}
}
