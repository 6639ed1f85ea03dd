// Stand-in for the Unity engine (UnityEngine.CoreModule): Resources. No asset is written, so every
// load gives a blank placeholder of the asked type, the same one for the same path.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		// The type follows the game's Resources folders: prefabs, skybox materials, textures.
		public static Object Load(string path)
		{
			Type type = path.StartsWith("Prefabs/") ? typeof(GameObject)
				: path.StartsWith("Skyboxes/") ? typeof(Material)
				: typeof(Texture2D);
			return Load(path, type);
		}

		static Object Load(string path, Type type)
		{
			string key = type.FullName + ":" + path;
			if (loaded.TryGetValue(key, out Object o) && o) return o;
			string name = path.Substring(path.LastIndexOf('/') + 1);
			// A prefab: a placeholder outside the scene, which comes to life only in its copies.
			if (type == typeof(GameObject))
				o = new GameObject(name) { isAsset = true, isPlaceholder = true };
			else
			{
				o = (Object)Activator.CreateInstance(type, true);
				o.name = name;
			}
			loaded[key] = o;
			return o;
		}

		public static Object[] LoadAll(string path) { return new Object[0]; }

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(true); }
	}
}
