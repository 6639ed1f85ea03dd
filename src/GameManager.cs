using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The game's central object: it boots the first scene, holds the screens and the session state,
/// loads the tracks and keeps the player's level and cars. It survives track loads.
/// </summary>
public class GameManager : MonoBehaviour
{
	// SingletonGameObjectPattern implementation

	#region

	[HideInInspector] public static GameManager Instance = null;

	static bool _instantiated = false;

	void Awake()
	{
		if (_instantiated)
		{
			Destroy(gameObject);
			return;
		}
		_instantiated = true;
		Instance = this;

		// The screens and the managers live under this object, so they stay when a track is loaded
		DontDestroyOnLoad(gameObject);
		pauseManager = GetComponent<PauseManager>();
	}

	#endregion

	public enum GameMode { Undefined, None, Off, Main, Demo, Tutorial, SingleRace, SingleRaceV2, Challenge, Tournament, Arcade, Classic, Simulation };
	public enum GameEvent { None, Halloween, Christmas };
	public enum SettingsState { Off, On };

	/// <summary>
	/// The screens of the first scene, one field each.
	/// </summary>
	[Serializable]
	public class GUIElements
	{
		[Header("Screens")]
		public GUIIntro introView;
		public GUIScrollerMainMenu scrollerMainMenu;
		public GUIScrollerSelectScenery scrollerSelectScenery;
		public GUIScrollerSelectTrack scrollerSelectTrack;
		public GUIScreenRace singleRaceView;
		public GUIScreenInGame inGameView;
		public GUIScreenPause pauseView;
		public GUIScreenChallenge challengeView;
		public GUIScreenChallengeDetail challengeDetailView;
		public GUIScreenTournament tournamentView;
		public GUIScreenTournamentLadder tournamentLadderView;
		public GUIScreenFriendList friendListView;
		public GUIScreenUser userView;
		public GUIScreenCars carsView;
		public GUIScreenGarage garageView;
		public GUIScreenShop shopView;
		public GUIScreenOptions optionsView;

		[Header("Bars and overlays")]
		public GUIBarTop topBar;
		public GUIBarBottom bottomBar;
		public GUILoading loadingPanel;
		public GUIInfo infoView;
		public GUICustomizablePopup customPopup;
		public GUIAgePopup agePopup;
		public GUITutorialSpotlight tutorialSpotlight;
		public GUIFlow flow;
		public GameObject inputBlocker;

		[Header("Background effects")]
		public GUIBackgroundElement effectsBGSolid;
		public GUIBackgroundElement effectsBGWindow;
		public GUIBackgroundElement effectsCheckboard;
		public GUIBackgroundElement effectsVignette;

		// The menu page to return to, and its scroller position
		[HideInInspector] public GameObject lastOpenedPage;
		[HideInInspector] public ObscuredInt lastScrollerPosition;
	}

	public GUIElements guiElements;

	[Header("Build")]
	public bool productionBuild = true;
	public bool simulationBuild = false;
	public bool betaVersion = false;
	public bool unlockAll = false;
	public bool testRaceAlone = false;
	public int androidBuildNumber = 1;
	// Compared with the server's settings_netVersion: a higher one there asks for an update
	public ObscuredInt netVersion = 1;
	public bool thirdPersonCameraEnabled = true;
	public GameEvent gameEvent = GameEvent.None;

	[Header("Cars (a Car component each)")]
	public List<GameObject> availableCars = new List<GameObject>();

	[Header("Level prizes (from level 2 on)")]
	public List<string> prizeTypePerLevel = new List<string> { "coin", "cash", "slot", "energy", "coin", "half", "cash", "fuel" };
	public List<string> prizeQuantityPerLevel = new List<string> { "500", "5", "1", "3", "1000", "1", "10", "1" };

	[Header("Tuning")]
	public ObscuredFloat metersMultiplier = 1f;
	public ObscuredFloat difficultyMain = 0f;
	public ObscuredFloat difficultyBeginner = 0f;
	public TextAsset difficultyLevels;
	public ObscuredInt socialLoginCoinPrize = 500;
	public float vegetationMultiplier = 1f;

	[Header("Wear: races until a part is worn out")]
	public ObscuredInt resistance_grip = 30;
	public ObscuredInt resistance_susp = 30;
	public ObscuredInt resistance_brake = 30;
	public ObscuredInt resistance_accel = 40;
	public ObscuredInt resistance_speed = 50;

	[Header("Repair price of a worn-out part")]
	public ObscuredInt car_price_grip = 200;
	public ObscuredInt car_price_susp = 200;
	public ObscuredInt car_price_brake = 200;
	public ObscuredInt car_price_accel = 300;
	public ObscuredInt car_price_speed = 400;

	[Header("Track materials")]
	public Material adsMaterial;
	public Material lightMaterial;

	[Header("Tutorial")]
	// The tutorial race is won within this time (seconds)
	public float tutorialTime = 45f;
	public Sprite tutorialRace;
	public Sprite tutorialAcceleration;
	public Sprite tutorialBrake;
	public Sprite tutorialSlot;
	public Sprite tutorialWon;

	// Session state

	[HideInInspector] public GameMode currentGameMode = GameMode.Undefined;
	[HideInInspector] public LocalChallengeData currentLocalChallenge = new LocalChallengeData();
	[HideInInspector] public ITEMTrack selectedTrack;
	[HideInInspector] public ITEMScenery selectedScenery;
	[HideInInspector] public List<ITEMScenery> availableSceneries = new List<ITEMScenery>();
	[HideInInspector] public List<ITEMTrack> availableTracks = new List<ITEMTrack>();
	[HideInInspector] public List<Tournament> tournamentList = new List<Tournament>();
	[HideInInspector] public ArrayList dailyPrizesList = new ArrayList();
	[HideInInspector] public ArrayList weeklyPrizesList = new ArrayList();
	[HideInInspector] public bool didCheckTimestamp = false;

	[HideInInspector] public PauseManager pauseManager;
	[HideInInspector] public bool isRacePaused = false;
	[HideInInspector] public List<CarBehavior> finishGrid = new List<CarBehavior>();
	[HideInInspector] public ArrayList sceneryElements = new ArrayList();
	[HideInInspector] public Foam foamGroup;

	// A repeated single race rebuilds the same field with the same victory roll; -1 rolls again
	[HideInInspector] public ArrayList previousOpponents = new ArrayList();
	[HideInInspector] public ArrayList previousOpponentsPaints = new ArrayList();
	[HideInInspector] public float previousProbability = -1;
	[HideInInspector] public int lastPalette = -1;

	[HideInInspector] public List<GameObject> coinsContainers = new List<GameObject>();
	[HideInInspector] public List<GameObject> cashContainers = new List<GameObject>();
	[HideInInspector] public List<GameObject> energyContainers = new List<GameObject>();

	[HideInInspector] public bool lastFreeFuelStatus;
	[HideInInspector] public int lastFuelCount;
	[HideInInspector] public int lastRacePos = -1;
	[HideInInspector] public int lastRaceRecord = -1;
	[HideInInspector] public float lastRaceTime = -1;
	[HideInInspector] public int lastSceneryNumberPlayed;
	[HideInInspector] public int lastTrackNumberPlayed;
	[HideInInspector] public int sceneLoadingPercent;
	[HideInInspector] public float performanceAverage = -1f;

	// The tutorial is raced on the first track, with the car RaceManager gives it
	const string tutorialTrackID = "101";
	// A first run owns this car (as BackendManager.GenerateEmptySaveData selects it)
	const string startingCarID = "100";
	const string startingPaintID = "101";
	// Experience of a race at multiplier 1
	const int raceExperience = 100;

	bool uiCameraHidden;
	float backPressTime = -1f;

	//**************************************************************************
	//  BOOT
	//**************************************************************************

	IEnumerator Start()
	{
		Log("Booting, version " + Application.version + ".");

		// A first run takes the device's language; a new save (no tutorial raced) the default settings
		if (string.IsNullOrEmpty(ObscuredPrefs.GetString("settings_language")))
		{
			LanguageManager.Instance.SaveLanguage();
			if (ObscuredPrefs.GetInt("tutorial_firstTime") == 0)
			{
				ObscuredPrefs.SetInt("settings_music", (int)SettingsState.On);
				ObscuredPrefs.SetInt("settings_sound", (int)SettingsState.On);
				ObscuredPrefs.SetInt("settings_graphicQuality", 3);
				// The purse of a new save, as BackendManager.GenerateEmptySaveData fills it
				ObscuredPrefs.SetInt("user_coins", 2300);
				ObscuredPrefs.SetInt("user_energy", 5);
				Log("First run: language and settings set.");
			}
		}
		LanguageManager.Instance.SetLanguage();
		Log("Language: " + ObscuredPrefs.GetString("settings_language") + ".");

		// The saved music and effects settings, as the options switch them
		AkSoundEngine.PostEvent(ObscuredPrefs.GetInt("settings_music") == (int)SettingsState.On ? "bgm_on" : "bgm_off", gameObject);
		AkSoundEngine.PostEvent(ObscuredPrefs.GetInt("settings_sound") == (int)SettingsState.On ? "sfx_on" : "sfx_off", gameObject);

		SetupGraphics();
		GenerateCarList();

		// Every Start of the scene runs first (BackendManager sets its URLs there)
		yield return null;

		// The loading panel covers the boot; the title screen's FadeOut takes it away
		guiElements.loadingPanel.ForceOpen();

		// Version, server time, then the game data (its request is signed with the time)
		yield return BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_CheckVersion());
		if (!BackendManager.Instance.TriggerVersionPopup())
		{
			Log("This version must be updated; boot stopped.");
			yield break;
		}
		yield return BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetTimestamp());
		yield return BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetGameData());

		UnityEngine.Object[] trackLists = FindObjectsOfType(typeof(SceneryTrackList));
		if (trackLists.Length > 0)
			yield return StartCoroutine(((SceneryTrackList)trackLists[0]).GenerateSceneryTracks());
		Log("Sceneries and tracks ready: " + availableSceneries.Count + " sceneries, " + availableTracks.Count + " tracks.");

		// The day's shop offers, on the server time, before the menu shows their bubble
		PurchaseManager.Instance.EvaluateOffers();

		// A new player races the tutorial from the title screen; a returning one gets the menu
		// with a demo race behind it
		bool firstTime = ObscuredPrefs.GetInt("tutorial_firstTime") == 0;
		if (firstTime)
		{
			currentGameMode = GameMode.Tutorial;
			foreach (ITEMTrack track in availableTracks)
				if ((string)track.trackID == tutorialTrackID)
					selectedTrack = track;
			yield return StartCoroutine(DoLoadLevel(tutorialTrackID, false, false, true));
		}
		else
		{
			yield return StartCoroutine(DoLoadLevel(GetRandomRacetrack(), true, false, false));
		}

		guiElements.introView.FadeIn();
		guiElements.introView.FadeInButtons();
		Log("Title screen.");

		ObscuredPrefs.SetInt("settings_hasAlreadyPlayed", 1);

		// A new player logs in after the tutorial (GUIScrollerMainMenu starts the same phase)
		if (!firstTime)
			BackendManager.Instance.StartCoroutine(BackendManager.Instance.PostTutorialLoginPhase());
	}

	//**************************************************************************
	//  LOG
	//**************************************************************************

	public void Log(string message)
	{
		Debug.Log(message);
	}

	public void LogShop(string message)
	{
		Debug.Log("[Shop] " + message);
	}

	public void LogUtils(string message)
	{
		Debug.Log("[Utils] " + message);
	}

	//**************************************************************************
	//  PLAYER
	//**************************************************************************

	/// <summary>
	/// Adds the experience of a race (100 at multiplier 1) and tells whether a level was gained.
	/// </summary>
	public bool AddExperience(float multiplier)
	{
		int levelBefore = GetPlayerLevel();

		ObscuredPrefs.SetInt("user_exp", ObscuredPrefs.GetInt("user_exp") + Mathf.RoundToInt(raceExperience * multiplier));

		return GetPlayerLevel() > levelBefore;
	}

	/// <summary>
	/// Level 1 needs 100 experience to the next, and every level 50 more: 100, 150, 200, ...
	/// So 100 experience is level 2, 250 level 3.
	/// </summary>
	public int GetPlayerLevel()
	{
		int level = 1;
		int experience = ObscuredPrefs.GetInt("user_exp");

		while (experience >= ExperienceForLevel(level))
		{
			experience -= ExperienceForLevel(level);
			level++;
		}

		return level;
	}

	/// <summary>
	/// Experience gained since the start of the current level.
	/// </summary>
	public int GetCurrentLevelExperience()
	{
		int experience = ObscuredPrefs.GetInt("user_exp");
		int playerLevel = GetPlayerLevel();

		for (int level = 1; level < playerLevel; level++)
			experience -= ExperienceForLevel(level);

		return experience;
	}

	/// <summary>
	/// Experience the current level needs to reach the next.
	/// </summary>
	public int GetExperienceNeeded()
	{
		return ExperienceForLevel(GetPlayerLevel());
	}

	static int ExperienceForLevel(int level)
	{
		return 100 + 50 * (level - 1);
	}

	/// <summary>
	/// user_lastRaces keeps the results of the last ten races (0 a race lost .. 1 won), oldest
	/// first; the help value of the next races is read from them.
	/// </summary>
	public void UpdatePlayerPerformance(float value)
	{
		List<string> races = new List<string>(ObscuredPrefs.GetString("user_lastRaces").Split(','));
		races.RemoveAll(string.IsNullOrEmpty);
		races.Add(value.ToString(CultureInfo.InvariantCulture));

		while (races.Count > 10)
			races.RemoveAt(0);

		ObscuredPrefs.SetString("user_lastRaces", string.Join(",", races.ToArray()));
	}

	public string GetPlayerUsername()
	{
		return GetUsername(ObscuredPrefs.GetString("user_fbFirstName"), ObscuredPrefs.GetString("user_fbLastName"), ObscuredPrefs.GetString("user_idLogin"));
	}

	/// <summary>
	/// "John D." for a player with a name; a guest is "Guest_" and the user id, the form
	/// AvatarManager picks a guest picture from.
	/// </summary>
	public string GetUsername(string firstName, string lastName, string userId)
	{
		if (string.IsNullOrEmpty(firstName))
			return string.IsNullOrEmpty(userId) ? "Guest" : "Guest_" + userId;

		if (string.IsNullOrEmpty(lastName))
			return firstName;

		return firstName + " " + lastName.Substring(0, 1) + ".";
	}

	/// <summary>
	/// Players race the tournament against their own class: one class every ten levels, 1 to 5.
	/// </summary>
	public int GetTournamentClass()
	{
		return Mathf.Clamp(GetPlayerLevel() / 10 + 1, 1, 5);
	}

	/// <summary>
	/// The player's best time this week on a tournament track, 0 when there is none.
	/// </summary>
	public float GetPlayerTimeForTournamentTrackId(string trackId)
	{
		Hashtable weekData = JSON.JsonDecode(ObscuredPrefs.GetString("tour_weekData")) as Hashtable;

		if (weekData == null || !(weekData[trackId] is Hashtable))
			return 0f;

		float time;
		float.TryParse((string)((Hashtable)weekData[trackId])["time"], out time);

		return time;
	}

	//**************************************************************************
	//  CARS
	//**************************************************************************

	/// <summary>
	/// The selected car's entry of user_cars, decoded anew (numbers come back as double).
	/// </summary>
	public Hashtable GetSelectedCar()
	{
		return GetUserCarByID(ObscuredPrefs.GetString("user_selectedCar"));
	}

	/// <summary>
	/// An owned car's entry, or null when the player doesn't own it.
	/// </summary>
	public Hashtable GetUserCarByID(string id)
	{
		Hashtable userCars = JSON.JsonDecode(ObscuredPrefs.GetString("user_cars")) as Hashtable;

		if (userCars == null || id == null)
			return null;

		return userCars[id] as Hashtable;
	}

	/// <summary>
	/// Writes the selected car's entry back into user_cars.
	/// </summary>
	public void SaveCar(Hashtable car)
	{
		Hashtable userCars = JSON.JsonDecode(ObscuredPrefs.GetString("user_cars")) as Hashtable;

		if (userCars == null)
			userCars = new Hashtable();

		userCars[ObscuredPrefs.GetString("user_selectedCar")] = car;

		ObscuredPrefs.SetString("user_cars", JSON.JsonEncode(userCars));
	}

	/// <summary>
	/// The player always has a selected car that is owned: a first run, or a save without it, gets
	/// the starting car.
	/// </summary>
	public void GenerateCarList()
	{
		if (string.IsNullOrEmpty(ObscuredPrefs.GetString("user_selectedCar")))
		{
			ObscuredPrefs.SetString("user_selectedCar", startingCarID);
			ObscuredPrefs.SetString("user_selectedPaint", startingPaintID);
		}

		if (GetSelectedCar() == null)
		{
			guiElements.carsView.AddCar(ObscuredPrefs.GetString("user_selectedCar"), ObscuredPrefs.GetString("user_selectedPaint"));
			Log("Car " + ObscuredPrefs.GetString("user_selectedCar") + " added to the owned cars.");
		}
	}

	/// <summary>
	/// Version 2 of user_cars keeps paints, setup, wear and energy per car, as GUIScreenCars.AddCar
	/// writes them. Older entries get the values of a new car for what they lack. With hasData the
	/// given save (from the server) is converted and stored; without, the local one, once.
	/// </summary>
	public void UpdateCarSystemFromV1ToV2(bool hasData, string userCars)
	{
		if (!hasData)
		{
			if (ObscuredPrefs.GetInt("user_cars_version") >= 2)
				return;

			userCars = ObscuredPrefs.GetString("user_cars");
		}

		Hashtable cars = JSON.JsonDecode(userCars) as Hashtable;

		if (cars != null)
		{
			foreach (object id in new ArrayList(cars.Keys))
			{
				Hashtable car = cars[id] as Hashtable;

				if (car == null)
					car = new Hashtable();

				if (!(car["paints"] is ArrayList))
					car["paints"] = new ArrayList();

				foreach (string part in new string[] { "grip", "susp", "accel", "brake", "speed" })
				{
					if (car["setup_" + part] == null) car["setup_" + part] = 0;
					if (car["usage_" + part] == null) car["usage_" + part] = 0;
					if (car["leftEnergy_" + part] == null) car["leftEnergy_" + part] = 1f;
				}

				cars[id] = car;
			}

			ObscuredPrefs.SetString("user_cars", JSON.JsonEncode(cars));
		}

		ObscuredPrefs.SetInt("user_cars_version", 2);
		Log("Car data is at version 2.");
	}

	/// <summary>
	/// What is left of a part, 1 new to 0 worn out: usage 15 of resistance 30 gives 0.5.
	/// </summary>
	public float ConvertUsageValue(int usage, int resistance)
	{
		if (resistance <= 0)
			return 1f;

		return Mathf.Clamp01(1f - (float)usage / resistance);
	}

	//**************************************************************************
	//  INTERFACE
	//**************************************************************************

	// The value bars register themselves (GUIValueContainer.Start); these count them to the saved
	// values. They are also invoked by name.

	public void RefreshCoins()
	{
		RefreshContainers(coinsContainers);
	}

	public void RefreshCash()
	{
		RefreshContainers(cashContainers);
	}

	public void RefreshEnergy()
	{
		RefreshContainers(energyContainers);
	}

	void RefreshContainers(List<GameObject> containers)
	{
		// Bars destroyed with their screen drop out
		containers.RemoveAll(container => container == null);

		foreach (GameObject container in containers)
			container.GetComponent<GUIValueContainer>().Refresh();
	}

	/// <summary>
	/// Takes the loading panel away: to the left after a race was loaded, to the right back to the
	/// menu, so it goes on in the direction it came from (see DoLoadLevel).
	/// </summary>
	public void CloseLoadingScreen(bool toRace)
	{
		if (toRace)
			guiElements.loadingPanel.FadeOutLeft();
		else
			guiElements.loadingPanel.FadeOutRight();
	}

	/// <summary>
	/// Called every frame by each screen: Android's back button runs the action of the screen that
	/// is open, once per press, and not while input is blocked.
	/// </summary>
	public void HandleAndroidBackButton(GUIAnimator animator, UnityAction action)
	{
		// Android's back button sends Escape
		if (!Input.GetKeyDown(KeyCode.Escape) || backPressTime == Time.unscaledTime)
			return;

		if (animator == null || animator.animStatus != GUIAnimator.AnimStatus.IdleTarget || guiElements.inputBlocker.activeSelf)
			return;

		backPressTime = Time.unscaledTime;
		action();
	}

	/// <summary>
	/// Popups hide the garage's 3D car camera, which draws above the interface; it comes back when
	/// they close.
	/// </summary>
	public void Disable3DUICameras()
	{
		// A popup that opens as another closes keeps it hidden
		CancelInvoke("Enable3DUICameras");

		if (guiElements.carsView.UICamera3D.activeSelf)
		{
			guiElements.carsView.UICamera3D.SetActive(false);
			uiCameraHidden = true;
		}
	}

	public void Enable3DUICameras()
	{
		if (!uiCameraHidden)
			return;

		uiCameraHidden = false;
		guiElements.carsView.UICamera3D.SetActive(true);
	}

	/// <summary>
	/// No shadows under a screen that covers the track; back as the quality level sets them.
	/// </summary>
	public void EnableShadows()
	{
		float[] shadowDistances = { 0f, 0f, 180f, 190f, 200f };

		QualitySettings.shadowDistance = shadowDistances[Mathf.Clamp(QualitySettings.GetQualityLevel(), 0, 4)];
	}

	public void DisableShadows()
	{
		QualitySettings.shadowDistance = 0f;
	}

	/// <summary>
	/// Applies settings_graphicQuality (0 low .. 4 super); the track places fewer plants at lower
	/// levels.
	/// </summary>
	public void SetupGraphics()
	{
		int quality = Mathf.Clamp(ObscuredPrefs.GetInt("settings_graphicQuality"), 0, 4);

		QualitySettings.SetQualityLevel(quality);
		vegetationMultiplier = (quality + 1) / 5f;

		Log("Graphics quality level " + quality + ".");
	}

	/// <summary>
	/// After a quality change: the loaded track's foam and lighting follow the new level.
	/// </summary>
	public IEnumerator UpdateGraphicElements()
	{
		// The new level is in place from the next frame
		yield return null;

		if (foamGroup)
		{
			if (QualitySettings.GetQualityLevel() > 1)
			{
				if (!foamGroup.gameObject.activeSelf)
					foamGroup.EnableFoam();
			}
			else
			{
				foamGroup.DisableFoam();
			}
		}

		GameObject lighting = GameObject.Find("LightingManager");
		if (lighting)
			lighting.GetComponent<LightingManager>().apply = true;
	}

	//**************************************************************************
	//  TRACKS
	//**************************************************************************

	/// <summary>
	/// Loads a track's scene (named by its ID) and sets up its race for currentGameMode. A menu
	/// background runs a demo race and leaves the game in the menu (Main). showLoading brings the
	/// loading panel in first: from the right toward a race, from the left back to the menu; the
	/// caller takes it away with CloseLoadingScreen.
	/// </summary>
	public IEnumerator DoLoadLevel(string trackID, bool menuBackground, bool showLoading, bool toRace)
	{
		Log("Loading track " + trackID + (menuBackground ? " for the menu..." : "..."));

		// Nothing of the track that is left stays paused
		Time.timeScale = 1f;
		pauseManager.canPause = false;
		pauseManager.isPaused = false;
		isRacePaused = false;

		if (showLoading)
		{
			sceneLoadingPercent = 0;
			guiElements.loadingPanel.loadingCircle.fillAmount = 0;

			if (toRace)
				guiElements.loadingPanel.FadeInFromRight();
			else
				guiElements.loadingPanel.FadeInFromLeft();

			// The panel covers the screen before the scene is swapped
			yield return new WaitForSecondsRealtime(0.5f);
		}

		if (menuBackground)
			currentGameMode = GameMode.Demo;

		// The elements of the old track go with it; the new one registers its own
		sceneryElements.Clear();
		foamGroup = null;

		AsyncOperation loading = SceneManager.LoadSceneAsync(trackID);
		if (loading != null)
			yield return loading;

		sceneLoadingPercent = 100;
		guiElements.loadingPanel.loadingCircle.fillAmount = 1;

		// The track's objects wake up
		yield return null;

		GameObject startGrid = GameObject.Find("StartGrid");

		if (startGrid == null)
		{
			Log("Track " + trackID + " has no race (no StartGrid); the game stays where it is.");
			CloseLoadingScreen(toRace);
		}
		else
		{
			startGrid.GetComponent<RaceManager>().InitTrackMode();
			Log("Track " + trackID + " ready (" + currentGameMode + ").");
		}

		if (menuBackground)
			currentGameMode = GameMode.Main;
	}

	/// <summary>
	/// The tutorial race again, after a lost one (started by name by RaceManager).
	/// </summary>
	public IEnumerator RestartTutorialRace()
	{
		yield return StartCoroutine(DoLoadLevel(tutorialTrackID, false, true, true));

		CloseLoadingScreen(true);

		GameObject startGrid = GameObject.Find("StartGrid");
		if (startGrid)
			startGrid.GetComponent<RaceManager>().Invoke("BeginRace", 1f);
	}

	/// <summary>
	/// The ID of any track, for the demo race behind the menu.
	/// </summary>
	public string GetRandomRacetrack()
	{
		if (availableTracks.Count == 0)
			return tutorialTrackID;

		return (string)availableTracks[UnityEngine.Random.Range(0, availableTracks.Count)].trackID;
	}

	//**************************************************************************
	//  FORMATTING
	//**************************************************************************

	/// <summary>
	/// Channels 0-255, e.g. RGB(255, 46, 75).
	/// </summary>
	public Color RGB(int r, int g, int b)
	{
		return new Color(r / 255f, g / 255f, b / 255f, 1f);
	}

	/// <summary>
	/// A race time: 83.456 gives "01:23.456".
	/// </summary>
	public string ConvertSecondsToTime(float seconds)
	{
		return GetMinutesFromTime(seconds) + ":" + GetSecondsFromTime(seconds) + "." + GetMillisecondsFromTime(seconds);
	}

	/// <summary>
	/// A gap between two times: 1.5 gives "1.500"; a minute or more is written as a time.
	/// </summary>
	public string ConvertSecondsToGap(float seconds)
	{
		if (seconds >= 60f)
			return ConvertSecondsToTime(seconds);

		return (Milliseconds(seconds) / 1000) + "." + GetMillisecondsFromTime(seconds);
	}

	/// <summary>
	/// A wait: "2d 5h", "3h 12m" or "04:59" below an hour; clock gives "53:04:59" (hours, minutes,
	/// seconds) for a countdown that ticks every second. Nothing left is "00:00".
	/// </summary>
	public string ConvertSecondsToRemainingTime(float seconds, bool clock = false)
	{
		int total = Mathf.Max(0, Mathf.FloorToInt(seconds));
		int minutes = total / 60 % 60;
		int secs = total % 60;

		if (clock)
			return (total / 3600).ToString("00") + ":" + minutes.ToString("00") + ":" + secs.ToString("00");
		if (total >= 86400)
			return (total / 86400) + "d " + (total / 3600 % 24) + "h";
		if (total >= 3600)
			return (total / 3600) + "h " + minutes + "m";

		return minutes.ToString("00") + ":" + secs.ToString("00");
	}

	public string GetMinutesFromTime(float time)
	{
		return (Milliseconds(time) / 60000).ToString("00");
	}

	public string GetSecondsFromTime(float time)
	{
		return (Milliseconds(time) / 1000 % 60).ToString("00");
	}

	public string GetMillisecondsFromTime(float time)
	{
		return (Milliseconds(time) % 1000).ToString("000");
	}

	static long Milliseconds(float seconds)
	{
		// Rounded, so 83.4 (83.3999...) is 83400 ms
		return (long)Math.Round(Math.Max(0f, seconds) * 1000.0);
	}

	public float KmToMile(float km)
	{
		return km * 0.621371f;
	}

	//**************************************************************************
	//  ENCODING (PocketRushEncryptionTools holds the one implementation)
	//**************************************************************************

	public string CompressString(string text)
	{
		return PocketRushEncryptionTools.CompressString(text);
	}

	public string DecompressString(string compressedText)
	{
		return PocketRushEncryptionTools.DecompressString(compressedText);
	}

	public string GenerateHMACSHA1(string data, string key, bool toBase64)
	{
		return PocketRushEncryptionTools.GenerateHMACSHA1(data, key, toBase64);
	}

	//**************************************************************************
	//  DEVICE
	//**************************************************************************

	/// <summary>
	/// The device's country (e.g. "IT"); empty off Android, where the caller uses another source.
	/// </summary>
	public string GetAndroidLocale()
	{
		if (Application.platform != RuntimePlatform.Android)
			return string.Empty;

		try
		{
			AndroidJavaClass locale = new AndroidJavaClass("java.util.Locale");
			return locale.CallStatic<AndroidJavaObject>("getDefault").Call<string>("getCountry");
		}
		catch
		{
			return string.Empty;
		}
	}

	public bool IsJapanese()
	{
		return ObscuredPrefs.GetString("settings_language") == "ja";
	}
}
