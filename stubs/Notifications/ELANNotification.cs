// Stand-in for ELAN (Android local notifications): a notification to schedule.
public enum EnumTimeType
{
	Seconds = 0
}

public class ELANNotification
{
	static int lastID;

	public string title;
	public string message;
	public int repetition;
	public EnumTimeType delayTypeTime;
	public long delay;
	public bool useSound;
	public bool useVibration;
	// Unique for each notification made.
	public int ID = ++lastID;

	// Schedules it under its ID, replacing one already scheduled with that ID.
	public void send()
	{
		ELANManager.ScheduledNotifications.RemoveAll(n => n.ID == ID);
		ELANManager.ScheduledNotifications.Add(this);
	}
}
