// The game's calls to its servers, through BackendManager against the server stand-in started for
// each test: boot data, login and save, challenges, friends, tournaments, leaderboards; the receipt
// check of a purchase through PurchaseManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ServerTests
{
	// A returning player with a purse, who took today's free spin already (no shop over the menu).
	internal static string Returning(int coins, Dictionary<string, int> ints = null, Dictionary<string, string> strings = null)
	{
		int today = DateTime.UtcNow.Year * 365 + DateTime.UtcNow.DayOfYear;
		ints = ints ?? new Dictionary<string, int>();
		strings = strings ?? new Dictionary<string, string>();
		ints["user_coins"] = coins;
		strings["slot_playDays"] = (today - 1) + "," + today + "," + (today + 1);
		return GameRun.ReturningPlayer(ints, strings);
	}

	// Each text appears in the output after the one before it.
	internal static void AssertInOrder(string output, params string[] texts)
	{
		int at = 0;
		foreach (string text in texts)
		{
			int found = output.IndexOf(text, at, StringComparison.Ordinal);
			Assert.True(found >= 0, "Missing, or out of order: " + text);
			at = found + text.Length;
		}
	}

	// From the menu to the race screen of track 101 (its scene is not written: the race stops there).
	internal const string ToTrack101 = "tap GUIIntro PressStart\nwait 3\ntap GUIScrollerMainMenu SelectSingle\nwait 1\n" +
		"tap GUIScrollerSelectScenery SelectScenery 100\nwait 1\ntap ITEMTrack:101 SelectThis\nwait 3\n";

	[Fact]
	public void BootStoresServerTimeAndGameData()
	{
		using (BackendServer server = new BackendServer())
		{
			string output = GameRun.Run(Returning(500), "wait 5\npref fuel_maxQuantity\npref fuel_refillTime\npref settings_adsSteps\npref settings_netVersion", server.Url);
			AssertInOrder(output,
				"Successfully got timestamp from server.",
				"Successfully retrieved game data.",
				"Saved in memory this interstitial steps list: 10,5,3,2,1.",
				"tournaments in the backend.",
				"fuel_maxQuantity = 10",
				"fuel_refillTime = 840",
				"settings_adsSteps = 10,5,3,2,1",
				"settings_netVersion = 0");
			Assert.DoesNotContain("There are 0 tournaments", output);
		}
	}

	[Fact]
	public void LoginSendsTheSaveAndTheNextStartSyncsWithIt()
	{
		string data = Returning(4321, new Dictionary<string, int> { { "user_exp", 250 } });
		using (BackendServer server = new BackendServer())
		{
			string first = GameRun.Run(data, "wait 5\npref user_syncTimestamp", server.Url);
			AssertInOrder(first, "\"game_points\":250", "This user is new.", "Login completed, now saving user_id: 1");
			string mark = GameRun.Lines(first, "user_syncTimestamp = ")[0].Substring("user_syncTimestamp = ".Length);

			// The second start sends the sync mark of the first and gets its save back.
			string second = GameRun.Run(data, "wait 5\npref user_coins\npref user_exp", server.Url);
			AssertInOrder(second, "\"game_sync_timestamp\":\"" + mark + "\"", "User 1 is already known and matches its User_ID on the backend.",
				"Saving progress data from server...", "user_coins = 4321", "user_exp = 250");
		}
	}

	[Fact]
	public void NewChallengeTakesTheStakeAndIsListed()
	{
		using (BackendServer server = new BackendServer())
		{
			string output = GameRun.Run(Returning(1000), "wait 5\ntap BackendManager NET_NewChallenge 2\nwait 8\npref user_coins\n" +
				"tap BackendManager NET_RefreshChallenges\nwait 2", server.Url);
			AssertInOrder(output,
				"\"type\":2",
				"\"status\":\"-3\"",
				"user_coins = 800",
				"Received challenge list.",
				"\"challenges\":[{\"id\":\"1001\"",
				"There are 1 new challenges");
		}
	}

	[Fact]
	public void RoundResultIsAnsweredAndASecondPlayerJoinsTheStake()
	{
		using (BackendServer server = new BackendServer())
		{
			// The first player opens a 50-coin challenge and sends round 1 (the track is not raced).
			string first = GameRun.Run(Returning(1000), "wait 5\ntap BackendManager NET_NewChallenge 1\nwait 8\n" +
				"tap BackendManager NET_UpdateChallenge 45.678 ghost null\nwait 2", server.Url);
			AssertInOrder(first, "Updating challenge 1001...", "Successfully updated the challenge.", "\"time\":45.678",
				"Received challenge list.", "\"status\":\"-1\"");

			string second = GameRun.Run(Returning(1000), "wait 5\ntap BackendManager NET_NewChallenge 1\nwait 8\npref user_coins", server.Url);
			AssertInOrder(second, "\"id\":\"1001\",\"id_login_player_1\":\"1\",\"id_login_player_2\":\"2\"", "\"status\":\"1\"", "user_coins = 950");
		}
	}

	[Fact]
	public void FriendRequestIsAcceptedAndListed()
	{
		using (BackendServer server = new BackendServer())
		{
			string first = Returning(500), second = Returning(500);
			GameRun.Run(first, "wait 5", server.Url);
			GameRun.Run(second, "wait 5\ntap BackendManager NET_UpdateFriendship 1 request null null\nwait 2", server.Url);
			string output = GameRun.Run(first, "wait 5\ntap BackendManager NET_UpdateFriendship 2 accept null null\nwait 2\n" +
				"tap BackendManager NET_GetFriends\nwait 2", server.Url);
			AssertInOrder(output,
				"\"id\":\"2\"", "\"friendship_status\":\"0\"",
				"Successfully updated friendship.",
				"Successfully downloaded friend list.", "\"id\":\"2\"", "\"friendship_status\":\"1\"");
		}
	}

	[Fact]
	public void TournamentScreenShowsTheResultsOfAnotherPlayer()
	{
		// The first player's scores of today and of the week's three tracks go up with the login.
		int now = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		string week = "{\"1\":{\"number\":1,\"time\":\"45.100\"},\"2\":{\"number\":2,\"time\":\"50.200\"},\"3\":{\"number\":3,\"time\":\"61.300\"}}";
		string scorer = Returning(500, new Dictionary<string, int> { { "tour_dayScoreTimestamp", now }, { "tour_weekScoreTimestamp", now } },
			new Dictionary<string, string> { { "tour_weekData", week } });
		string prefs = Path.Combine(scorer, "playerprefs.json");
		File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("\"floats\":{}", "\"floats\":{\"tour_dayScore\":12.5}"));
		using (BackendServer server = new BackendServer())
		{
			GameRun.Run(scorer, "wait 5", server.Url);
			string output = GameRun.Run(Returning(500), "wait 5\ntap GUIIntro PressStart\nwait 3\ntap GUIScrollerMainMenu SelectTournament\nwait 5\nshow GUIScreenTournament", server.Url);
			AssertInOrder(output,
				"\"day_leaderboard\":[{\"id\":\"1\",\"day_score\":\"12.500\"}]",
				"Weekly tournament id",
				"bestTimeText: 00:45.100", "bestTimeText: 00:50.200", "bestTimeText: 01:01.300",
				"markerBestKm: 12.5 km");
		}
	}

	[Fact]
	public void RaceScreenQueriesTheTrackLeaderboard()
	{
		using (BackendServer server = new BackendServer())
		{
			GameRun.Run(Returning(500), "wait 5\ntap BackendManager NET_SendScore 101 48.5 ghost\nwait 2", server.Url);
			string output = GameRun.Run(Returning(500), "wait 5\n" + ToTrack101 + "show GUIScreenRace", server.Url);
			AssertInOrder(output,
				"Retrieving leaderboard (first ten players) for track id 101...",
				"Successfully retrieved leaderboard (first ten players) for track id 101.",
				"allTimeBestText: 00:48.500",
				"leaderboardText: 1. Guest_1  00:48.500");
		}
	}
}

// A purchase the store reports, checked by the receipt validator of the server stand-in: not paid.
[Collection("InProcess")]
public class ReceiptTests
{
	public ReceiptTests(InProcessGame booted)
	{
	}

	[Fact]
	public void PurchaseIsRefusedAsUnpaid()
	{
		// The game's own id of the smallest cash pack; the receipt in the store's Google Play form.
		string product = (ObscuredString)typeof(PurchaseManager).GetField("productBuck1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PurchaseManager.Instance);
		string receipt = JSON.JsonEncode(new System.Collections.Hashtable { { "Store", "GooglePlay" },
			{ "Payload", JSON.JsonEncode(new System.Collections.Hashtable { { "json", "{\"orderId\":\"test-1\"}" }, { "signature", "c2lnbmF0dXJl" } }) } });
		int cash = ObscuredPrefs.GetInt("user_cash"), confirmed = UnityPurchasing.ConfirmedPurchases.Count;
		using (BackendServer server = new BackendServer())
		{
			Environment.SetEnvironmentVariable("GAME_SERVER", server.Url);
			try
			{
				Assert.Equal(PurchaseProcessingResult.Pending, UnityPurchasing.CompleteTestPurchase(product, receipt));
				Player.Step(1);
			}
			finally
			{
				Environment.SetEnvironmentVariable("GAME_SERVER", null);
			}
		}
		// The store is told the purchase is done with, and nothing is granted.
		Assert.Equal(product, UnityPurchasing.ConfirmedPurchases[confirmed]);
		Assert.Equal(cash, ObscuredPrefs.GetInt("user_cash"));
		Assert.Equal(LanguageManager.Instance.GetLocalizedString("pr_shop_invalid"), GameManager.Instance.guiElements.customPopup.mainText.text);
	}
}
