// Stand-in for the Unity engine (AndroidJNIModule, UnityAnalyticsModule, SocialPlatforms): a player that is not on Android.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		internal AndroidJavaObject() { throw new Exception("AndroidJavaObject is only supported on Android."); }

		public T Call<T>(string methodName, params object[] args) { return default(T); }
		public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
		public T Get<T>(string fieldName) { return default(T); }
		public T GetStatic<T>(string fieldName) { return default(T); }
		public void Dispose() { }
	}

	// Off Android there is no Java: making one throws, as in Unity.
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { }
	}
}

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok }

	public enum Gender { Male, Female, Unknown }

	// Nothing is sent.
	public static class Analytics
	{
		public static AnalyticsResult SetUserBirthYear(int birthYear) { return AnalyticsResult.Ok; }
		public static AnalyticsResult SetUserGender(Gender gender) { return AnalyticsResult.Ok; }
		public static AnalyticsResult SetUserId(string userId) { return AnalyticsResult.Ok; }
	}
}

namespace UnityEngine.SocialPlatforms
{
	// src imports this namespace and uses nothing of it.
	internal interface ILocalUser { }
}
