// Challenges run from the start by two players against one server stand-in: a stake taken and joined,
// rounds raced (the race stops at the track load; its result is sent as the race's end sends it), a
// win paid once, a rematch declined from its row, a stake above the coins, the list's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ChallengeTests
{
	internal const string ToChallenges = "wait 5\ntap GUIIntro PressStart\nwait 5\ntap GUIScrollerMainMenu SelectChallenge\nwait 2\n";

	// A returning player with that purse, whose free spin of the day was taken (no shop over the menu).
	internal static string Player(int coins, Dictionary<string, string> strings = null)
	{
		Dictionary<string, string> saved = new Dictionary<string, string> { { "slot_playDays", GameRun.SpinTaken() } };
		foreach (var pair in strings ?? new Dictionary<string, string>())
			saved[pair.Key] = pair.Value;
		return GameRun.ReturningPlayer(new Dictionary<string, int> { { "user_coins", coins } }, saved);
	}

	internal static int Pref(string output, string key)
	{
		return int.Parse(GameRun.Lines(output, key + " = ").Last().Split('=')[1]);
	}

	// The first challenge of the list raced: GO on its detail screen, then the round's time.
	static string Round(string time)
	{
		return ToChallenges + "tap ENTRYChallenge PressThis\nwait 1\ntap GUIScreenChallengeDetail PressBubbleButton\nwait 3\n"
			+ "tap BackendManager NET_UpdateChallenge " + time + " ghost null\nwait 2";
	}

	// A 1K challenge opened by the first player, joined by the second, won by the first on two rounds
	// (each round's result answered by the server).
	static (string, string) WonByTheFirst(BackendServer server, int secondCoins)
	{
		string first = Player(3000), second = Player(secondCoins);
		GameRun.Run(first, ToChallenges + "tap GUIScreenChallenge NewChallenge1K\nwait 7", server.Url);
		GameRun.Run(second, ToChallenges + "tap GUIScreenChallenge NewChallenge1K\nwait 7", server.Url);
		foreach (string[] round in new[] { new[] { "40.5", "45.25" }, new[] { "41", "44" } })
		{
			GameRun.AssertInOrder(GameRun.Run(first, Round(round[0]), server.Url), "Updating challenge 1001...", "Successfully updated the challenge.");
			GameRun.AssertInOrder(GameRun.Run(second, Round(round[1]), server.Url), "Updating challenge 1001...", "Successfully updated the challenge.");
		}
		return (first, second);
	}

	[Fact]
	public void ANewChallengeTakesItsStakeAndTheSecondPlayersSearchJoinsIt()
	{
		using (BackendServer server = new BackendServer())
		{
			string first = Player(3000), second = Player(3000);
			string opened = GameRun.Run(first, ToChallenges + "tap GUIScreenChallenge NewChallenge1K\nwait 7\nshow GUIScreenChallengeDetail\npref user_coins\n"
				+ "tap GUIScreenChallengeDetail GoBack\nwait 2\nshow GUIScreenChallenge\nwait 31", server.Url);
			Assert.Equal(2000, Pref(opened, "user_coins"));
			Assert.Contains("challengeStatusText: Race 1 of 3 - You start", opened);
			Assert.Contains("P2_username: -", opened);
			Assert.Contains("statusText: Your turn", opened);
			// The list comes at the login, when the screen opens, when it opens again, and 30 s later.
			Assert.Equal(4, GameRun.Lines(opened, "Requesting challenge list...").Count);

			// The second player sees one rival more at 1K (28 + 1) and joins the challenge.
			string joined = GameRun.Run(second, ToChallenges + "show GUIScreenChallenge\ntap GUIScreenChallenge NewChallenge1K\nwait 7\nshow GUIScreenChallengeDetail\npref user_coins", server.Url);
			Assert.Contains("textUsers: 29", joined);
			Assert.Contains("\"id\":\"1001\",\"id_login_player_1\":\"1\",\"id_login_player_2\":\"2\"", joined);
			Assert.Contains("P2_username: Guest_1", joined);
			Assert.Contains("challengeStatusText: Race 1 of 3 - Your turn", joined);
			Assert.Equal(2000, Pref(joined, "user_coins"));

			string back = GameRun.Run(first, ToChallenges + "show GUIScreenChallenge", server.Url);
			Assert.Contains("usernameText: Guest_2", back);
		}
	}

	[Fact]
	public void TheListShowsTheChallengesWaitingForThePlayerFirst()
	{
		using (BackendServer server = new BackendServer())
		{
			// A raced challenge waits for an opponent; the newer one waits for the player's race.
			string player = Player(3000);
			GameRun.Run(player, ToChallenges + "tap GUIScreenChallenge NewChallenge1K\nwait 7", server.Url);
			GameRun.Run(player, Round("40.5"), server.Url);
			string output = GameRun.Run(player, ToChallenges + "tap GUIScreenChallenge NewChallenge50\nwait 7\n"
				+ "tap GUIScreenChallengeDetail GoBack\nwait 2\nshow GUIScreenChallenge", server.Url);
			GameRun.AssertInOrder(output, "Refresh complete. There are 1 new challenges", "statusText: Your turn", "statusText: Looking for an opponent...");
		}
	}

	[Fact]
	public void AStakeAboveTheCoinsOpensTheCoinShopAndSendsNothing()
	{
		using (BackendServer server = new BackendServer())
		{
			string output = GameRun.Run(Player(3000), ToChallenges + "tap GUIScreenChallenge NewChallenge5K\nwait 2\nshow GUIScreenShop\npref user_coins", server.Url);
			Assert.DoesNotContain("Starting challenge matchmaking...", output);
			Assert.Contains("textShop: SHOP", output);
			Assert.Equal(3000, Pref(output, "user_coins"));
		}
	}

	[Fact]
	public void AChallengeWonOnItsRoundsPaysBothStakesOnce()
	{
		using (BackendServer server = new BackendServer())
		{
			(string first, string second) = WonByTheFirst(server, 3000);
			string won = GameRun.Run(first, ToChallenges + "show GUIScreenChallenge\npref user_coins\ntap GUIScreenChallenge GoBack\nwait 2\ntap GUIScrollerMainMenu SelectChallenge\nwait 2\npref user_coins", server.Url);
			Assert.Contains("statusText: You won!", won);
			Assert.Single(GameRun.Lines(won, "Challenge 1001 won: 2000 coins paid."));
			Assert.Equal(4000, Pref(won, "user_coins"));
			string lost = GameRun.Run(second, ToChallenges + "show GUIScreenChallenge\npref user_coins", server.Url);
			Assert.Contains("statusText: You lost", lost);
			Assert.Equal(2000, Pref(lost, "user_coins"));
		}
	}

	[Fact]
	public void ARematchIsChargedAndDeclinedFromItsRowWithTheStakeGivenBack()
	{
		using (BackendServer server = new BackendServer())
		{
			// The loser has no coins left for a rematch: the coin shop opens, nothing is sent.
			(string first, string second) = WonByTheFirst(server, 1000);
			string broke = GameRun.Run(second, ToChallenges + "tap ENTRYChallenge PressThis\nwait 1\ntap GUIScreenChallengeDetail Rematch\nwait 2\nshow GUIScreenShop", server.Url);
			Assert.DoesNotContain("Starting direct challenge...", broke);
			Assert.Contains("textShop: SHOP", broke);

			// The winner asks for a rematch: its stake is taken and the old challenge closed.
			string asked = GameRun.Run(first, ToChallenges + "tap ENTRYChallenge PressThis\nwait 1\ntap GUIScreenChallengeDetail Rematch\nwait 2\n"
				+ "show GUIScreenChallengeDetail\npref user_coins", server.Url);
			Assert.Contains("Closing challenge 1001...", asked);
			Assert.Contains("challengeStatusText: Waiting for an answer...", asked);
			Assert.Equal(4000 - 1000, Pref(asked, "user_coins"));

			// The loser closes the lost challenge, then declines the request, each from its row.
			string declined = GameRun.Run(second, ToChallenges + "tap ENTRYChallenge PressDelete\nwait 2\ntap ENTRYChallenge PressDelete\nwait 2\nshow GUIScreenChallenge", server.Url);
			Assert.Contains("Closing challenge 1001...", declined);
			Assert.Contains("Canceling challenge 1002...", declined);
			Assert.Contains("textNoChallenges: No challenges yet.", declined);

			string refunded = GameRun.Run(first, ToChallenges + "show GUIScreenChallenge\ntap GUIScreenChallenge GoBack\nwait 2\ntap GUIScrollerMainMenu SelectChallenge\nwait 2\npref user_coins", server.Url);
			Assert.Contains("statusText: Your challenge was refused.", refunded);
			Assert.Single(GameRun.Lines(refunded, "Challenge 1002 refused: 1000 coins refunded."));
			Assert.Equal(4000, Pref(refunded, "user_coins"));
		}
	}
}

// The challenge detail screen in the booted game, on challenges made here as the server's list would
// have made them.
[Collection("InProcess")]
public class ChallengeDetailTests
{
	public ChallengeDetailTests(InProcessGame booted)
	{
	}

	// A challenge of the player (player one) at that round, its first round raced by the opponent.
	static Challenge Challenge(string id, int round)
	{
		ChallengeRound first = new ChallengeRound { track = "101", timePlayer1 = 0f, timePlayer2 = 45.25f, ghostPlayer1 = "", ghostPlayer2 = "" };
		return new Challenge { id = id, type = 3, currentRound = round, totalRounds = 3, rounds = new ArrayList { first }, userIsPlayerOne = true,
			expireDate = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600,
			opponent = new ChallengeOpponent { id = "7", idFB = "", username = "Rival", level = 1, location = "unknown" } };
	}

	static void Open(Challenge challenge)
	{
		GUIScreenChallengeDetail view = GameManager.Instance.guiElements.challengeDetailView;
		view.viewMode = GUIScreenChallengeDetail.ViewMode.Standard;
		view.challengeStatus = ENTRYChallenge.ChallengeStatus.TurnPlayer;
		view.challenge = challenge;
		view.FadeIn();
		Player.Step(1);
		view.FadeOut();
	}

	[Fact]
	public void AChallengeWhoseRoundIsNotInItsListShowsNoTimesOfTheOneOpenedBefore()
	{
		GUIScreenChallengeDetail view = GameManager.Instance.guiElements.challengeDetailView;
		Open(Challenge("5001", 1));
		Assert.Equal("00:45.250", view.P2_totalTime.text);
		Open(Challenge("5002", 0));
		Assert.Equal("-'--\"---", view.P2_totalTime.text);
	}
}
