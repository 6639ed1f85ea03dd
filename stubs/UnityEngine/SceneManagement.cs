// Stand-in for the Unity engine (UnityEngine.CoreModule): scene management. The host builds the
// only scene; no other scene is in the build.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		// The scene's root objects, inactive ones too; DontDestroyOnLoad objects are not in it.
		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in GameObject.all)
				if (go.transform.parent == null && !go.isAsset && !go.dontDestroy) roots.Add(go);
			return roots.ToArray();
		}
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene() { return new Scene(); }

		// As Unity does for a scene that is not in the build: an error, and nothing loads.
		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
			return new AsyncOperation(true);
		}
	}
}
