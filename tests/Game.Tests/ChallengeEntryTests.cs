// A won challenge, run from the start against the server stand-in with two players: its row pays the
// prize (both bets) once, however often the challenge list is refreshed.
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class ChallengeEntryTests
{
	[Fact]
	public void AWonChallengePaysItsPrizeOnce()
	{
		using (BackendServer server = new BackendServer())
		{
			var coins = new Dictionary<string, int> { { "user_coins", 1000 } };
			string player = GameRun.ReturningPlayer(coins), rival = GameRun.ReturningPlayer(coins);
			string toChallenges = "wait 5\ntap GUIIntro PressStart\nwait 3\ntap GUIScrollerMainMenu SelectChallenge\nwait 3\n";
			// The player opens a 50-coin challenge; the rival joins it and retires (the pause menu's retire).
			string opened = GameRun.Run(player, toChallenges + "tap GUIScreenChallenge NewChallenge50\nwait 3\npref user_coins", server.Url);
			GameRun.Run(rival, toChallenges + "tap GUIScreenChallenge NewChallenge50\nwait 3\ntap BackendManager NET_DeclineChallengeFromRace 1001\nwait 3", server.Url);

			// Back in the game the list is refreshed at login, on the challenge screen and once more.
			string won = GameRun.Run(player, toChallenges + "tap BackendManager NET_RefreshChallenges\nwait 3\npref user_coins", server.Url);
			Assert.True(GameRun.Lines(won, "1 updated challenges").Count >= 2);
			Assert.Single(GameRun.Lines(won, "Challenge 1001 won: 100 coins paid."));
			int before = int.Parse(GameRun.Lines(opened, "user_coins =").Last().Split('=')[1]);
			int after = int.Parse(GameRun.Lines(won, "user_coins =").Last().Split('=')[1]);
			Assert.Equal(before + 100, after);
		}
	}
}
