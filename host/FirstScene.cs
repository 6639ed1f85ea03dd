// The first scene, as its scene file would hold it: one object per manager, the objects found by
// name, and the scene's data (language file, cars, and the few links a field needs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

public static class FirstScene
{
	static readonly string dataFolder = Path.Combine(AppContext.BaseDirectory, "Data");

	// Where an InputField shows its text: its text component in the scene.
	public static readonly Dictionary<InputField, Text> inputTexts = new Dictionary<InputField, Text>();

	public static void Load()
	{
		// As a scene load does: the objects are made inactive, their data set, then they come to life.
		List<GameObject> roots = new List<GameObject>();
		// The language comes first: the screens under GameManager localize their texts as they wake.
		LanguageManager language = Make<LanguageManager>(roots, "LanguageManager");
		GameManager game = Make<GameManager>(roots, "GameManager");
		game.gameObject.AddComponent<PauseManager>();
		Make<BackendManager>(roots, "BackendManager");
		Make<TimeManager>(roots, "TimeManager");
		Make<PurchaseManager>(roots, "PurchaseManager");
		Make<FuelManager>(roots, "FuelManager");
		Make<FacebookManager>(roots, "FacebookManager");
		AvatarManager avatars = Make<AvatarManager>(roots, "AvatarManager");
		Make<UnityAdsManager>(roots, "UnityAdsManager");
		Make<GoogleAdsManager>(roots, "GoogleAdsManager");
		Make<NotificationManager>(roots, "NotificationManager");
		Make<LogManager>(roots, "LogManager");
		Make<SceneryTrackList>(roots, "SceneryTrackList");
		Make<SimulationSystem>(roots, "SimulationSystem");
		Make<GoogleAnalyticsV4>(roots, "GoogleAnalyticsV4");
		Make<Camera>(roots, "UIcamera");
		Transform sortTop = Make<Transform>(roots, "SortTop");
		Transform sortBottom = Make<Transform>(roots, "SortBottom");

		language.languageFile = new TextAsset(File.ReadAllText(Path.Combine(dataFolder, "lang.json")));
		game.availableCars = LoadCars(Path.Combine(dataFolder, "cars.json"));
		// The avatar pictures: AvatarManager picks one of 15 default avatars by id, and the matchmaking
		// roller of the challenge screen cycles through the fake ones.
		avatars.defaultAvatars = Blanks("avatar_", 15);
		avatars.fakeRollerAvatars = Blanks("roller_", 15);
		// The loading panel moves between two sort anchors of the UI, outside the panel itself.
		game.guiElements.loadingPanel.SortTop = sortTop;
		game.guiElements.loadingPanel.SortBottom = sortBottom;
		// The age popup's InputField shows its text in ageText.
		inputTexts[game.guiElements.agePopup.inputField] = game.guiElements.agePopup.ageText;

		// Every screen holds its content under its AnimationHandle, hidden until the screen fades in.
		foreach (FieldInfo field in typeof(GameManager.GUIElements).GetFields())
		{
			if (field.GetValue(game.guiElements) is MonoBehaviour screen)
				screen.transform.Find("AnimationHandle").gameObject.SetActive(false);
		}

		foreach (GameObject root in roots)
			root.SetActive(true);
	}

	static T Make<T>(List<GameObject> roots, string name) where T : Component
	{
		GameObject obj = new GameObject(name);
		obj.SetActive(false);
		roots.Add(obj);
		return obj.GetComponent<T>() ?? obj.AddComponent<T>();
	}

	static Texture2D[] Blanks(string name, int count)
	{
		Texture2D[] textures = new Texture2D[count];
		for (int i = 0; i < count; i++)
			textures[i] = new Texture2D(8, 8) { name = name + (i + 1) };
		return textures;
	}

	// Each entry of cars.json is a car prefab: a Car component whose fields are the entry's keys, and
	// the renderer its model held. The prefabs stay out of the scene under an inactive folder.
	static List<GameObject> LoadCars(string path)
	{
		GameObject folder = new GameObject("Cars");
		folder.SetActive(false);
		List<GameObject> cars = new List<GameObject>();
		foreach (Hashtable entry in (ArrayList)JSON.JsonDecode(File.ReadAllText(path)))
		{
			GameObject obj = new GameObject("Car_" + entry["ID"]);
			obj.transform.SetParent(folder.transform);
			obj.AddComponent<MeshRenderer>();
			Set(obj.AddComponent<Car>(), entry);
			cars.Add(obj);
		}
		return cars;
	}

	static void Set(object target, Hashtable values)
	{
		foreach (DictionaryEntry entry in values)
		{
			FieldInfo field = target.GetType().GetField((string)entry.Key);
			field.SetValue(target, Value(entry.Value, field.FieldType, field.GetValue(target)));
		}
	}

	static object Value(object json, Type type, object current)
	{
		if (type == typeof(ObscuredString))
			return (ObscuredString)(string)json;
		if (type == typeof(ObscuredInt))
			return (ObscuredInt)(int)(double)json;
		if (type == typeof(ObscuredFloat))
			return (ObscuredFloat)(float)(double)json;
		if (type == typeof(ObscuredBool))
			return (ObscuredBool)(bool)json;
		if (type.IsEnum)
			return Enum.Parse(type, (string)json);
		if (type == typeof(Color))
		{
			Hashtable c = (Hashtable)json;
			return new Color((float)(double)c["r"], (float)(double)c["g"], (float)(double)c["b"], (float)(double)c["a"]);
		}
		if (type.IsArray)
		{
			// Elements are made as a scene's serialized ones (a new filled instance), then set.
			ArrayList list = (ArrayList)json;
			Array array = Array.CreateInstance(type.GetElementType(), list.Count);
			for (int i = 0; i < list.Count; i++)
			{
				object element = Activator.CreateInstance(type.GetElementType());
				FillAssets(element);
				Set(element, (Hashtable)list[i]);
				array.SetValue(element, i);
			}
			return array;
		}
		return Convert.ChangeType(json, type);
	}

	// A blank asset for each asset field of a serialized element (a paint's material).
	static void FillAssets(object element)
	{
		foreach (FieldInfo field in element.GetType().GetFields())
		{
			if (typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType) && field.GetValue(element) == null)
				field.SetValue(element, Activator.CreateInstance(field.FieldType, true));
		}
	}
}
