// Stand-in for the Wwise sound engine: events and parameters are logged, no sound is played.
using UnityEngine;

public enum AKRESULT
{
	AK_Success = 1
}

public static class AkSoundEngine
{
	static uint playingId;

	// Answers a new playing ID, as Wwise does for a posted event.
	public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID)
	{
		Debug.Log("Wwise event " + in_pszEventName + (in_gameObjectID != null ? " on " + in_gameObjectID.name : ""));
		return ++playingId;
	}

	public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value)
	{
		return SetRTPCValue(in_pszRtpcName, in_value, null);
	}

	public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value, GameObject in_gameObjectID)
	{
		Debug.Log("Wwise RTPC " + in_pszRtpcName + " = " + in_value + (in_gameObjectID != null ? " on " + in_gameObjectID.name : ""));
		return AKRESULT.AK_Success;
	}
}
