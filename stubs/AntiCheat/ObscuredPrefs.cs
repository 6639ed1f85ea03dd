// Stand-in for the Anti-Cheat Toolkit's ObscuredPrefs: stores through PlayerPrefs under the same keys, unencrypted.
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public static class ObscuredPrefs
	{
		public static int GetInt(string key, int defaultValue = 0) { return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) : defaultValue; }
		public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }
		public static float GetFloat(string key) { return PlayerPrefs.GetFloat(key); }
		public static void SetFloat(string key, float value) { PlayerPrefs.SetFloat(key, value); }
		public static string GetString(string key) { return PlayerPrefs.GetString(key); }
		public static void SetString(string key, string value) { PlayerPrefs.SetString(key, value); }
		public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(key); }
		public static void Save() { PlayerPrefs.Save(); }
	}
}
