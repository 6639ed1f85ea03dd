// The game's log upload (LogManager) to the log sink of the server stand-in, sent as the pause menu
// sends it after a race (the race itself stops at its track, whose scene is not written).
using System.Net.Http;
using Xunit;

public class LogTests
{
	static string Received(BackendServer server)
	{
		using (HttpClient client = new HttpClient())
			return client.GetStringAsync(server.Url + "/test/logs").Result;
	}

	[Fact]
	public void LogIsReceivedByTheLogSink()
	{
		using (BackendServer server = new BackendServer())
		{
			string output = GameRun.Run(ServerTests.Returning(500), "wait 5\n" + ServerTests.ToTrack101 + "tap LogManager SendLog true\nwait 2", server.Url);
			GameRun.AssertInOrder(output, "Attempting to send user log...", "Successfully sent user log.");
			Assert.Contains("\\\"rp_trkId\\\":\\\"101\\\"", Received(server));
		}
	}

	[Fact]
	public void LogQueuedWithoutServerIsSentAtTheNextStart()
	{
		string data = ServerTests.Returning(500);
		string output = GameRun.Run(data, "wait 5\n" + ServerTests.ToTrack101 + "tap LogManager SendLog true\nwait 2");
		Assert.Contains("There are now 1 offline logs.", output);
		// A purchase made since is kept for the next new log, not dropped by the old log's retry.
		GameRun.SavePref(data, "strings", "log_iAPList", "coin1");
		using (BackendServer server = new BackendServer())
		{
			output = GameRun.Run(data, "wait 10\npref log_iAPList", server.Url);
			GameRun.AssertInOrder(output, "Attempting to send offline log (1 out of 1)...", "Successfully sent user log.", "log_iAPList = coin1");
			Assert.Contains("\\\"rp_trkId\\\":\\\"101\\\"", Received(server));
		}
	}
}
