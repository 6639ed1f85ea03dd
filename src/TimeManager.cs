/*
 * Keeps a Unix-seconds clock seeded once from the device's UTC time and advanced by
 * Time.unscaledTime since seeding, plus a debug offset in minutes that production builds force to
 * zero. GetTimestamp and GetDateTime read it, and IsTimeSynced compares it with a server value.
 * Resuming the app asks BackendManager for a fresh timestamp.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Detectors;

public class TimeManager : MonoBehaviour
{
	[HideInInspector] public static TimeManager Instance = null;
	private static bool _instantiated = false;

	[HideInInspector] public ObscuredInt currentTimestamp;
	[HideInInspector] public ObscuredFloat firstGenMoment;
	[HideInInspector] public ObscuredBool safeToAskTimestamp = false;
	[HideInInspector] public ObscuredBool usingOnlineTimestamp = false;

	public int debugAddMinutes;

    void Awake()
    {
		// If this instance is duplicated, destroy it
		if (_instantiated)
		{
			Destroy(gameObject);
			return;
		}

		// Mark this instance as active
		_instantiated = true;

		// Assign reference to this instance
		Instance = this;
    }

	public void SetInternalTimestamp()
	{
		firstGenMoment = Time.unscaledTime;
		// Whole seconds since the Unix epoch, truncated to an int.
		currentTimestamp = (int)(System.DateTime.UtcNow.Subtract (new System.DateTime(1970, 1, 1, 0, 0, 0))).TotalSeconds;
		safeToAskTimestamp = true;
	}

    public int GetTimestamp()
    {
        if (GameManager.Instance.productionBuild)
            debugAddMinutes = 0;

		if(!safeToAskTimestamp)
		{
			GameManager.Instance.Log("Timestamp not yet initialized.");
			SetInternalTimestamp();
			// Example: a stored timestamp of 1000, 12.6 s elapsed and debugAddMinutes 2 give 1000
			// + 13 + 120 = 1133.
			return currentTimestamp + Mathf.RoundToInt(Time.unscaledTime - firstGenMoment) + (debugAddMinutes * 60);
		}

		int roundtStamp = currentTimestamp + Mathf.RoundToInt(Time.unscaledTime - firstGenMoment) + (debugAddMinutes * 60);

		return roundtStamp;
    }

	public System.DateTime GetDateTime()
	{
		if(!safeToAskTimestamp)
		{
			GameManager.Instance.Log("Can't retrieve date and time now because timestamp is not initialized yet.");
			return System.DateTime.UtcNow;
		}

		if (GameManager.Instance.productionBuild)
			debugAddMinutes = 0;

		System.DateTime rightNow = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
		// Elapsed seconds are truncated by the cast here, while GetTimestamp rounds them, so the
		// two can differ by one second.
		rightNow = rightNow.AddSeconds(currentTimestamp + (int)(Time.unscaledTime - firstGenMoment) + (debugAddMinutes * 60));

		return rightNow;
	}

	public bool IsTimeSynced(int serverTimestamp)
	{
		// Allows up to 900 seconds of drift either way; GetTimestamp is called again to build the
		// log text.
		if (Mathf.Abs(serverTimestamp - GetTimestamp()) > 900)
		{
			GameManager.Instance.Log("Attention: local time has a difference of " + (serverTimestamp - GetTimestamp()) + " seconds from server time.");
			return false;
		}

		return true;
	}

	void OnApplicationPause(bool pauseStatus)
	{
		// pauseStatus false means the app is resuming; a new timestamp is requested only once one
		// has been set.
		if (!pauseStatus && safeToAskTimestamp)
			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetTimestamp());
	}
}
