// The weekly and daily tournament run from the start against one server stand-in: the running week with
// its tracks, the day and week results the logins sent, the ladder, and the prizes of a won day and week.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

public class TournamentTests
{
	const string ToTournament = "wait 5\ntap GUIIntro PressStart\nwait 5\ntap GUIScrollerMainMenu SelectTournament\nwait 10\n";

	// Changes a player's saved values, as races on earlier starts would have left them.
	static void Saved(string data, Action<JsonNode> change)
	{
		string file = Path.Combine(data, "playerprefs.json");
		JsonNode prefs = JsonNode.Parse(File.ReadAllText(file));
		change(prefs);
		File.WriteAllText(file, prefs.ToJsonString());
	}

	// Today's km and a time on each of the week's tracks, saved at the time given.
	static void Raced(string data, long when, float km, params string[] times)
	{
		Saved(data, prefs =>
		{
			JsonObject week = JsonNode.Parse((string)prefs["strings"]["tour_weekData"]).AsObject();
			foreach (var track in week)
				track.Value["time"] = times[(int)track.Value["number"] - 1];
			prefs["strings"]["tour_weekData"] = week.ToJsonString();
			prefs["floats"]["tour_dayScore"] = km;
			prefs["ints"]["tour_dayScoreTimestamp"] = when;
			prefs["ints"]["tour_weekScoreTimestamp"] = when;
		});
	}

	[Fact]
	public void TheRunningWeekShowsItsTracksTheServersResultsAndTheLadder()
	{
		using (BackendServer server = new BackendServer())
		{
			// Both players open this week's tournament once, then race its tracks; the faster one leads.
			string leader = ChallengeTests.Player(3000), player = ChallengeTests.Player(3000);
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			GameRun.Run(leader, ToTournament, server.Url);
			GameRun.Run(player, ToTournament, server.Url);
			Raced(leader, now, 20f, "40.5", "50.25", "60.125");
			Raced(player, now, 12.5f, "42", "51", "61");
			GameRun.Run(leader, "wait 5\ntap GUIIntro PressStart\nwait 5", server.Url);

			string output = GameRun.Run(player, ToTournament + "show GUIScreenTournament\ntap GUIBarBottom SelectLadder\nwait 2\nshow GUIScreenTournamentLadder", server.Url);
			Assert.Contains("\"week_score_1\":42", output);
			Assert.Matches("title: Week [0-9]+: ", output);
			// The three tracks: the leader's best time and the player's own.
			Assert.Contains("bestTimeText: 00:40.500", output);
			Assert.Contains("playerTimeText: 00:42.000", output);
			Assert.Contains("bestTimeText: 01:00.125", output);
			Assert.Contains("playerTimeText: 01:01.000", output);
			// The day: the leader's km best, the player's own second (12 cash).
			Assert.Contains("markerBestKm: 20.0 km", output);
			Assert.Contains("markerYouKm: 12.5 km", output);
			Assert.Contains("markerYouCash: 12", output);
			// The ladder: the leader first by the sum of its times, the player's own row second.
			Assert.Contains("username: Guest_1\ntime: 02:30.875\nlevel: 1\nprize: 150\nposition: 1", output.Replace("\r", ""));
			Assert.Contains("-----Player FB name tournamentGuest_2", output);
			Assert.Contains("username: Guest_2\ntime: 02:34.000\nlevel: 1\nprize: 120\nposition: 2", output.Replace("\r", ""));
		}
	}

	[Fact]
	public void AWonDayAndWeekPayTheirPrizesOnce()
	{
		// The player was first yesterday and last week (scores the next login sends), and has not
		// opened the tournament since.
		DateTime yesterday = DateTime.UtcNow.AddDays(-1);
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		string player = ChallengeTests.Player(3000, new Dictionary<string, string> { { "tour_weekData", "{\"109\":{\"number\":1,\"time\":\"45.123\"},"
			+ "\"205\":{\"number\":2,\"time\":\"50.5\"},\"306\":{\"number\":3,\"time\":\"61.25\"}}" } });
		Raced(player, now - 86400, 12.5f, "45.123", "50.5", "61.25");
		Saved(player, prefs =>
		{
			prefs["ints"]["tour_weekScoreTimestamp"] = now - 7 * 86400;
			prefs["ints"]["tour_lastDayID"] = yesterday.DayOfYear;
			prefs["ints"]["tour_lastDayCheckPrize"] = yesterday.DayOfYear;
			// an earlier week's tournament
			prefs["ints"]["tour_lastWeekID"] = 1;
			prefs["ints"]["tour_lastWeekCheckPrize"] = 1;
		});
		using (BackendServer server = new BackendServer())
		{
			string output = GameRun.Run(player, "wait 5\ntap GUIIntro PressStart\nwait 5\npref user_cash\ntap GUIScrollerMainMenu SelectTournament\nwait 2\nshow GUIInfo\n"
				+ "pref user_cash\ntap GUIScreenTournament GoBack\nwait 2\ntap GUIScrollerMainMenu SelectTournament\nwait 2\npref user_cash", server.Url);
			Assert.Contains("Last week's results:\n\nYou finished in position 1 and won 150 cash!", output.Replace("\r", ""));
			Assert.Contains("Yesterday's results:\n\nYou finished in position 1 and won 15 cash!", output.Replace("\r", ""));
			Assert.Contains("Possible win of previous weekly tournament has already been checked.", output);
			Assert.Contains("Possible win of previous daily tournament has already been checked.", output);
			Assert.Equal(new[] { "user_cash = 0", "user_cash = 165", "user_cash = 165" }, GameRun.Lines(output, "user_cash = ").ToArray());
		}
	}
}

// The tournament screen in the booted game, on a week list and results set here as the server would
// have sent them: a week that ends while the game runs, and the day's km bar.
[Collection("InProcess")]
public class TournamentScreenTests
{
	readonly GUIScreenTournament screen = GameManager.Instance.guiElements.tournamentView;

	public TournamentScreenTests(InProcessGame booted)
	{
		// A player who has seen the tutorials of the menu and of the tournament.
		ObscuredPrefs.SetInt("tutorial_firstTime", 1);
		ObscuredPrefs.SetInt("tutorial_tournament", 1);
		GameManager.Instance.dailyPrizesList = new ArrayList { 15.0, 2.0 };
		screen.currentTournamentResults = Results();
		screen.previousTournamentResults = new Hashtable { { "week_result", new ArrayList() }, { "day_result", new ArrayList() } };
	}

	static Hashtable Results(params string[] dayScores)
	{
		ArrayList day = new ArrayList();
		foreach (string km in dayScores)
			day.Add(new Hashtable { { "day_score", km } });
		return new Hashtable { { "day_leaderboard", day }, { "week_leaderboard", new ArrayList() } };
	}

	// The week list holds one tournament, running now, with that id and tracks; no earlier week or day
	// is left to check for a prize.
	static void Running(int id, params string[] tracks)
	{
		ObscuredPrefs.SetInt("tour_lastWeekCheckPrize", 0);
		ObscuredPrefs.SetInt("tour_lastDayID", DateTime.UtcNow.DayOfYear);
		ObscuredPrefs.SetInt("tour_lastDayCheckPrize", DateTime.UtcNow.DayOfYear);
		GameManager.Instance.tournamentList.Clear();
		GameManager.Instance.tournamentList.Add(new Tournament { id = id, title = "Week", colorValue = 1, tracks = tracks, palettes = new[] { 1, 1, 1 },
			startDate = DateTime.UtcNow.AddDays(-1), endDate = DateTime.UtcNow.AddDays(2) });
	}

	[Fact]
	public void AWeekEndedWithNoNextOneGoesBackToTheMenu()
	{
		GameManager.Instance.tournamentList.Clear();
		screen.FadeIn();
		Player.Step(1);
		Assert.Equal("No tournament is running right now.", GameManager.Instance.guiElements.customPopup.mainText.text);
		Assert.True(GameManager.Instance.guiElements.scrollerMainMenu.gameObject.activeInHierarchy);
		GameManager.Instance.guiElements.customPopup.FadeOut();
	}

	[Fact]
	public void ANewWeekRebuildsTheTrackRowsOfAScreenOpenedBefore()
	{
		Running(101, "107", "207", "308");
		screen.FadeIn();
		Player.Step(1);
		screen.GoBack();
		// Opened again within a frame (as after a race), where a Destroy waits for the frame's end.
		Running(102, "106", "204", "309");
		screen.Invoke("FadeIn", 0f);
		Player.Step(1);
		Assert.Equal(3, screen.trackEntryParent.childCount);
		Assert.Equal(new[] { "106", "204", "309" }, GameManager.Instance.guiElements.singleRaceView.tourTracks);
		screen.GoBack();
	}

	[Fact]
	public void TheLadderCountsDownTheWeekAsTimePasses()
	{
		// 40 minutes of the week left: 10 until the results, then 30 s later 9:30.
		GUIScreenTournamentLadder ladder = GameManager.Instance.guiElements.tournamentLadderView;
		Running(104, "107", "207", "308");
		screen.FadeIn();
		Player.Step(1);
		screen.span = TimeSpan.FromMinutes(40);
		ladder.FadeIn();
		Player.Step(0.5f);
		Assert.Equal("10:00", ladder.currentTime.text);
		Player.Step(30);
		Assert.Equal("09:30", ladder.currentTime.text);
		ladder.GoBack();
		screen.GoBack();
	}

	[Fact]
	public void TheLastMarkerFollowsTheDayAfterAnEmptyStart()
	{
		// The day starts with no scores; later the player has 2 km, behind the last of the board (5 km).
		Running(103, "107", "207", "308");
		screen.FadeIn();
		Player.Step(1);
		ObscuredPrefs.SetFloat("tour_dayScore", 0f);
		screen.FillTournamentData(Results());
		Player.Step(1);
		ObscuredPrefs.SetFloat("tour_dayScore", 2f);
		screen.FillTournamentData(Results("10", "5"));
		Player.Step(3);
		Assert.False(screen.markerYouCashObject.activeSelf);
		screen.GoBack();
	}
}
