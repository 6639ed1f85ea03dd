// Stand-in for the Unity engine (PlayerPrefs): kept in playerprefs.json under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	/// <summary>
	/// Keeps every preference in memory in three typed dictionaries, loaded from a JSON file in the
	/// persistent data folder, and rewrites that file after each Set or DeleteKey, unlike Unity,
	/// which writes to disk only on Save or at quit.
	/// </summary>
	public static class PlayerPrefs
	{
		// One key holds one type, as in Unity.
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static readonly JsonSerializerOptions options = new JsonSerializerOptions {
			NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals, WriteIndented = true,
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		static Store store;
		static string file;

		// Read at first use, and again when GAME_DATA points at another folder.
		static Store Prefs
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, "playerprefs.json");
				if (store == null || path != file) {
					file = path;
					store = null;
					if (File.Exists(path)) {
						try { store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), options); }
						catch (Exception e) { Console.WriteLine("PlayerPrefs: " + path + " unreadable, starting empty: " + e.Message); }
					}
					if (store == null) store = new Store();
				}
				return store;
			}
		}

		public static int GetInt(string key) { return Prefs.ints.TryGetValue(key, out int v) ? v : 0; }
		public static float GetFloat(string key) { return Prefs.floats.TryGetValue(key, out float v) ? v : 0f; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Prefs.strings.TryGetValue(key, out string v) ? v : defaultValue; }

		public static bool HasKey(string key)
		{
			Store s = Prefs;
			return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key);
		}

		public static void SetInt(string key, int value) { Remove(key); Prefs.ints[key] = value; Save(); }
		public static void SetFloat(string key, float value) { Remove(key); Prefs.floats[key] = value; Save(); }
		public static void SetString(string key, string value) { Remove(key); Prefs.strings[key] = value ?? ""; Save(); }
		public static void DeleteKey(string key) { Remove(key); Save(); }

		// Written through after every change; a new file replaces the old one whole, so a killed process leaves one or the other.
		public static void Save()
		{
			Store s = Prefs;
			string tmp = file + ".tmp";
			File.WriteAllText(tmp, JsonSerializer.Serialize(s, options));
			File.Move(tmp, file, true);
		}

		static void Remove(string key)
		{
			Store s = Prefs;
			s.ints.Remove(key);
			s.floats.Remove(key);
			s.strings.Remove(key);
		}
	}
}
