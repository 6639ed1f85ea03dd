using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

// A LanguageManager script that reads locale data from a JSON file.
// Place this script on an empty Game Object in the first scene that loads.
public class LanguageManager: MonoBehaviour {
	[HideInInspector]
	public static LanguageManager Instance = null;

	// Variable that stores language data.
	[Header("Language data")]
	public TextAsset languageFile;

	[Header("Font data")]
	public Font standardFont;

	private static bool _instantiated = false;

	// The current locale (2 letters) in use.
	[HideInInspector]
	public string locale;

	private string currentLocale = "en";

	// The string data containing languages.
	private Hashtable langs = new Hashtable();

	void Awake()
	{
		// A second manager, for example from reloading the first scene, destroys itself so
		// Instance and the parsed data stay from the first one.
		if (_instantiated)
		{
			Destroy(gameObject);
		}
		else
		{
			_instantiated = true;
			Instance = this;
			// Parse the JSON language file using MiniJSON and add it to the langs variable.
			if (languageFile)
				langs = (Hashtable)JSON.JsonDecode(languageFile.text);
		}
	}

	// Set the game's language with the new locale.
	public void SetLanguage()
	{
		// Reads whatever SaveLanguage last stored; the objects are told to refresh only after this
		// is set.
		currentLocale = ObscuredPrefs.GetString("settings_language");

		// Find every Game Object in the scene, send a message to localize it.
		GameObject[] objects = (GameObject[])FindObjectsOfType(typeof(GameObject));
		foreach (GameObject obj in objects) {
			// DontRequireReceiver lets objects without a Localize method be skipped without an
			// error.
			obj.SendMessage("Localize", SendMessageOptions.DontRequireReceiver);
		}
	}

    public void SaveLanguage()
	{
		// Writes "en" first so any system language not listed below still leaves a stored value.
		ObscuredPrefs.SetString("settings_language", "en");
		switch (Application.systemLanguage)
		{
		case SystemLanguage.English:
			ObscuredPrefs.SetString ("settings_language", "en");
			break;
		case SystemLanguage.Spanish:
			ObscuredPrefs.SetString ("settings_language", "es");
			break;
		case SystemLanguage.German:
			ObscuredPrefs.SetString ("settings_language", "de");
			break;
		case SystemLanguage.Italian:
			ObscuredPrefs.SetString ("settings_language", "it");
			break;
		case SystemLanguage.French:
			ObscuredPrefs.SetString ("settings_language", "fr");
			break;
		case SystemLanguage.Russian:
			ObscuredPrefs.SetString ("settings_language", "ru");
			break;
        // All three Chinese variants map to the single "zh" entry in the language file.
        case SystemLanguage.Chinese:
            ObscuredPrefs.SetString ("settings_language", "zh");
            break;
        case SystemLanguage.ChineseSimplified:
            ObscuredPrefs.SetString ("settings_language", "zh");
            break;
        case SystemLanguage.ChineseTraditional:
            ObscuredPrefs.SetString ("settings_language", "zh");
            break;
		case SystemLanguage.Japanese:
			ObscuredPrefs.SetString ("settings_language", "ja");
			break;
		case SystemLanguage.Arabic:
			ObscuredPrefs.SetString ("settings_language", "ar");
			break;
		case SystemLanguage.Portuguese:
			ObscuredPrefs.SetString ("settings_language", "pt");
			break;
		case SystemLanguage.Korean:
			ObscuredPrefs.SetString ("settings_language", "ko");
			break;
		}
	}

	// Get the localized string from the locale and supplied string ID.
	public string GetLocalizedString(string id)
	{
		Hashtable locales = new Hashtable ();
		locale = ObscuredPrefs.GetString ("settings_language");

		try
		{
			// A missing id gives null without throwing, so this catch fires only when the entry is
			// not a Hashtable; a null locales instead throws on the next indexer and lands in the
			// second catch.
			locales = (Hashtable)langs[id.ToLower()];
		}
		catch
		{
			GameManager.Instance.Log("Cannot find id '" + id.ToLower() + "'.");
			// The placeholder "<id-locale>" makes untranslated text visible on screen instead of
			// blank.
			return "<" + id.ToLower() + "-" + locale + ">";
		}

		try
		{
			string localization = (string)locales[locale];

			// An empty or missing translation falls back to "en"; if "en" is also missing, null is
			// returned rather than the placeholder.
			if (string.IsNullOrEmpty(localization))
			{
				GameManager.Instance.Log("Missing '" + locale + "' translation for id '" + id.ToLower() + "'. Falling back to 'en'...");
				localization = (string)locales["en"];
			}

			return localization;
		}
		catch
		{
			GameManager.Instance.Log("Cannot find language '" + locale + "' for id '" + id.ToLower() + "'.");
			return "<" + id.ToLower() + "-" + locale + ">";
		}
	}
}
