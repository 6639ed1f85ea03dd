// The game's calls to its servers, through BackendManager against the server stand-in started for
// each test: login and save, leaderboards; the receipt check of a purchase through
// PurchaseManager. Challenges, friends and tournaments are run from their screens (ChallengeTests,
// FriendTests, TournamentTests).
using System;
using System.Collections.Generic;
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
		ints = ints ?? new Dictionary<string, int>();
		strings = strings ?? new Dictionary<string, string>();
		ints["user_coins"] = coins;
		strings["slot_playDays"] = GameRun.SpinTaken();
		return GameRun.ReturningPlayer(ints, strings);
	}

	// From the menu to the race screen of track 101 (its scene is not written: the race stops there).
	internal const string ToTrack101 = "tap GUIIntro PressStart\nwait 3\ntap GUIScrollerMainMenu SelectSingle\nwait 1\n" +
		"tap GUIScrollerSelectScenery SelectScenery 100\nwait 1\ntap ITEMTrack:101 SelectThis\nwait 3\n";

	[Fact]
	public void LoginSendsTheSaveAndTheNextStartSyncsWithIt()
	{
		string data = Returning(4321, new Dictionary<string, int> { { "user_exp", 250 } });
		using (BackendServer server = new BackendServer())
		{
			string first = GameRun.Run(data, "wait 5\npref user_syncTimestamp", server.Url);
			GameRun.AssertInOrder(first, "\"game_points\":250", "This user is new.", "Login completed, now saving user_id: 1");
			string mark = GameRun.Lines(first, "user_syncTimestamp = ")[0].Substring("user_syncTimestamp = ".Length);

			// The second start sends the sync mark of the first and gets its save back.
			string second = GameRun.Run(data, "wait 5\npref user_coins\npref user_exp", server.Url);
			GameRun.AssertInOrder(second, "\"game_sync_timestamp\":\"" + mark + "\"", "User 1 is already known and matches its User_ID on the backend.",
				"Saving progress data from server...", "user_coins = 4321", "user_exp = 250");
		}
	}

	[Fact]
	public void RaceScreenQueriesTheTrackLeaderboard()
	{
		using (BackendServer server = new BackendServer())
		{
			GameRun.Run(Returning(500), "wait 5\ntap BackendManager NET_SendScore 101 48.5 ghost\nwait 2", server.Url);
			string output = GameRun.Run(Returning(500), "wait 5\n" + ToTrack101 + "show GUIScreenRace", server.Url);
			GameRun.AssertInOrder(output,
				"Retrieving leaderboard (first ten players) for track id 101...",
				"Successfully retrieved leaderboard (first ten players) for track id 101.",
				"allTimeBestText: 00:48.500",
				"leaderboardText: 1. Guest_1  00:48.500");
		}
	}
}

// A purchase the store reports, checked by the receipt validator of the server stand-in: paid only
// when the test itself marked the receipt paid.
[Collection("InProcess")]
public class ReceiptTests
{
	public ReceiptTests(InProcessGame booted)
	{
	}

	// A receipt in the store's Google Play form, around the order's own json.
	static string Receipt(string order)
	{
		return JSON.JsonEncode(new System.Collections.Hashtable { { "Store", "GooglePlay" },
			{ "Payload", JSON.JsonEncode(new System.Collections.Hashtable { { "json", order }, { "signature", "c2lnbmF0dXJl" } }) } });
	}

	[Fact]
	public void OnlyAReceiptMarkedPaidGrantsItsPackOnce()
	{
		// The game's own id of the smallest cash pack (100 cash).
		string product = (ObscuredString)typeof(PurchaseManager).GetField("productBuck1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PurchaseManager.Instance);
		string paid = "{\"orderId\":\"paid-1\"}";
		int cash = ObscuredPrefs.GetInt("user_cash"), confirmed = UnityPurchasing.ConfirmedPurchases.Count;
		using (BackendServer server = new BackendServer())
		{
			Environment.SetEnvironmentVariable("GAME_SERVER", server.Url);
			try
			{
				using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
					client.PostAsync(server.Url + "/test/paid", new System.Net.Http.StringContent(paid)).Result.EnsureSuccessStatusCode();
				Assert.Equal(PurchaseProcessingResult.Pending, UnityPurchasing.CompleteTestPurchase(product, Receipt(paid)));
				Player.Step(1);
				Assert.Equal(cash + 100, ObscuredPrefs.GetInt("user_cash"));

				// A receipt nobody marked: nothing is granted.
				UnityPurchasing.CompleteTestPurchase(product, Receipt("{\"orderId\":\"test-1\"}"));
				Player.Step(1);
			}
			finally
			{
				Environment.SetEnvironmentVariable("GAME_SERVER", null);
			}
		}
		// Either way the store is told the purchase is done with.
		Assert.Equal(new[] { product, product }, UnityPurchasing.ConfirmedPurchases.GetRange(confirmed, 2));
		Assert.Equal(cash + 100, ObscuredPrefs.GetInt("user_cash"));
		Assert.Equal(LanguageManager.Instance.GetLocalizedString("pr_shop_invalid"), GameManager.Instance.guiElements.customPopup.mainText.text);
	}
}
