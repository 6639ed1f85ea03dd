using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The screen before and after a race, over the loaded track. Begin shows the selected track, the
/// player's best time and, in single races, the track leaderboards, and starts the race through the
/// track's RaceManager. Finish shows what RaceManager hands over: time, stars, coins, experience,
/// level up and record; a challenge finish goes on to the challenge detail screen.
/// </summary>
public class GUIScreenRace : MonoBehaviour
{
	public enum ViewMode { Begin, Finish }

	[Header("Track bubble")]
	public GUIItemPageManager pageManager;
	public Image bubbleBG;
	public Image bubbleFG;
	public Image bubbleShadow;

	[Header("Begin")]
	public GameObject beginGroup;
	public Text playerBestText;
	public Text allTimeBestText;
	public Text weekBestText;
	public Text leaderboardText;
	public GameObject leaderboardLoader;
	public GameObject buttonThirPersonCamera;
	public GameObject buttonThirPersonImage;
	public GUIAnimator repairAnimator;

	[Header("Finish")]
	public GameObject finishGroup;
	public Text raceTimeText;
	public Text placementText;
	public Text coinsText;
	public Text expText;
	public Image expBar;

	[Header("Energy ad")]
	public GameObject energyAdButton;
	public RectTransform energyAdEndPoint;

	[HideInInspector] public ViewMode viewMode;
	[HideInInspector] public GUIAnimator animator;
	[HideInInspector] public bool energyAdFilled;
	[HideInInspector] public ObscuredInt racesToday;

	// Results of the last race, set by RaceManager
	[HideInInspector] public bool newRecord;
	[HideInInspector] public int previousStars;
	[HideInInspector] public int currentStars;
	[HideInInspector] public ObscuredInt coinsWon;
	[HideInInspector] public ObscuredBool didLevelUp;
	[HideInInspector] public ObscuredInt startingExp;
	[HideInInspector] public int expGained;

	// Track leaderboards, set by BackendManager as they arrive
	[HideInInspector] public ArrayList allTimeBestLeaderboard;
	[HideInInspector] public ArrayList aroundPlayerLeaderboard;
	[HideInInspector] public ArrayList weekBestTrackLeaderboard;
	[HideInInspector] public ArrayList aroundPlayerWeekLeaderboard;

	// Tournament, set by GUIScreenTournament and GUITournamentTrack
	[HideInInspector] public Color bgColorTour, fgColorTour;
	[HideInInspector] public string[] tourTracks;
	[HideInInspector] public float[] tourTimes;
	[HideInInspector] public string[] tourGhosts;
	[HideInInspector] public int tourIndex;

	GameObject animationHandle;
	ArrayList shownAllTime, shownWeek, shownRows;

	void Awake()
	{
		animationHandle = transform.Find("AnimationHandle").gameObject;
		animator = animationHandle.GetComponent<GUIAnimator>();
	}

	public void FadeIn()
	{
		GameManager.Instance.guiElements.lastOpenedPage = gameObject;
		GameManager.Instance.guiElements.effectsCheckboard.FadeOut();
		GameManager.Instance.guiElements.effectsVignette.FadeOut();
		GameManager.Instance.guiElements.bottomBar.FadeOut();

		if (viewMode == ViewMode.Finish && GameManager.Instance.currentGameMode == GameManager.GameMode.Challenge)
		{
			// The challenge detail screen shows a challenge race's result.
			OpenLevelUpIfAny();
			GameManager.Instance.guiElements.challengeDetailView.viewMode = GUIScreenChallengeDetail.ViewMode.Finish;
			GameManager.Instance.guiElements.challengeDetailView.FadeIn();
			return;
		}

		GameManager.Instance.guiElements.topBar.FadeIn();
		GameManager.Instance.guiElements.topBar.EnableBackButton();
		// Listeners are cleared first, so repeated FadeIn calls don't stack GoBack handlers.
		GameManager.Instance.guiElements.topBar.backButton.onClick.RemoveAllListeners();
		GameManager.Instance.guiElements.topBar.backButton.onClick.AddListener(delegate { GoBack(); });

		beginGroup.SetActive(viewMode == ViewMode.Begin);
		finishGroup.SetActive(viewMode == ViewMode.Finish);
		SetupBubble();

		if (viewMode == ViewMode.Begin)
			SetupBegin();
		else
			SetupFinish();

		animationHandle.SetActive(true);
		animator.DoFadeIn();
	}

	public void FadeOut()
	{
		StopCoroutine("ShowResultPages");
		animator.DoFadeOut();
	}

	/// <summary>
	/// The bubble takes the track's colours, or the tournament's, and shows the track's stars.
	/// </summary>
	void SetupBubble()
	{
		ITEMTrack track = GameManager.Instance.selectedTrack;
		bool tournament = GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament;
		bubbleBG.color = tournament ? bgColorTour : track.backgroundColor;
		bubbleFG.color = tournament ? fgColorTour : track.foregroundColor;
		bubbleFG.sprite = track.foreground.sprite;
		bubbleShadow.sprite = track.shadow.sprite;

		GameObject page = pageManager.LoadFirstPage("Page_TrackMain");
		if (page)
		{
			PAGETrackMain main = page.GetComponent<PAGETrackMain>();
			main.trackNumber.text = track.trackSequential.ToString();
			main.trackStars = ObscuredPrefs.GetInt("trk_" + (string)track.trackID + "_stars");
			main.Init();
		}
	}

	#region Begin

	void SetupBegin()
	{
		// RaceManager only ever raises the record flag, so it is lowered before each race.
		newRecord = false;
		energyAdButton.SetActive(false);
		// A time under 1 s counts as no time.
		playerBestText.text = GetPlayerBestTime() > 1f ? GameManager.Instance.ConvertSecondsToTime(GetPlayerBestTime()) : "-";
		allTimeBestText.text = "-";
		weekBestText.text = "-";
		leaderboardText.text = string.Empty;

		// The repair reminder shows while the selected car is worn.
		repairAnimator.DoFadeOut();
		GameManager.Instance.guiElements.garageView.UpdateRepairData();
		if ((float)GameManager.Instance.guiElements.garageView.totalStatusPercent < 1f)
			repairAnimator.DoFadeIn();

		// Track leaderboards exist for single races only; the lists are filled in as they arrive.
		allTimeBestLeaderboard = aroundPlayerLeaderboard = weekBestTrackLeaderboard = aroundPlayerWeekLeaderboard = null;
		shownAllTime = shownWeek = shownRows = null;
		leaderboardLoader.SetActive(GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace);
		if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
		{
			string trackID = GameManager.Instance.selectedTrack.trackID;
			float best = GetPlayerBestTime();
			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetLeaderboard(trackID, best, BackendManager.LeaderboardType.AllTimeTopTen));
			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetLeaderboard(trackID, best, BackendManager.LeaderboardType.WeekTopTen));
			// Scores around the player need a time of the player's own.
			if (best > 1f)
			{
				BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetLeaderboard(trackID, best, BackendManager.LeaderboardType.AroundPlayer));
				BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetLeaderboard(trackID, best, BackendManager.LeaderboardType.WeekAroundPlayer));
			}
		}
	}

	float GetPlayerBestTime()
	{
		if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
			return GameManager.Instance.GetPlayerTimeForTournamentTrackId(GameManager.Instance.selectedTrack.trackID);
		return ObscuredPrefs.GetFloat("trk_" + (string)GameManager.Instance.selectedTrack.trackID + "_time");
	}

	public void CantLoadLeaderboard()
	{
		leaderboardLoader.SetActive(false);
		if (shownRows == null)
			leaderboardText.text = "-";
	}

	/// <summary>
	/// Shows the lists that came in since the last look: the all-time and week bests, and the rows
	/// around the player (the top ten while the player has no time).
	/// </summary>
	void ShowLeaderboards()
	{
		if (allTimeBestLeaderboard != shownAllTime && allTimeBestLeaderboard.Count > 0)
			allTimeBestText.text = GameManager.Instance.ConvertSecondsToTime(GetRowScore((Hashtable)allTimeBestLeaderboard[0]));
		shownAllTime = allTimeBestLeaderboard;

		if (weekBestTrackLeaderboard != shownWeek && weekBestTrackLeaderboard.Count > 0)
			weekBestText.text = GameManager.Instance.ConvertSecondsToTime(GetRowScore((Hashtable)weekBestTrackLeaderboard[0]));
		shownWeek = weekBestTrackLeaderboard;

		ArrayList rows = aroundPlayerLeaderboard != null ? aroundPlayerLeaderboard : allTimeBestLeaderboard;
		if (rows == null || rows == shownRows)
			return;
		shownRows = rows;
		leaderboardLoader.SetActive(false);

		string text = string.Empty;
		for (int i = 0; i < rows.Count; i++)
		{
			Hashtable row = (Hashtable)rows[i];
			string position = row["position"] != null ? row["position"].ToString() : (i + 1).ToString();
			string name = GameManager.Instance.GetUsername(row["fb_first_name"] as string, row["fb_last_name"] as string, System.Convert.ToString(row["id"]));
			text += position + ". " + name + "  " + GameManager.Instance.ConvertSecondsToTime(GetRowScore(row)) + "\n";
		}
		leaderboardText.text = text.TrimEnd('\n');
	}

	/// <summary>
	/// A row's score comes as a number or a numeric string, in seconds.
	/// </summary>
	float GetRowScore(Hashtable row)
	{
		float score;
		float.TryParse(System.Convert.ToString(row["score"], System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out score);
		return score;
	}

	/// <summary>
	/// Starts the race on the loaded track. Without fuel or free play the fuel shop opens instead.
	/// </summary>
	public void PressStart()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		if (ObscuredPrefs.GetInt("user_fuel") <= 0 && FuelManager.Instance.GetFreePlayStatus() == FuelManager.FreePlayStatus.None)
		{
			GameManager.Instance.guiElements.topBar.SelectFuel();
			return;
		}

		GameObject startGrid = GameObject.Find("StartGrid");
		if (!startGrid)
		{
			GameManager.Instance.Log("No race track is loaded, so the race can't start.");
			return;
		}

		PrepareGhost();
		GameManager.Instance.guiElements.topBar.FadeOut();
		repairAnimator.DoFadeOut();
		FadeOut();
		startGrid.GetComponent<RaceManager>().BeginRace();
	}

	/// <summary>
	/// Single races run against the player's own best, tournaments against the week leader's.
	/// Challenge ghosts are set by RaceManager.
	/// </summary>
	void PrepareGhost()
	{
		GameObject ghostObject = GameObject.Find("Ghost");
		if (!ghostObject)
			return;
		GhostBehavior ghost = ghostObject.GetComponent<GhostBehavior>();

		if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
		{
			ghost.InitGhost(GhostBehavior.GhostMode.LocalBest, GameManager.Instance.guiElements.bottomBar.playerAvatar.texture as Texture2D,
				ObscuredPrefs.GetString("ghost_" + (string)GameManager.Instance.selectedTrack.trackID));
		}
		else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
		{
			string data = tourGhosts != null && tourIndex < tourGhosts.Length ? tourGhosts[tourIndex] : string.Empty;
			ghost.InitGhost(GhostBehavior.GhostMode.LocalTour, GameManager.Instance.guiElements.tournamentView.firstPlayerAvatar, data);
		}
	}

	/// <summary>
	/// Opens the garage over this screen; its back button brings this screen back.
	/// </summary>
	public void PressRepair()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.garageView.FadeIn();
	}

	#endregion

	#region Finish

	void SetupFinish()
	{
		coinsText.text = coinsWon.ToString("N0");
		expText.text = "+" + expGained.ToString("N0");
		energyAdButton.SetActive(UnityAdsManager.Instance.CheckAdReady());
		StartCoroutine(FillExperience());
		OpenLevelUpIfAny();

		// Single races get their time and placement from SetupPlayerPlacement; RaceManager leaves a
		// tournament race's time in its track's slot.
		if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
		{
			raceTimeText.text = GameManager.Instance.ConvertSecondsToTime(tourTimes[tourIndex]);
			placementText.text = string.Empty;
		}
	}

	/// <summary>
	/// Shows a single race's time and placement, then its stars, prize and record pages.
	/// </summary>
	public void SetupPlayerPlacement(float time)
	{
		raceTimeText.text = GameManager.Instance.ConvertSecondsToTime(time);
		placementText.text = GameManager.Instance.lastRacePos + "/" + ((int)GameManager.Instance.selectedTrack.trackOpponents + 1);
		StopCoroutine("ShowResultPages");
		StartCoroutine("ShowResultPages");
	}

	IEnumerator ShowResultPages()
	{
		GameObject page = pageManager.LoadFirstPage("Page_TrackMain");
		if (page)
		{
			PAGETrackMain main = page.GetComponent<PAGETrackMain>();
			main.trackNumber.text = GameManager.Instance.selectedTrack.trackSequential.ToString();
			main.trackStars = currentStars;
			main.trackStarsPrevious = previousStars;
			main.InitAnimated(2f);
		}
		// The stars page replaces the bubble's page. Realtime waits, so a stopped time scale does
		// not hold the pages back.
		yield return new WaitForSecondsRealtime(2.5f);

		if ((int)coinsWon > 0)
		{
			page = pageManager.LoadNewPage("Page_SingleRacePrize", GUIItemPageManager.TransitionDirection.Left);
			if (page)
			{
				PAGESingleRacePrize prize = page.GetComponent<PAGESingleRacePrize>();
				prize.trackNumber.text = GameManager.Instance.selectedTrack.trackSequential.ToString();
				prize.prizeNumber.text = coinsWon.ToString();
			}
			yield return new WaitForSecondsRealtime(2.5f);
		}

		if (newRecord)
			pageManager.LoadNewPage("Page_SingleRaceRecord", GUIItemPageManager.TransitionDirection.Left);
	}

	/// <summary>
	/// The bar runs from the experience before the race (from empty after a level up) to now.
	/// </summary>
	IEnumerator FillExperience()
	{
		float needed = Mathf.Max(1, GameManager.Instance.GetExperienceNeeded());
		float from = didLevelUp ? 0f : Mathf.Clamp01((int)startingExp / needed);
		float to = Mathf.Clamp01(GameManager.Instance.GetCurrentLevelExperience() / needed);
		for (float t = 0; t < 1f; t += Time.unscaledDeltaTime)
		{
			expBar.fillAmount = Mathf.Lerp(from, to, t);
			yield return null;
		}
		expBar.fillAmount = to;
	}

	void OpenLevelUpIfAny()
	{
		// The page opens once per level up (it pays its prize).
		if (didLevelUp)
		{
			didLevelUp = false;
			Invoke("OpenLevelUp", 1.5f);
		}
	}

	void OpenLevelUp()
	{
		GameManager.Instance.guiElements.infoView.AddPageLevelUp();
		GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Girl, delegate { GameManager.Instance.guiElements.bottomBar.Refresh(); });
	}

	public void PressEnergyAd()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		UnityAdsManager.Instance.ShowAd(UnityAdsManager.Prize.EnergyRace);
	}

	#endregion

	/// <summary>
	/// Leaves the track for the menu of the mode played: the track list, the challenges or the
	/// tournament.
	/// </summary>
	public void GoBack()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		FadeOut();
		repairAnimator.DoFadeOut();
		GameManager.Instance.guiElements.topBar.FadeOut();
		GameManager.Instance.guiElements.inGameView.FadeOut();
		StartCoroutine("DoSelectExit");
	}

	IEnumerator DoSelectExit()
	{
		GameManager.GameMode mode = GameManager.Instance.currentGameMode;
		// Leaving ends the retries: the next race gets a new palette, field and victory roll, as
		// GUIScreenPause.Exit does.
		GameManager.Instance.lastPalette = -1;
		GameManager.Instance.previousOpponents.Clear();
		GameManager.Instance.previousOpponentsPaints.Clear();
		GameManager.Instance.previousProbability = -1;
		GoogleAdsManager.Instance.Invoke("ShowInterstitial", 0.3f);

		yield return StartCoroutine(GameManager.Instance.DoLoadLevel(GameManager.Instance.GetRandomRacetrack(), true, true, false));
		GameManager.Instance.CloseLoadingScreen(false);
		AkSoundEngine.PostEvent("menu_start", GameManager.Instance.gameObject);

		GameManager.Instance.guiElements.topBar.FadeIn();
		GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
		GameManager.Instance.guiElements.effectsVignette.FadeIn();
		if (mode == GameManager.GameMode.Tournament)
			GameManager.Instance.guiElements.tournamentView.FadeIn();
		else if (mode == GameManager.GameMode.Challenge)
			GameManager.Instance.guiElements.challengeView.FadeIn();
		else
		{
			GameManager.Instance.guiElements.bottomBar.FadeIn();
			GameManager.Instance.guiElements.scrollerSelectTrack.FadeIn(GameManager.Instance.lastTrackNumberPlayed - 1);
		}

		// After a few races of the day an instant offer may show.
		PurchaseManager.Instance.TriggerInstantOffer(false);
	}

	void Update()
	{
		if (!animationHandle.activeInHierarchy)
			return;

		if (viewMode == ViewMode.Begin)
			ShowLeaderboards();

		// UnityAdsManager raises the flag once the energy of a watched ad is given.
		if (energyAdFilled)
		{
			energyAdFilled = false;
			energyAdButton.SetActive(false);
			GameManager.Instance.guiElements.flow.Emit(GUIValueContainer.ValueItem.Energy, energyAdEndPoint, 1.5f, 2, GUIFlow.EmitType.DownIn, 1, animator);
		}

		GameManager.Instance.HandleAndroidBackButton(animator, delegate { GoBack(); });
	}
}
