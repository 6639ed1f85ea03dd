// The player's input: one command a line, as DESIGN.md "The start" lists them.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Commands
{
	// Runs one command; false when the run should end.
	public static bool Run(string line)
	{
		if (line.Length == 0)
			return true;
		string[] parts = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
		try
		{
			switch (parts[0])
			{
				case "tap":
					Tap(parts[1], parts[2], parts.Length > 3 ? parts[3] : null);
					break;
				case "press":
					Press(parts[1], parts[2]);
					break;
				case "type":
					TypeText(parts[1], parts[2], parts.Length > 3 ? parts[3] : "");
					break;
				case "wait":
					Player.Step(float.Parse(parts[1], CultureInfo.InvariantCulture));
					break;
				case "show":
					Show(parts[1]);
					break;
				// The app sent to the background (true) or brought back (false): OnApplicationPause.
				case "pause":
					Player.Pause(bool.Parse(parts[1]));
					break;
				case "pref":
					Console.WriteLine(parts[1] + " = " + PrefText(parts[1]));
					break;
				case "quit":
					return false;
				default:
					Console.WriteLine("Unknown command: " + parts[0]);
					break;
			}
		}
		catch (Exception e)
		{
			Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
			Console.WriteLine("Exception: " + inner.GetType().Name + ": " + inner.Message);
			Console.WriteLine(inner.StackTrace);
		}
		// The command happens during a frame, as a tap does.
		Player.Frame();
		return true;
	}

	// The scene's object of that type: an active one first. "Type:name" picks one of several (track
	// bubbles, unlock bubbles) by its object's name.
	static Component Find(string typeName)
	{
		string[] named = typeName.Split(':');
		Type type = typeof(GameManager).Assembly.GetType(named[0]);
		if (type == null)
			throw new ArgumentException("No type " + named[0]);
		Component found = (Component)Array.Find(UnityEngine.Object.FindObjectsOfType(type), o => named.Length == 1 || o.name == named[1]);
		if (found == null)
			throw new ArgumentException("No object of type " + typeName + " in the scene");
		return found;
	}

	static void Tap(string typeName, string methodName, string argument)
	{
		Component target = Find(typeName);
		foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
		{
			ParameterInfo[] parameters = method.GetParameters();
			// A call that code makes (a round result, a leaderboard query) takes several arguments,
			// space-separated, the last one the rest of the line; "null" passes none.
			string[] given = argument == null ? new string[0] : argument.Split(' ', Math.Max(1, parameters.Length));
			if (method.Name != methodName || parameters.Length != given.Length)
				continue;
			object[] args = new object[given.Length];
			for (int i = 0; i < given.Length; i++)
				args[i] = Convert(given[i], parameters[i].ParameterType);
			object result = method.Invoke(target, args);
			// A method that is a coroutine runs as one on its object.
			if (result is IEnumerator routine)
				((MonoBehaviour)target).StartCoroutine(routine);
			return;
		}
		throw new ArgumentException("No public method " + typeName + "." + methodName + " taking " + (argument == null ? "nothing" : "these arguments"));
	}

	static object Convert(string text, Type type)
	{
		if (text == "null" && !type.IsValueType)
			return null;
		if (type == typeof(string))
			return text;
		if (type.IsEnum)
			return Enum.Parse(type, text);
		// Obscured values take the plain value they convert from.
		foreach (MethodInfo cast in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
		{
			if (cast.Name == "op_Implicit" && cast.ReturnType == type && cast.GetParameters()[0].ParameterType != type)
				return cast.Invoke(null, new object[] { Convert(text, cast.GetParameters()[0].ParameterType) });
		}
		return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}

	static object FieldValue(string typeName, string fieldName)
	{
		Component target = Find(typeName);
		FieldInfo field = target.GetType().GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
		if (field == null)
			throw new ArgumentException("No field " + typeName + "." + fieldName);
		return field.GetValue(target);
	}

	static T Held<T>(object value) where T : Component
	{
		if (value is T held)
			return held;
		if (value is GameObject obj)
			return obj.GetComponent<T>();
		if (value is Component component)
			return component.GetComponent<T>();
		return null;
	}

	// A path after the field ("container/1/ButtonArea") goes down to a Button that code made: a
	// number is a child's index, as for the paint thumbnails of the cars screen.
	static void Press(string typeName, string fieldName)
	{
		string[] path = fieldName.Split('/');
		object held = FieldValue(typeName, path[0]);
		for (int i = 1; i < path.Length; i++)
		{
			Transform parent = Held<Transform>(held);
			int index;
			held = int.TryParse(path[i], out index) ? parent.GetChild(index) : parent.Find(path[i]);
		}
		Button button = Held<Button>(held);
		if (button == null)
			throw new ArgumentException(typeName + "." + fieldName + " holds no Button");
		// A player touches only a button that is shown and enabled.
		if (!button.gameObject.activeInHierarchy || !button.interactable)
		{
			Console.WriteLine(typeName + "." + fieldName + " was not pressed: it is hidden or disabled");
			return;
		}
		button.onClick.Invoke();
	}

	static void TypeText(string typeName, string fieldName, string text)
	{
		InputField field = Held<InputField>(FieldValue(typeName, fieldName));
		if (field == null)
			throw new ArgumentException(typeName + "." + fieldName + " holds no InputField");
		// Typed, then the edit ends (the keyboard closes).
		field.text = text;
		field.onEndEdit.Invoke(field.text);
	}

	// The stand-in for the screen: the text of every active Text under that object, while it is shown.
	static void Show(string typeName)
	{
		Component screen = Find(typeName);
		Transform handle = screen.transform.Find("AnimationHandle");
		if (!handle.gameObject.activeInHierarchy)
		{
			Console.WriteLine(typeName + " is hidden");
			return;
		}
		foreach (Text text in screen.GetComponentsInChildren<Text>())
		{
			if (text.gameObject.activeInHierarchy && !string.IsNullOrEmpty(text.text))
				Console.WriteLine(text.name + ": " + text.text);
		}
	}

	static string PrefText(string key)
	{
		if (!PlayerPrefs.HasKey(key))
			return "(none)";
		string text = PlayerPrefs.GetString(key, null);
		if (text != null)
			return text;
		float number = PlayerPrefs.GetFloat(key);
		return number != 0 ? number.ToString(CultureInfo.InvariantCulture) : PlayerPrefs.GetInt(key).ToString();
	}
}
