using System;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Singleton that asks the player whether to enable notifications, and schedules local reminders
/// each time the app is paused. Any later instance destroys itself in Awake.
/// </summary>
public class NotificationManager : MonoBehaviour
{
    [HideInInspector]
    public static NotificationManager Instance = null;
    private static bool _instantiated = false;
    
    public enum NotificationType
    {
        Fuel = 0,
        Challenge = 1,
        Tournament = 2,
        ComeBack = 3
    }
    
	/// <summary>
	/// Remaining challenge time in seconds. It is read only on pause, and -1 or any value under 120
	/// schedules no challenge reminder.
	/// </summary>
	public float challengeRemainingTime = -1;
	
    /// <summary>
    /// Blocks the prompt for the rest of this instance's life once it is true.
    /// </summary>
    bool asked = false;
    int countCanAsk = 0;

	private void Awake()
	{
		if (_instantiated)
		{
			Destroy(gameObject);
			return;
		}
        
		_instantiated = true;
        Instance = this;

        // There is a 50% chance to skip prompting this session. The check below overrides it while
        // "tutorial_notif" is still 0, which stays so until the player enables notifications.
        if (UnityEngine.Random.Range(0f, 1f) >= 0.5f)
        {
            asked = true;
        }

        if (ObscuredPrefs.GetInt("tutorial_notif") == 0)
        {
            asked = false;
        }
	}

    public bool AskNotification()
    {
        // The counter advances on every call, even when the prompt is blocked. Because of
        // short-circuit evaluation, CanAskNotification runs only when all earlier conditions pass.
        countCanAsk++;
        // "tutorial_notif_number" caps the prompt at five across sessions. Enabling notifications
        // sets it straight to 5; declining leaves it unchanged.
        if (ObscuredPrefs.GetInt("tutorial_notif_number") < 5 &&
            ObscuredPrefs.GetInt("settings_notif") == 0 &&
            !asked &&
            CanAskNotification())
        {
            GameManager.Instance.guiElements.customPopup.Init(delegate {
                EnableNotifications();
            }, LanguageManager.Instance.GetLocalizedString("yes"), delegate{
                DisableNotifications();
            }, LanguageManager.Instance.GetLocalizedString("no"), LanguageManager.Instance.GetLocalizedString("pr_notif_ask"), false);
            return true;
        }
        else
        {
            return false;
        }
    }

    private bool CanAskNotification()
    {
        // Only every fifth call (5, 10, 15…) can show the prompt. Showing it sets asked, so it
        // appears at most once per instance.
        if (countCanAsk % 5 == 0)
        {
            asked = true;
            ObscuredPrefs.SetInt("tutorial_notif_number", ObscuredPrefs.GetInt("tutorial_notif_number") + 1);
            return true;
        }
        return false;
    }

    public void EnableNotifications()
    {
        GameManager.Instance.guiElements.customPopup.FadeOut();
        ObscuredPrefs.SetInt("settings_notif", 1);
        ObscuredPrefs.SetInt("tutorial_notif", 1);
        ObscuredPrefs.SetInt("tutorial_notif_number", 5);
    }

    public void DisableNotifications()
    {
        GameManager.Instance.guiElements.customPopup.FadeOut();
        // Only the setting is cleared, so the prompt can still return later until the cap of five
        // is reached.
        ObscuredPrefs.SetInt("settings_notif", 0);
    }

	public void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			// Previously scheduled reminders are cancelled before the enabled check, so turning
			// notifications off also drops pending ones.
			CleanNotifications();
			
			if (ObscuredPrefs.GetInt("settings_notif") == 0) return;
			
			DateTime dt = TimeManager.Instance.GetDateTime();
			ObscuredInt ts = TimeManager.Instance.GetTimestamp();
			
			// This block targets the latest pending refill. For example, with a furthest refill of
			// 10000 and now 9000, the reminder comes in 1000 seconds; gaps of 60 seconds or less
			// are skipped.
			if (FuelManager.Instance.refillTimestamps.Count > 0 && ts > ObscuredPrefs.GetInt("user_freePlayTimestamp") && ObscuredPrefs.GetInt("user_fuelFreePlay") != 1)
			{
				int furthestRefill = 0;
				
				for (int i = 0; i < FuelManager.Instance.refillTimestamps.Count; i++)
				{
					int refill = int.Parse(FuelManager.Instance.refillTimestamps[i].ToString());
					
					if (refill > furthestRefill)
					{
						furthestRefill = refill;
					}
				}
				
				int seconds = furthestRefill - ts;

				GameManager.Instance.Log("Furthest notification date: " + dt.AddSeconds(seconds));

				if (seconds > 60)
				{
					GameManager.Instance.Log("Scheduling fuel refill notification...");
					ScheduleNotification("Pocket Rush", LanguageManager.Instance.GetLocalizedString("pr_notif_fuel"), dt.AddSeconds(seconds));
				}
			}
			
            if (challengeRemainingTime >= 120)
            {
				GameManager.Instance.Log("Scheduling challenge expire notification...");
				
				// The reminder fires one hour before expiry, but never sooner than 120 seconds.
				// For example, 5000 s remaining gives 1400; 1000 s remaining gives 120.
				float delay = Mathf.Clamp(challengeRemainingTime - 3600, 120, float.PositiveInfinity);
				ScheduleNotification("Pocket Rush", LanguageManager.Instance.GetLocalizedString("pr_notif_challenge"), dt.AddSeconds(delay));
			}

            foreach (Tournament t in GameManager.Instance.tournamentList)
            {
                // Only the first tournament running now is considered, because of the break below.
                if (dt >= t.startDate && dt <= t.endDate)
                {
                    GameManager.Instance.Log("Scheduling tournament end notification...");
                    // The reminder fires 90 minutes before the end, and only if at least three
                    // hours remain. For example, 4 h remaining gives a delay of 9000 s.
                    float seconds = (float)((t.endDate - dt).TotalSeconds - 3600 - 1800);
                
                    if (seconds >= 3600 + 1800)
                    {
                        ScheduleNotification("Pocket Rush", LanguageManager.Instance.GetLocalizedString("pr_notif_tour"), dt.AddSeconds(seconds));
                    }
				
				    break;
                }
            }
		}
	}
	
	private void ScheduleNotification(string title, string message, DateTime date)
	{
		ELANNotification notif = new ELANNotification();
		notif.title = title;
		notif.message = message;
		notif.repetition = 0;
		notif.delayTypeTime = EnumTimeType.Seconds;
		// The target date is turned back into a seconds offset from the current time.
		notif.delay = (int)(date - TimeManager.Instance.GetDateTime()).TotalSeconds;
		notif.useSound = true;
        notif.useVibration = true;
		
		// The ID is stored before sending so that the next pause's CleanNotifications can cancel
		// it.
		SaveID(notif.ID);
		notif.send();
		
		Debug.Log("Scheduled notification for " + date);
	}
	
	private void CleanNotifications()
	{
		ELANManager.CancelAllNotifications();
		ELANManager.CancelRepeatingNotification();
		
		string[] ids = ObscuredPrefs.GetString("settings_notif_ids").Split(',');
		
		// An empty stored list splits into [""]. Empty or non-numeric entries make int.Parse
		// throw; the exception is swallowed and the entry stays in the list.
		foreach (string id in ids)
		{
			try
			{
				ELANManager.CancelLocalNotification(int.Parse(id));
                DeleteID(id);
			}
			catch
			{
			
			}
		}
	}

    private void SaveID(int id)
    {
        string notifIds = ObscuredPrefs.GetString("settings_notif_ids");
                    
        if (notifIds.Length > 0)
        {
            ObscuredPrefs.SetString("settings_notif_ids", notifIds + "," + id.ToString());
        }
        else
        {
            ObscuredPrefs.SetString("settings_notif_ids", id.ToString());
        }
    }

    private void DeleteID(string idToDelete)
    {
        string[] ids = ObscuredPrefs.GetString("settings_notif_ids").Split(',');
        string newIds = string.Empty;
        
        foreach (string id in ids)
        {
            // This removes every copy of the ID and rebuilds the comma-separated list without
            // leading commas.
            if (id != idToDelete)
            {
                if (newIds.Length > 0)
                {
                    newIds = newIds + "," + id;
                }
                else
                {
                    newIds = id;
                }
            }
        }

        ObscuredPrefs.SetString("settings_notif_ids", newIds);
    }
}
