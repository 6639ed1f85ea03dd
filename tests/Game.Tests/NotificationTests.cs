// Reminders: asked for every fifth time, scheduled when the app goes to the background, cancelled on the next.
using System;
using System.Collections.Generic;
using Xunit;

public class NotificationTests
{
	const string Ask = "tap NotificationManager AskNotification\n";

	// The running week's tournament (Monday to Sunday, UTC) gets its reminder unless it ends within
	// three hours. Up to two minutes before that mark the run waits past it before each pause, so the
	// game's clock is surely on the side the test expects, whatever the day.
	static bool TournamentReminderDue(out string wait)
	{
		DateTime now = DateTime.UtcNow;
		DateTime end = now.Date.AddDays(7 - ((int)now.DayOfWeek + 6) % 7).AddSeconds(-1);
		double beyond = (end - now).TotalMinutes - 180;
		wait = beyond > 0 && beyond <= 2 ? "wait 180\n" : "";
		return beyond > 2;
	}

	[Fact]
	public void AcceptedRemindersAreScheduledOnPauseAndCancelledOnTheNext()
	{
		using (BackendServer server = new BackendServer())
		{
			// Five tanks used: their refill is pending. The server's weekly tournament is running.
			string data = GameRun.ReturningPlayer(new Dictionary<string, int> { { "user_fuel", 5 } });
			bool tournament = TournamentReminderDue(out string pass);
			string output = GameRun.Run(data, "wait 5\ntap GUIIntro PressStart\nwait 5\n" + Ask + Ask + Ask + Ask + Ask
				+ "wait 1\nshow GUICustomizablePopup\npress GUICustomizablePopup leftButton\nwait 1\npref settings_notif\n"
				+ pass + "pause true\npref settings_notif_ids\npause false\nwait 1\n" + pass + "pause true\npref settings_notif_ids", server.Url);
			Assert.Contains("mainText: Get a notice when your fuel is full and challenges are waiting?", output);
			Assert.Contains("settings_notif = 1", output);
			Assert.Equal(2, GameRun.Lines(output, "Scheduling fuel refill notification...").Count);
			Assert.Equal(2, GameRun.Lines(output, "Scheduling tournament end notification...").Count);
			Assert.Equal(tournament ? new[] { "settings_notif_ids = 1,2", "settings_notif_ids = 3,4" } : new[] { "settings_notif_ids = 1", "settings_notif_ids = 2" },
				GameRun.Lines(output, "settings_notif_ids ="));
		}
	}

	[Fact]
	public void DeclinedRemindersAreAskedOnTheFifthCallAndNeverScheduled()
	{
		string data = GameRun.ReturningPlayer(new Dictionary<string, int> { { "user_fuel", 5 } });
		string output = GameRun.Run(data, "wait 5\ntap GUIIntro PressStart\nwait 3\n" + Ask + Ask + Ask + Ask
			+ "wait 1\nshow GUICustomizablePopup\n" + Ask + "wait 1\nshow GUICustomizablePopup\npress GUICustomizablePopup rightButton\nwait 1\n"
			+ "pref settings_notif\npause true\npref settings_notif_ids");
		Assert.Contains("GUICustomizablePopup is hidden", output);
		Assert.Single(GameRun.Lines(output, "mainText: Get a notice"));
		Assert.Contains("settings_notif = 0", output);
		Assert.DoesNotContain("Scheduling", output);
		Assert.Contains("settings_notif_ids = (none)", output);
	}
}
