// Friends run from the start by two players against one server stand-in: the Facebook connect of a
// guest, a friend request from a challenge accepted, refused or taken back, and a friend challenged.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

public class FriendTests
{
	const string ToFriends = "wait 5\ntap GUIIntro PressStart\nwait 5\ntap GUIBarBottom SelectFriends\nwait 2\n";

	// A player who connected Facebook on an earlier start: the friend list is shown to such players only.
	static string FacebookPlayer(string fbId)
	{
		return ChallengeTests.Player(3000, new Dictionary<string, string> { { "user_loginType", "30" }, { "user_fbId", fbId } });
	}

	// Two players meet in a 50 challenge; the first sends the second a friend request from its detail screen.
	static (string, string) Requested(BackendServer server)
	{
		string first = FacebookPlayer("fb1"), second = FacebookPlayer("fb2");
		foreach (string player in new[] { first, second })
			GameRun.Run(player, ChallengeTests.ToChallenges + "tap GUIScreenChallenge NewChallenge50\nwait 7", server.Url);
		string sent = GameRun.Run(first, ChallengeTests.ToChallenges + "tap ENTRYChallenge PressThis\nwait 1\ntap GUIScreenChallengeDetail AddFriend\n"
			+ "press GUICustomizablePopup rightButton\nwait 2\nshow GUICustomizablePopup", server.Url);
		Assert.Contains("\"cmd\":\"request\"", sent);
		Assert.Contains("mainText: Friend request sent!", sent);
		return (first, second);
	}

	[Fact]
	public void TheFacebookConnectButtonIsAnsweredAsACancelledLogin()
	{
		using (BackendServer server = new BackendServer())
		{
			string output = GameRun.Run(ChallengeTests.Player(3000), ToFriends + "tap GUIScreenFriendList DoLogin\nwait 2\nshow GUICustomizablePopup\n"
				+ "pref user_loginType\npref user_fbId", server.Url);
			Assert.Contains("Attempting login with FB...", output);
			Assert.Contains("Login with FB canceled by user.", output);
			Assert.Contains("mainText: Login canceled.", output);
			Assert.Contains("user_loginType = (none)", output);
			Assert.Contains("user_fbId = (none)", output);
		}
	}

	[Fact]
	public void AnAcceptedFriendIsChallengedFromTheFriendList()
	{
		using (BackendServer server = new BackendServer())
		{
			(string first, string second) = Requested(server);
			string accepted = GameRun.Run(second, ToFriends + "show GUIScreenFriendList\ntap ENTRYFriend PressAcceptFriendship\nwait 2\nshow GUIScreenFriendList", server.Url);
			Assert.Contains("textFriendStatus: Guest_1 sent you a friend request! Accept?", accepted);
			Assert.Contains("\"cmd\":\"accept\"", accepted);
			Assert.Contains("textRequests: 0 of 3", accepted);

			// A 50 challenge to the friend: the stake is taken once the server has it, and counted for the friend.
			string challenged = GameRun.Run(first, ToFriends + "tap ENTRYFriend PressChallenge 1\ntap ENTRYFriend PressConfirmChallenge\nwait 2\n"
				+ "show GUICustomizablePopup\nshow GUIScreenFriendList\npref user_coins\npref user_challengesPerFriends", server.Url);
			Assert.Contains("\"id_opponent\":\"2\"", challenged);
			Assert.Contains("mainText: Challenge sent!", challenged);
			Assert.Contains("textRequests: 1 of 3", challenged);
			Assert.Equal(3000 - 50 - 50, ChallengeTests.Pref(challenged, "user_coins"));
			Assert.Contains("user_challengesPerFriends = {\"2\":1}", challenged);

			string received = GameRun.Run(second, ChallengeTests.ToChallenges + "show GUIScreenChallenge", server.Url);
			Assert.Contains("statusText: Challenge received! Race to accept it.", received);
		}
	}

	[Fact]
	public void ARefusedFriendRequestLeavesBothLists()
	{
		using (BackendServer server = new BackendServer())
		{
			(string first, string second) = Requested(server);
			string refused = GameRun.Run(second, ToFriends + "tap ENTRYFriend PressRefuseFriendship\nwait 2\nshow GUIScreenFriendList", server.Url);
			Assert.Contains("\"cmd\":\"decline\"", refused);
			Assert.DoesNotContain("usernameText: Guest_1", refused);

			string told = GameRun.Run(first, ToFriends + "show GUIScreenFriendList", server.Url);
			Assert.Contains("\"friendship_status\":\"-2\"", told);
			Assert.DoesNotContain("usernameText: Guest_2", told);
		}
	}

	[Fact]
	public void ARequestTakenBackWithTwoTapsCanNoLongerBeAccepted()
	{
		using (BackendServer server = new BackendServer())
		{
			(string first, string second) = Requested(server);
			// The second player has the request on screen while the first takes it back.
			using (Session open = new Session(second, server.Url))
			{
				Assert.Contains("sent you a friend request!", open.Send(ToFriends + "show GUIScreenFriendList"));
				string deleted = GameRun.Run(first, ToFriends + "show GUIScreenFriendList\ntap ENTRYFriend PressDelete\nwait 1\n"
					+ "tap ENTRYFriend PressDelete\nwait 2\nshow GUIScreenFriendList", server.Url);
				Assert.Contains("textFriendStatus: Waiting for an answer...", deleted);
				int delete = deleted.IndexOf("\"cmd\":\"delete\"", StringComparison.Ordinal);
				Assert.True(delete > 0);
				Assert.DoesNotContain("usernameText: Guest_2", deleted.Substring(delete));

				string late = open.Send("tap ENTRYFriend PressAcceptFriendship\nwait 2\nshow GUICustomizablePopup");
				Assert.Contains("no friend request to accept", late);
				Assert.Contains("mainText: Could not answer the request. Try again later.", late);
			}
		}
	}

	// A player's game left running while the other plays: commands are sent a few at a time.
	sealed class Session : IDisposable
	{
		readonly Process host;
		int marks;

		public Session(string data, string server)
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\"")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				UseShellExecute = false,
				WorkingDirectory = AppContext.BaseDirectory,
			};
			start.Environment["GAME_DATA"] = data;
			start.Environment["GAME_SERVER"] = server;
			host = Process.Start(start);
		}

		// The output of these commands: up to the answer of a "pref" asked after them.
		public string Send(string commands)
		{
			string mark = "session_mark_" + ++marks;
			host.StandardInput.Write(commands + "\npref " + mark + "\n");
			host.StandardInput.Flush();
			string output = "", line;
			while ((line = host.StandardOutput.ReadLine()) != null && line != mark + " = (none)")
				output += line + "\n";
			return output;
		}

		public void Dispose()
		{
			host.StandardInput.Write("quit\n");
			host.StandardInput.Close();
			host.StandardOutput.ReadToEnd();
			if (!host.WaitForExit(60000))
				host.Kill();
			host.Dispose();
		}
	}
}
