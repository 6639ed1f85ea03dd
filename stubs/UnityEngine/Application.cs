// Stand-in for the Unity engine (Application, Screen, SystemInfo): a Linux player on a console host.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }

	// Unity's order, so the values are Unity's.
	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
		Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
		Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
		Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
		ChineseTraditional, Unknown
	}

	public static class Application
	{
		// The setting GAME_DATA (default ./player-data), made on first use.
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA");
				dir = Path.TrimEndingDirectorySeparator(Path.GetFullPath(string.IsNullOrEmpty(dir) ? "player-data" : dir));
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static string dataPath { get { return persistentDataPath; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isPlaying { get { return true; } }
		public static string version { get { return "1.0"; } }
		public static string identifier { get { return "com.example.racing"; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static int targetFrameRate { get { return 60; } }

		// The only network here is the server stand-in of GAME_SERVER.
		public static NetworkReachability internetReachability
		{
			get
			{
				return string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER"))
					? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
			}
		}

		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

		public static void Quit()
		{
			Player.Quit();
			Environment.Exit(0);
		}
	}

	public static class Screen
	{
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "PC"; } }
		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }

		// One id per device: made once and kept in the data folder, so each GAME_DATA is a device.
		public static string deviceUniqueIdentifier
		{
			get
			{
				string path = System.IO.Path.Combine(Application.persistentDataPath, "device-id");
				if (!System.IO.File.Exists(path))
					System.IO.File.WriteAllText(path, System.Guid.NewGuid().ToString("N"));
				return System.IO.File.ReadAllText(path);
			}
		}
	}
}
