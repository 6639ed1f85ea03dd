// Stand-in for ELAN (Android local notifications): the device's list of scheduled notifications.
using System.Collections.Generic;

public static class ELANManager
{
	// What is scheduled now, in the order it was sent.
	public static readonly List<ELANNotification> ScheduledNotifications = new List<ELANNotification>();

	public static void CancelAllNotifications()
	{
		ScheduledNotifications.Clear();
	}

	public static void CancelRepeatingNotification()
	{
		ScheduledNotifications.RemoveAll(n => n.repetition > 0);
	}

	public static void CancelLocalNotification(int id)
	{
		ScheduledNotifications.RemoveAll(n => n.ID == id);
	}
}
