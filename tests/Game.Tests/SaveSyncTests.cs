// Save sync between two devices (two data folders) of one user: the second logs in with the first's
// id_login and is asked which save to keep.
using System.Collections.Generic;
using Xunit;

public class SaveSyncTests
{
	// The first device's save on the server: its coins, a second car, the stars and best time of a track.
	static string FirstDevice(BackendServer server)
	{
		string data = ServerTests.Returning(5000, new Dictionary<string, int> { { "trk_101_stars", 3 } },
			new Dictionary<string, string> { { "user_cars", "{\"100\":{\"paints\":[\"101\"]},\"200\":{\"paints\":[\"201\"]}}" } });
		GameRun.SavePref(data, "floats", "trk_101_time", 48.25f);
		GameRun.Run(data, "wait 5", server.Url);
		return data;
	}

	static string SecondDevice()
	{
		return ServerTests.Returning(100, null, new Dictionary<string, string> { { "user_idLogin", "1" } });
	}

	[Fact]
	public void SecondDeviceLoadsTheFirstDevicesSave()
	{
		using (BackendServer server = new BackendServer())
		{
			FirstDevice(server);
			string output = GameRun.Run(SecondDevice(), "wait 5\nshow GUICustomizablePopup\npress GUICustomizablePopup leftButton\nwait 2\n" +
				"pref user_coins\npref trk_101_stars\npref trk_101_time\npref user_cars", server.Url);
			GameRun.AssertInOrder(output,
				"External sync has been detected, with last login done by another device.",
				"mainText: A more recent save was made on another device. Load it on this device?",
				"Saving progress data from server...",
				"user_coins = 5000",
				"trk_101_stars = 3",
				"trk_101_time = 48.25",
				"\"200\":");
		}
	}

	[Fact]
	public void SecondDeviceKeepingItsSaveOverwritesTheServers()
	{
		using (BackendServer server = new BackendServer())
		{
			string first = FirstDevice(server);
			string output = GameRun.Run(SecondDevice(), "wait 5\npress GUICustomizablePopup rightButton\nwait 2\npref user_coins", server.Url);
			GameRun.AssertInOrder(output,
				"Player wants to use local save data. Will now send local data to server.",
				"\"reset\":true",
				"User 1 is already known and matches its User_ID on the backend.",
				"user_coins = 100");

			// The first device now finds the second's save the more recent, and takes it.
			output = GameRun.Run(first, "wait 5\npress GUICustomizablePopup leftButton\nwait 2\npref user_coins", server.Url);
			GameRun.AssertInOrder(output, "External sync has been detected, with last login done by another device.", "user_coins = 100");
		}
	}
}
