/*
 * Runs the tournament screen. FadeIn calls InitActiveTournament, which picks the tournament whose
 * date range covers the current time, resets stored daily and weekly progress when a new day or
 * week begins, pays out prizes found in the previous results, and builds one row per tournament
 * track. FillTournamentData turns a leaderboard Hashtable into target values for the daily
 * distance bar, and FixedUpdate eases the shown markers toward those targets and fades counters
 * that overlap. Repeating invokes poll the weekly and daily timers and request fresh data every 30
 * seconds until FadeOut cancels them. Inside the last 30 minutes of the week the screen hands over
 * to the ladder view.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Needs a child named "AnimationHandle" carrying a GUIAnimator. Awake looks it up, and
/// FixedUpdate, FadeIn, FadeOut and Update all go through it.
/// </summary>
public class GUIScreenTournament : MonoBehaviour {

	/// <summary>
	/// Child found by name in Awake. Only its GUIAnimator is used after that.
	/// </summary>
	private GameObject animationHandle;

	private GUIAnimator animator;

	[Header("Header items")]
	public Text title;

	public Text prize;

	public Text weeklyRemainingTime;

	[Header("Track items")]
	public GameObject trackEntry;

	public Transform trackEntryParent;

	[Header("Daily KM Bar")]
	public Text remainingTime;

	public Image noTime;

	public Image kmBar;

	public Image kmBarBG;

	[Header("Marker - You")]
	public RectTransform markerYou;

	public Text markerYouKm;

	public Text markerYouCash;

	public GameObject markerYouCashObject;

	public Image markerYouImage;

	public Sprite markerYouActive;

	public Sprite markerYouInactive;

	[Header("Marker - Last")]
	public RectTransform markerLast;

	public Text markerLastKm;

	public Text markerLastCash;

	public Image markerLastImage;

	public Sprite markerLastActive;

	public Sprite markerLastInactive;

	[Header("Marker - Best")]
	public RectTransform markerBest;

	public Text markerBestKm;

	public Text markerBestCash;

	public Image markerBestImage;

	public Sprite markerBestActive;

	public Sprite markerBestInactive;

	[Header("Cash counter elements")]
	public RectTransform cashCounterYouTransform;

	public RectTransform cashCounterLastTransform;

	public CanvasGroup cashCounterLastCanvas;

	public RectTransform cashCounterBestTransform;

	public CanvasGroup cashCounterBestCanvas;

	[Header("Km counter elements")]
	public RectTransform kmCounterYouTransform;

	public RectTransform kmCounterLastTransform;

	public CanvasGroup kmCounterLastCanvas;

	public RectTransform kmCounterBestTransform;

	public CanvasGroup kmCounterBestCanvas;

	[Header("Tutorial sprites")]
	public Sprite tutorialIntro;

	public Sprite tutorialDaily;

	public Sprite tutorialWeekly;

	public Sprite tutorialBubbles;

	[Header("Texts")]
	public Text textDaily;
    [HideInInspector]
    public TimeSpan span;

    [HideInInspector]
	public Texture2D firstPlayerAvatar;

	/// <summary>
	/// Gates the easing in FixedUpdate. EnableAnimation sets it 0.6 s after FadeIn, and FadeOut
	/// clears it, so markers keep their last values while the screen is hidden.
	/// </summary>
	private bool canAnimate;

	/// <summary>
	/// Shown fraction of the daily bar; 1 means the highest score on the board. It is eased toward
	/// markerYou_pos_target and clamped to 0..1 only where it is used for placing the marker.
	/// </summary>
	private float markerYou_pos;

	private float markerYou_pos_target;

	private float markerLast_pos;

	private float markerLast_pos_target;

	/// <summary>
	/// Shown prize under the player marker. It is eased toward the daily prize for the player's
	/// current position.
	/// </summary>
	private float markerYou_cash;

	private float markerYou_cash_target;

	private float markerYou_km;

	private float markerYou_km_target;

	private float markerLast_km;

	private float markerLast_km_target;

	private float markerBest_km;

	private float markerBest_km_target;

	/// <summary>
	/// One-based place in the previous week's top 20, or 0 when the player is not in it or no check
	/// ran. CheckIfPlayerWon fills it.
	/// </summary>
	private int playerWeekPosition;

	private int playerDayPosition;

	private int playerWeekPositionPrevious;

	private int playerDayPositionPrevious;

    /// <summary>
    /// Handed to the ladder view in FadeIn and CheckWeeklyTimer; nothing in this class fills it.
    /// </summary>
    [HideInInspector]
    public Hashtable currentTournamentResults;

    /// <summary>
    /// Read by CheckIfPlayerWon, which expects ArrayLists of row Hashtables under "week_result" and
    /// "day_result".
    /// </summary>
    [HideInInspector]
    public Hashtable previousTournamentResults;

    [HideInInspector]
	public ObscuredBool firstInit = false;

	/// <summary>
	/// Loaded from the "settings_miles" preference on each FadeIn. It picks the unit of the marker
	/// labels in FixedUpdate.
	/// </summary>
	private bool miles;

	private string lengthUnity = "km";

	/// <summary>
	/// Null when no tournament range covers the current time. Most methods after
	/// InitActiveTournament dereference it without checking.
	/// </summary>
	[HideInInspector]
	public Tournament currentTournament;

	/// <summary>
	/// Weekly leader's time in seconds for the first track, set by FillTournamentData. Track rows
	/// built later show it only when it is above 20.
	/// </summary>
	[HideInInspector]
	public float bestTime_1;

	[HideInInspector]
	public float bestTime_2;

	[HideInInspector]
	public float bestTime_3;

	private void Awake()
	{
		// Transform.Find returns null when the child is missing, so reading .gameObject then
		// throws and the screen cannot start.
		animationHandle = transform.Find("AnimationHandle").gameObject;
		animator = animationHandle.GetComponent<GUIAnimator>();
	}


	private void Start()
	{
		Localize();
	}

	void Localize()
	{
		textDaily.text = LanguageManager.Instance.GetLocalizedString("pr_tour_daily");
	}

	/// <summary>
	/// Repeated every 30 s while the screen is open. The coroutine is started on BackendManager, so
	/// its lifetime is tied to that object and not to this screen.
	/// </summary>
	public void UpdateTournamentData()
	{
		BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetTournamentResults(true));
	}

	/// <summary>
	/// Returns -2, a non-negative ladder code, or -1, and runs the daily and weekly resets on the
	/// way. When several tournaments cover the current time, the first one in list order wins.
	/// </summary>
	private int InitActiveTournament()
	{
		// Reset so a stale tournament is never reused. If no tournament in the list covers the
		// current time, currentTournament stays null and -2 is returned.
		currentTournament = null;

		DateTime dateTime = TimeManager.Instance.GetDateTime();

		foreach (Tournament tournament in GameManager.Instance.tournamentList)
		{
			// Both ends are inclusive, so a tournament is still current at the exact moment of its
			// endDate.
			if (dateTime >= tournament.startDate && dateTime <= tournament.endDate)
			{
				currentTournament = tournament;
				break;
			}
		}
		if (currentTournament == null)
		{
			return -2;
		}

        // Inside the last 30 minutes of the week the screen is not set up; the positive seconds
        // left (plus one) tell FadeIn to open the ladder view instead. Any non-negative return
        // means "show ladder", -1 means the screen was set up normally, and -2 that no
        // tournament is running.
        span = currentTournament.endDate - TimeManager.Instance.GetDateTime();
        if (span.TotalMinutes < 30.0)
		{
			// The cast truncates toward zero, so the +1 keeps the result at least 1 for any span
			// above -1 s. It can never collide with -1 or -2. Example: 630.4 s left gives 630 + 1
			// = 631.
			return (int)span.TotalSeconds + 1;
		}

        // A day counts as new when its DayOfYear differs from the stored one. The daily score and
        // its timestamp are then zeroed before anything reads them.
        if (dateTime.DayOfYear != ObscuredPrefs.GetInt("tour_lastDayID"))
		{
			ObscuredPrefs.SetInt("tour_lastDayID", dateTime.DayOfYear);
			ObscuredPrefs.SetFloat("tour_dayScore", 0f);
			ObscuredPrefs.SetInt("tour_dayScoreTimestamp", 0);

			GameManager.Instance.Log("Daily tournament id " + dateTime.DayOfYear + " has started!");
		}
		else
		{
			GameManager.Instance.Log("Daily tournament id " + dateTime.DayOfYear + " is going on.");
		}

        Hashtable weekData = null;

        // A new week is detected by id alone. The stored week data gets one entry per track, keyed
        // by track name, with a 1-based number, zero times as strings and no ghost. A repeated
        // track name makes Hashtable.Add throw.
        if ((int)currentTournament.id != ObscuredPrefs.GetInt("tour_lastWeekID"))
		{
			weekData = new Hashtable();
			int trackNumber = 1;
			foreach (string tournamentTrack in currentTournament.tracks)
			{
				Hashtable trackData = new Hashtable();
				trackData.Add("number", trackNumber);
				trackData.Add("time", "0");
				trackData.Add("lastTime", "0");
				trackData.Add("ghost", string.Empty);
				weekData.Add(tournamentTrack, trackData);
				trackNumber++;
			}

            ObscuredPrefs.SetString("tour_weekData", JSON.JsonEncode(weekData));
			ObscuredPrefs.SetInt("tour_lastWeekID", (int)currentTournament.id);
			ObscuredPrefs.SetInt("tour_weekScoreTimestamp", 0);
			ObscuredPrefs.SetString("tour_currentClass", string.Empty);

			// Runs after tour_lastWeekID is set to the new id, so the prize check sees a mismatch
			// and scans the previous week. It reads previousTournamentResults as it stands now,
			// before the request on the next lines is started.
			CheckIfPlayerWon(true);

			GameManager.Instance.Log("--------------- try to read previous tournament");

			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetTournamentResults(false));

			// Old track rows are destroyed so the block below rebuilds them for the new week.
			// Destroy is deferred to the end of the frame, so the rows are detached now to bring
			// childCount to zero in this call.
			foreach (Transform item in trackEntryParent)
			{
				Destroy(item.gameObject);
			}
			trackEntryParent.DetachChildren();
			GameManager.Instance.Log("Weekly tournament id " + currentTournament.id + " has started.");
		}
		else
		{
			weekData = (Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("tour_weekData"));
			GameManager.Instance.Log("Weekly tournament id " + currentTournament.id + " is going on.");
			CheckIfPlayerWon(false);
		}

		// Rows are built only when none exist. On a continuing week the rows from an earlier
		// opening are kept, and only SetUserTime in FadeIn updates them.
		if (trackEntryParent.childCount == 0)
		{
			int trackIndex = 0;

			// Both arrays hold three entries, so a tournament with more than three tracks throws
			// at the fourth row. tourTimes is only allocated here.
			GameManager.Instance.guiElements.singleRaceView.tourTracks = new string[3];
			GameManager.Instance.guiElements.singleRaceView.tourTimes = new float[3];

			foreach (string tournamentTrack in currentTournament.tracks)
			{
				GameObject rowObject = Instantiate(trackEntry);
				rowObject.transform.SetParent(trackEntryParent);
				rowObject.transform.localScale = Vector3.one;
				rowObject.name = "TourTrack_" + trackIndex;
				GUITournamentTrack row = rowObject.GetComponent<GUITournamentTrack>();
				row.Init(tournamentTrack, (int)currentTournament.colorValue, trackIndex);
				GameManager.Instance.guiElements.singleRaceView.tourTracks[trackIndex] = tournamentTrack.ToString();

				switch (trackIndex)
				{
					case 0:
						// At or below 20 s the row keeps whatever Init wrote. For example,
						// bestTime_1 = 0, before any leaderboard has arrived, leaves the text
						// untouched.
						if (bestTime_1 > 20.0)
						{
							row.bestTimeText.text = GameManager.Instance.ConvertSecondsToTime(bestTime_1);
						}
						break;
					case 1:
						if (bestTime_2 > 20.0)
						{
							row.bestTimeText.text = GameManager.Instance.ConvertSecondsToTime(bestTime_2);
						}
						break;
					case 2:
						if (bestTime_3 > 20.0)
						{
							row.bestTimeText.text = GameManager.Instance.ConvertSecondsToTime(bestTime_3);
						}
						break;
				}
				trackIndex++;
			}
		}

		title.text = string.Format(LanguageManager.Instance.GetLocalizedString("pr_tour_week_1p"), currentTournament.id) + ": " + (string)currentTournament.title;
		// The header shows the first entry of the weekly prize list, or nothing when the list is
		// empty.
		if (GameManager.Instance.weeklyPrizesList.Count > 0)
		{
			prize.text = GameManager.Instance.weeklyPrizesList[0].ToString();
		}
		else
		{
			prize.text = string.Empty;
		}
		// FadeOut cancels this by name, as does CheckWeeklyTimer when it switches to the ladder
		// view.
		InvokeRepeating("CheckWeeklyTimer", 0f, 1f);
		return -1;
	}

	/// <summary>
	/// Pays out at most one weekly and one daily prize per new week or day, then queues the result
	/// pages in the info view. A stored check id of 0 means there was never a previous round, so
	/// the scan is skipped but the check marker is still moved to the current id. Example: week
	/// check 41 and new week id 42 leads to scanning the previous week and storing 42, so reopening
	/// the screen does not pay twice.
	/// </summary>
	private void CheckIfPlayerWon(bool newTourStarted)
	{
        string id = ObscuredPrefs.GetString("user_idLogin");
		// nothingChecked stays true only when neither the weekly nor the daily check ran. It decides whether
		// the "new tournament" pages are shown.
		bool nothingChecked = true;
		playerWeekPosition = 0;
		playerDayPosition = 0;
		int weekPrize = 0;
		int dayPrize = 0;
		if (ObscuredPrefs.GetInt("tour_lastWeekCheckPrize") != ObscuredPrefs.GetInt("tour_lastWeekID"))
		{
			if (ObscuredPrefs.GetInt("tour_lastWeekCheckPrize") == 0)
			{
				GameManager.Instance.Log("No previous weekly wins to check now.");
			}
			else
			{
				nothingChecked = false;
				GameManager.Instance.Log("Checking if player has won weekly torunament...");
				float weekScore = 0f;
				ArrayList weekResults = (ArrayList)previousTournamentResults["week_result"];
				// Only the top 20 places are scanned. Missing rows throw and are caught, which
				// leaves weekRowId = "-1" so they never match the user id.
				for (int i = 0; i < 20; i++)
				{
					Hashtable weekRow = new Hashtable();
					string weekRowId = "-1";
					try
					{
						weekRow = (Hashtable)weekResults[i];
						weekRowId = (string)weekRow["id"];
						GameManager.Instance.Log("User id Previous Tournament week: " + weekRowId);
					}
					catch
					{
						GameManager.Instance.Log("Previous weekly leaderboard is empty.");
					}

					if (weekRowId == id)
					{
						playerWeekPosition = i + 1;
						print(GameManager.Instance.weeklyPrizesList[i]);
						// Index i can be up to 19, so weeklyPrizesList must have an entry for
						// every place reached, or this throws.
						weekPrize = Convert.ToInt32(GameManager.Instance.weeklyPrizesList[i]);
						weekScore = float.Parse((string)weekRow["week_score"]);
						// The cash balance and the lifetime log counters are raised together, and
						// a local transaction is recorded for the same amount.
						ObscuredPrefs.SetInt("user_cash", ObscuredPrefs.GetInt("user_cash") + weekPrize);
						ObscuredPrefs.SetInt("log_cashAbsolute", ObscuredPrefs.GetInt("log_cashAbsolute") + weekPrize);
						ObscuredPrefs.SetInt("log_tourWeekPrizeAbsolute", ObscuredPrefs.GetInt("log_tourWeekPrizeAbsolute") + weekPrize);
						ObscuredPrefs.SetInt("log_tourWeekWon", ObscuredPrefs.GetInt("log_tourWeekWon") + 1);
						BackendManager.Instance.GenerateLocalTransaction(weekPrize);
						GameManager.Instance.Log("User placed " + playerWeekPosition + " and won " + weekPrize + " cash in the weekly tournament, with a total time of " + GameManager.Instance.ConvertSecondsToTime(weekScore) + ".");
						break;
					}
				}

				if (playerWeekPosition == 0)
				{
					GameManager.Instance.Log("Player didn't rank in the weekly tournament.");
				}
			}
			ObscuredPrefs.SetInt("tour_lastWeekCheckPrize", ObscuredPrefs.GetInt("tour_lastWeekID"));
		}
		else
		{
			GameManager.Instance.Log("Possible win of previous weekly tournament has already been checked.");
		}

		// dayAlreadyChecked is true only when the daily check had already been done. In that case no daily
		// result page is shown on a continuing week.
		bool dayAlreadyChecked = false;
		if (ObscuredPrefs.GetInt("tour_lastDayCheckPrize") != ObscuredPrefs.GetInt("tour_lastDayID"))
		{
			if (ObscuredPrefs.GetInt("tour_lastDayCheckPrize") == 0)
			{
				GameManager.Instance.Log("No previous daily wins to check now.");
			}
			else
			{
				nothingChecked = false;
				GameManager.Instance.Log("Checking if player has won daily torunament...");
				float dayScore = 0f;
				ArrayList dayResults = (ArrayList)previousTournamentResults["day_result"];
				for (int j = 0; j < 20; j++)
				{
					Hashtable dayRow = new Hashtable();
					string dayRowId = "-1";
					try
					{
						dayRow = (Hashtable)dayResults[j];
						dayRowId = (string)dayRow["id"];
					}
					catch
					{
						GameManager.Instance.Log("Previous daily leaderboard is empty.");
					}

					if (dayRowId == id)
					{
						playerDayPosition = j + 1;
						try
						{
							// List entries may be boxed doubles or boxed ints. Unboxing a boxed
							// int as double throws, and the catch then unboxes it as int.
							dayPrize = (int)(double)GameManager.Instance.dailyPrizesList[j];
						}
						catch
						{
							dayPrize = (int)GameManager.Instance.dailyPrizesList[j];
						}

						dayScore = float.Parse((string)dayRow["day_score"]);
						ObscuredPrefs.SetInt("user_cash", ObscuredPrefs.GetInt("user_cash") + dayPrize);
						ObscuredPrefs.SetInt("log_cashAbsolute", ObscuredPrefs.GetInt("log_cashAbsolute") + dayPrize);
						ObscuredPrefs.SetInt("log_tourDayPrizeAbsolute", ObscuredPrefs.GetInt("log_tourDayPrizeAbsolute") + dayPrize);
						ObscuredPrefs.SetInt("log_tourDayWon", ObscuredPrefs.GetInt("log_tourDayWon") + 1);
						BackendManager.Instance.GenerateLocalTransaction(dayPrize);
						GameManager.Instance.Log("User placed " + playerDayPosition + " and won " + dayPrize + " cash in the daily tournament, with a score of " + dayScore.ToString("N3") + " kms.");
						break;
					}
				}

				if (playerDayPosition == 0)
				{
					GameManager.Instance.Log("Player didn't rank in the daily tournament.");
				}
			}
			ObscuredPrefs.SetInt("tour_lastDayCheckPrize", ObscuredPrefs.GetInt("tour_lastDayID"));
		}
		else
		{
			dayAlreadyChecked = true;
			GameManager.Instance.Log("Possible win of previous daily tournament has already been checked.");
		}

        // The "not ranked" text is filled with "20", the size of the scanned top list.
        string weekMessage = string.Empty;
		if (playerWeekPosition > 0)
		{
			weekMessage = string.Format(LanguageManager.Instance.GetLocalizedString("pr_tour_position_2p"), playerWeekPosition, weekPrize);
			// Weekly and daily placings each add performance and a won-tournament count, so a
			// player ranked in both gets both increments.
			GameManager.Instance.UpdatePlayerPerformance(2f);
			ObscuredPrefs.SetInt("user_wonTournaments", ObscuredPrefs.GetInt("user_wonTournaments") + 1);
		}
		else
		{
			weekMessage = string.Format(LanguageManager.Instance.GetLocalizedString("pr_tour_notranked_1p"), "20");
		}

        string dayMessage = string.Empty;
		if (playerDayPosition > 0)
		{
			dayMessage = string.Format(LanguageManager.Instance.GetLocalizedString("pr_tour_position_2p"), playerDayPosition, dayPrize);
			GameManager.Instance.UpdatePlayerPerformance(2f);
			ObscuredPrefs.SetInt("user_wonTournaments", ObscuredPrefs.GetInt("user_wonTournaments") + 1);
		}
		else
		{
			dayMessage = string.Format(LanguageManager.Instance.GetLocalizedString("pr_tour_notranked_1p"), "20");
			// Overwrites the shared span field with the time left in the week. Under 24 hours an
			// extra line is appended to the daily message.
			span = currentTournament.endDate - TimeManager.Instance.GetDateTime();
            if (span.TotalHours < 24.0)
			{
				dayMessage = dayMessage + "\n\n" + LanguageManager.Instance.GetLocalizedString("pr_tour_lessaday");
			}
		}
		if (newTourStarted)
		{
			// When neither check ran, no page is queued at the start of a new week. Only the last
			// of the three pages carries the OK button, and closing it refreshes the bars after
			// 0.4 s.
			if (!nothingChecked)
			{
				GameManager.Instance.guiElements.infoView.AddPageTextImage(string.Format(LanguageManager.Instance.GetLocalizedString("pr_tour_newtour_1p"), "\"" + (string)currentTournament.title + "\""), string.Empty, null, string.Empty);
				GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tour_prevweek_1p") + "\n\n" + weekMessage, string.Empty, null, string.Empty);
				GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tour_prevday_1p") + "\n\n" + dayMessage, string.Empty, null, LanguageManager.Instance.GetLocalizedString("ok"));
				GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Manager, delegate
				{
					Invoke("RefreshAllBars", 0.4f);
				});
			}
		}
		else if (!dayAlreadyChecked)
		{
			GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tour_prevday_1p") + "\n\n" + dayMessage, string.Empty, null, LanguageManager.Instance.GetLocalizedString("ok"));
			GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Manager, delegate
			{
				GameManager.Instance.Invoke("RefreshCash", 0.4f);
			});
		}
	}

	/// <summary>
	/// Grants 2 experience only for a ranked position. When AddExperience returns true the level-up
	/// page opens. Every path ends in RefreshAllBars after 0.4 s.
	/// </summary>
	private void AssignExperience(int playerWeekPosition)
	{
		if (playerWeekPosition > 0)
		{
			if (GameManager.Instance.AddExperience(2f))
			{
				// Invoke resolves the method by its string name, so renaming OpenLevelUpScreen or
				// RefreshAllBars silently stops these calls.
				Invoke("OpenLevelUpScreen", 0.4f);
			}
			else
			{
				Invoke("RefreshAllBars", 0.4f);
			}
		}
		else
		{
			Invoke("RefreshAllBars", 0.4f);
		}
	}

	private void OpenLevelUpScreen()
	{
		GameManager.Instance.guiElements.infoView.AddPageLevelUp();
		GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Girl, delegate
		{
			Invoke("RefreshAllBars", 0.4f);
		});
	}

	private void RefreshAllBars()
	{
		GameManager.Instance.RefreshCash();
		GameManager.Instance.RefreshCoins();
		GameManager.Instance.RefreshEnergy();
	}

	/// <summary>
	/// Sets the targets that FixedUpdate eases toward, and fills track best times and ghosts from
	/// the weekly leader's row. Distances are scaled by metersMultiplier. The player's stored daily
	/// score counts toward the bar's maximum even when it is not on the board.
	/// </summary>
	public void FillTournamentData(Hashtable data)
	{
		float playerScore = (ObscuredPrefs.GetFloat("tour_dayScore") * (float)GameManager.Instance.metersMultiplier);
		// lowestScore starts at -1 as "no minimum yet". With an empty daily leaderboard it stays -1, and
		// the clamp below puts the last marker at 0.
		float lowestScore = -1f;
		float highestScore = 0f;
		ArrayList dayLeaderboard = (ArrayList)data["day_leaderboard"];

        try
		{
			// JSON numbers arrive as boxed doubles. A missing or differently typed position falls
			// back to 0, which means no prize.
			playerDayPosition = (int)(double)data["day_position"];
		}
		catch
		{
			playerDayPosition = 0;
		}
		foreach (Hashtable item in dayLeaderboard)
		{
			float score = float.Parse((string)item["day_score"]) * (float)GameManager.Instance.metersMultiplier;
			if (score > highestScore)
			{
				highestScore = score;
			}
			if (score < lowestScore || lowestScore < 0f)
			{
				lowestScore = score;
			}
		}
		int dayPrize = 0;
		if (playerDayPosition >= 1 && playerDayPosition <= 20)
		{
			// The clamp keeps the index inside a shorter prize list. Example: position 15 with 10
			// prizes uses index 9.
			int index = Mathf.Clamp(playerDayPosition - 1, 0, GameManager.Instance.dailyPrizesList.Count - 1);
			dayPrize = (int)(double)GameManager.Instance.dailyPrizesList[index];
		}

		// Both labels index dailyPrizesList directly, so an empty list throws here.
		markerBestCash.text = ((int)(double)GameManager.Instance.dailyPrizesList[0]).ToString("N0");
		markerLastCash.text = ((int)(double)GameManager.Instance.dailyPrizesList[GameManager.Instance.dailyPrizesList.Count - 1]).ToString("N0");
		int trackNumber = 1;

		ArrayList weekLeaderboard = (ArrayList)data["week_leaderboard"];

        if (weekLeaderboard.Count > 0)
		{
			GameManager.Instance.guiElements.singleRaceView.tourGhosts = new string[3];
			Hashtable leaderRow = (Hashtable)weekLeaderboard[0];
			// The leader's custom field is decompressed, URL-unescaped and decoded as JSON. Its
			// "tour_weekData" entry has the same shape as the week data stored locally.
			Hashtable leaderCustomData = (Hashtable)JSON.JsonDecode(WWW.UnEscapeURL(GameManager.Instance.DecompressString((string)leaderRow["custom"])));
			// ReceiveAvatar only stores the texture it is given, in firstPlayerAvatar.
			AvatarManager.Instance.GetAvatarByID((string)leaderRow["id_fb"], (string)leaderRow["id"], this);
			bestTime_1 = float.Parse((string)leaderRow["week_score_1"]);
			bestTime_2 = float.Parse((string)leaderRow["week_score_2"]);
			bestTime_3 = float.Parse((string)leaderRow["week_score_3"]);

            foreach (Transform row in trackEntryParent)
			{
				// Rows are matched to week_score_1, week_score_2 and so on in child order, so each
				// row needs a matching key on the leader's row.
				float trackBestTime = float.Parse((string)leaderRow["week_score_" + trackNumber]);
				row.GetComponent<GUITournamentTrack>().bestTimeText.text = GameManager.Instance.ConvertSecondsToTime(trackBestTime);

				Hashtable leaderWeekData = (Hashtable)JSON.JsonDecode((string)leaderCustomData["tour_weekData"]);

                if (leaderWeekData != null)
				{
					foreach (Hashtable trackData in leaderWeekData.Values)
					{
						// Stored numbers are 1-based and the ghost array is 0-based. A number
						// above 3 is out of range for the three-slot array.
						int ghostIndex = (int)(double)trackData["number"] - 1;
						GameManager.Instance.guiElements.singleRaceView.tourGhosts[ghostIndex] = (string)trackData["ghost"];
					}
				}
				trackNumber++;
			}
		}
		else
		{
			foreach (Transform row in trackEntryParent)
			{
				row.GetComponent<GUITournamentTrack>().bestTimeText.text = "-'--\"---";
			}
		}

		// Example: board scores 5 and 12 with a player score of 15. The maximum becomes 15, the
		// player position 1, the last marker 5 km at 0.333, and the best marker 15. With an empty
		// board and a zero score, 0/0 gives NaN, which FixedUpdate resets.
		if (highestScore < playerScore)
		{
			highestScore = playerScore;
		}
		markerYou_km_target = playerScore;
		markerYou_pos_target = playerScore / highestScore;
		markerYou_cash_target = dayPrize;
		markerLast_km_target = Mathf.Clamp(lowestScore, 0f, float.PositiveInfinity);
		markerLast_pos_target = markerLast_km_target / highestScore;
		markerBest_km_target = highestScore;
	}

	public void ReceiveAvatar(Texture2D avatar)
	{
		firstPlayerAvatar = avatar;
	}

	/// <summary>
	/// Each step moves a value by SmoothStep at t = 0.1. That is 3t² − 2t³ = 0.028, or 2.8% of the
	/// remaining gap. Example: 0 toward 10 gives 0.28 on the first step.
	/// </summary>
	private void FixedUpdate()
	{
		if (!animator.gameObject.activeInHierarchy)
		{
			return;
		}
		if (canAnimate)
		{
			markerYou_km = Mathf.SmoothStep(markerYou_km, markerYou_km_target, 0.1f);
			markerYou_pos = Mathf.SmoothStep(markerYou_pos, markerYou_pos_target, 0.1f);
			markerYou_cash = Mathf.SmoothStep(markerYou_cash, markerYou_cash_target, 0.1f);
			markerLast_km = Mathf.SmoothStep(markerLast_km, markerLast_km_target, 0.1f);
			markerLast_pos = Mathf.SmoothStep(markerLast_pos, markerLast_pos_target, 0.1f);
			markerBest_km = Mathf.SmoothStep(markerBest_km, markerBest_km_target, 0.1f);
		}
		// Only NaN and positive infinity are reset. They come from dividing by a zero maximum in
		// FillTournamentData, and the reset keeps fillAmount and positions finite.
		if (float.IsNaN(markerYou_km) || markerYou_km == float.PositiveInfinity)
		{
			markerYou_km = 0f;
		}
		if (float.IsNaN(markerYou_pos) || markerYou_pos == float.PositiveInfinity)
		{
			markerYou_pos = 0f;
		}
		if (float.IsNaN(markerLast_km) || markerLast_km == float.PositiveInfinity)
		{
			markerLast_km = 0f;
		}
		if (float.IsNaN(markerLast_pos) || markerLast_pos == float.PositiveInfinity)
		{
			markerLast_pos = 0f;
		}
		if (float.IsNaN(markerBest_km) || markerBest_km == float.PositiveInfinity)
		{
			markerBest_km = 0f;
		}

        kmBar.fillAmount = markerYou_pos;
		// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right. Indexes 0 and 2
		// give the bar's horizontal extent in world space.
		Vector3[] corners = new Vector3[4];
		kmBar.GetComponent<RectTransform>().GetWorldCorners(corners);
		Vector3 bottomLeft = corners[0];
		Vector3 topRight = corners[2];
		float barWidth = Mathf.Abs(topRight.x - bottomLeft.x);
		// Both markers use markerLast's current height, so only x follows the bar. Clamp01 keeps
		// them on the bar even when a fraction exceeds 1.
		markerYou.position = new Vector2(bottomLeft.x + barWidth * Mathf.Clamp01(markerYou_pos), markerLast.position.y);
		markerLast.position = new Vector2(bottomLeft.x + barWidth * Mathf.Clamp01(markerLast_pos), markerLast.position.y);

        if (miles)
		{
			markerYouKm.text = GameManager.Instance.KmToMile(markerYou_km).ToString("N1") + " " + LanguageManager.Instance.GetLocalizedString("pr_label_mi");
			markerLastKm.text = GameManager.Instance.KmToMile(markerLast_km).ToString("N1") + " " + LanguageManager.Instance.GetLocalizedString("pr_label_mi");
			markerBestKm.text = GameManager.Instance.KmToMile(markerBest_km).ToString("N1") + " " + LanguageManager.Instance.GetLocalizedString("pr_label_mi");
		}
		else
		{
			markerYouKm.text = markerYou_km.ToString("N1") + " " + LanguageManager.Instance.GetLocalizedString("pr_label_km");
			markerLastKm.text = markerLast_km.ToString("N1") + " " + LanguageManager.Instance.GetLocalizedString("pr_label_km");
			markerBestKm.text = markerBest_km.ToString("N1") + " " + LanguageManager.Instance.GetLocalizedString("pr_label_km");
		}

		// The player's prize is shown only at or beyond the last paid place and with some distance
		// driven.
		if (markerYou_pos >= markerLast_pos && markerYou_km > 0f)
		{
			markerYouCashObject.SetActive(true);
			markerYouCash.text = markerYou_cash.ToString("N0");
		}
		else
		{
			markerYouCashObject.SetActive(false);
		}

        // Counters closer than 80 world units fade by 0.07 per physics step, about 15 steps to
        // vanish, and reappear at the same rate. The best counter yields to both others.
        if (Mathf.Abs(cashCounterYouTransform.position.x - cashCounterLastTransform.position.x) < 80f)
		{
			cashCounterLastCanvas.alpha -= 0.07f;
		}
		else
		{
			cashCounterLastCanvas.alpha += 0.07f;
		}

		if (Mathf.Abs(cashCounterYouTransform.position.x - cashCounterBestTransform.position.x) < 80f || Mathf.Abs(cashCounterLastTransform.position.x - cashCounterBestTransform.position.x) < 80f)
		{
			cashCounterBestCanvas.alpha -= 0.07f;
		}
		else
		{
			cashCounterBestCanvas.alpha += 0.07f;
		}
		cashCounterBestCanvas.alpha = Mathf.Clamp01(cashCounterBestCanvas.alpha);
		cashCounterLastCanvas.alpha = Mathf.Clamp01(cashCounterLastCanvas.alpha);

		if (Mathf.Abs(kmCounterYouTransform.position.x - kmCounterLastTransform.position.x) < 80f)
		{
			kmCounterLastCanvas.alpha -= 0.07f;
		}
		else
		{
			kmCounterLastCanvas.alpha += 0.07f;
		}

		if (Mathf.Abs(kmCounterYouTransform.position.x - kmCounterBestTransform.position.x) < 80f || Mathf.Abs(kmCounterLastTransform.position.x - kmCounterBestTransform.position.x) < 80f)
		{
			kmCounterBestCanvas.alpha -= 0.07f;
		}
		else
		{
			kmCounterBestCanvas.alpha += 0.07f;
		}
		kmCounterBestCanvas.alpha = Mathf.Clamp01(kmCounterBestCanvas.alpha);
		kmCounterLastCanvas.alpha = Mathf.Clamp01(kmCounterLastCanvas.alpha);
	}
    
	/// <summary>
	/// The shown countdown subtracts 1800 s so it reaches zero at the 30-minute cutoff. Example:
	/// 7200 s left shows 5400 s. Below the cutoff, FadeOut cancels this repeat.
	/// </summary>
	private void CheckWeeklyTimer()
	{
		span = currentTournament.endDate - TimeManager.Instance.GetDateTime();
		weeklyRemainingTime.text = GameManager.Instance.ConvertSecondsToRemainingTime((int)span.TotalSeconds - 1800, false);
		if (!(span.TotalMinutes >= 30.0))
		{
			GameManager.Instance.guiElements.tournamentLadderView.FillLeaderboardData(currentTournamentResults);
			GameManager.Instance.guiElements.tournamentLadderView.FadeIn();
			FadeOut();
		}
	}

	/// <summary>
	/// The daily round ends at 23:29:59 of the current date. After that, the bar turns grey and
	/// markers use their inactive sprites until the date changes and the span is positive again.
	/// </summary>
	private void CheckDailyTimer()
	{
		DateTime dateTime = TimeManager.Instance.GetDateTime();

        // This local span hides the span field, which keeps weekly time only.
        TimeSpan span = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 23, 29, 59) - TimeManager.Instance.GetDateTime();
		if (span.TotalSeconds > 0.0)
		{
			remainingTime.text = GameManager.Instance.ConvertSecondsToRemainingTime((int)span.TotalSeconds, false);
			noTime.enabled = false;
			kmBar.color = new Color(1f, 0.66f, 0f, 1f);
			kmBarBG.color = Color.white;
			markerYouImage.sprite = markerYouActive;
			markerLastImage.sprite = markerLastActive;
			markerBestImage.sprite = markerBestActive;
			return;
		}
		remainingTime.text = string.Empty;
		noTime.enabled = true;
		kmBar.color = new Color(0.8f, 0.8f, 0.8f, 1f);
		kmBarBG.color = new Color(0.8f, 0.8f, 0.8f, 1f);
		markerYouImage.sprite = markerYouInactive;
		markerLastImage.sprite = markerLastInactive;
		markerBestImage.sprite = markerBestInactive;
	}

	public void SelectTrack(string id, int index)
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		StartCoroutine(DoSelectBeginRace(id, index));
	}

	/// <summary>
	/// Hides every menu layer, switches to tournament mode, waits for the level to load, then opens
	/// the race view at the begin stage with the chosen track index.
	/// </summary>
	private IEnumerator DoSelectBeginRace(string id, int index)
	{
		GameManager.Instance.guiElements.effectsBGSolid.FadeOut();
		GameManager.Instance.guiElements.topBar.FadeOut();
		GameManager.Instance.guiElements.bottomBar.FadeOut();
		GameManager.Instance.guiElements.tournamentView.FadeOut();
		FadeOut();
		GameManager.Instance.currentGameMode = GameManager.GameMode.Tournament;
		AkSoundEngine.PostEvent("menu_end", GameManager.Instance.gameObject);
		AkSoundEngine.PostEvent("environment_on", GameManager.Instance.gameObject);

        // The last track with a matching id wins. With no match, selectedTrack keeps its earlier
        // value and that level is loaded.
        foreach (ITEMTrack availableTrack in GameManager.Instance.availableTracks)
		{
			if (availableTrack.trackID == id)
			{
				GameManager.Instance.selectedTrack = availableTrack;
			}
		}
		yield return StartCoroutine(GameManager.Instance.DoLoadLevel(GameManager.Instance.selectedTrack.trackID, false, true, true));
		GameManager.Instance.CloseLoadingScreen(true);
		GUIScreenRace singleRaceView = GameManager.Instance.guiElements.singleRaceView;
		singleRaceView.tourIndex = index;
		singleRaceView.viewMode = GUIScreenRace.ViewMode.Begin;
		singleRaceView.FadeIn();
	}

	/// <summary>
	/// Ladder data is filled before InitActiveTournament runs, so the ladder view has data on both
	/// the -2 and ladder paths. The normal setup after the checks runs only for -1.
	/// </summary>
	public void FadeIn()
	{
		GameManager.Instance.guiElements.topBar.AddTutorialPage(base.gameObject);
		GameManager.Instance.DisableShadows();

        if (ObscuredPrefs.GetInt("settings_miles") == 1)
		{
			miles = true;
		}
		else
		{
			miles = false;
		}
		GameManager.Instance.guiElements.tournamentLadderView.FillLeaderboardData(currentTournamentResults);
		AkSoundEngine.PostEvent("environment_off", GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.lastOpenedPage = gameObject;
		GameManager.Instance.guiElements.effectsBGSolid.FadeIn();
		GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
		GameManager.Instance.guiElements.scrollerMainMenu.FadeOut();
		int initResult = InitActiveTournament();
		if (initResult == -2)
		{
			// No tournament is running (the week ended and the list holds no next one): back to
			// the main menu with the message the menu gives for it.
			GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_tour_disabled"), true);
			GoBack();
			return;
		}
		if (initResult >= 0)
		{
			GameManager.Instance.guiElements.tournamentLadderView.FadeIn();
			return;
		}

		foreach (Transform item in trackEntryParent)
		{
			item.gameObject.GetComponent<GUITournamentTrack>().SetUserTime();
		}
		GameManager.Instance.guiElements.topBar.FadeIn();
		GameManager.Instance.guiElements.bottomBar.FadeIn();
		GameManager.Instance.guiElements.bottomBar.EnableLadderButton();
		GameManager.Instance.guiElements.topBar.EnableBackButton();
		// Listeners are cleared first, so repeated openings leave exactly one GoBack handler on
		// the shared back button.
		GameManager.Instance.guiElements.topBar.backButton.onClick.RemoveAllListeners();
		GameManager.Instance.guiElements.topBar.backButton.onClick.AddListener(delegate
		{
			GoBack();
		});
		animator.gameObject.SetActive(true);
		animator.DoFadeIn();
		InvokeRepeating("CheckDailyTimer", 0f, 1f);
		InvokeRepeating("UpdateTournamentData", 0f, 30f);

        // The tutorial runs once. Input stays blocked until OpenTutorial runs a second later, and
        // the flag is stored right away.
        if (ObscuredPrefs.GetInt("tutorial_tournament") == 0)
		{
			GameManager.Instance.guiElements.inputBlocker.SetActive(true);
			Invoke("OpenTutorial", 1f);
			ObscuredPrefs.SetInt("tutorial_tournament", 1);
		}

		// The 0.6 s delay lets the fade-in start before the markers begin easing toward their
		// targets.
		Invoke("EnableAnimation", 0.6f);
	}

	private void EnableAnimation()
	{
		canAnimate = true;
	}

	/// <summary>
	/// Queues four tutorial pages. The daily page names the chosen distance unit, and only the last
	/// page has an OK button.
	/// </summary>
	public void OpenTutorial()
	{
		GameManager.Instance.guiElements.inputBlocker.SetActive(false);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_tour_1"), LanguageManager.Instance.GetLocalizedString("pr_tut_tour_2"), tutorialIntro, string.Empty);

        if (ObscuredPrefs.GetInt("settings_miles") == 0)
		{
			GameManager.Instance.guiElements.infoView.AddPageTextImage(string.Format(LanguageManager.Instance.GetLocalizedString("pr_tut_tour_3_1p"), LanguageManager.Instance.GetLocalizedString("pr_settings_kilometers").ToLower()), string.Empty, tutorialDaily, string.Empty);
		}
		else
		{
			GameManager.Instance.guiElements.infoView.AddPageTextImage(string.Format(LanguageManager.Instance.GetLocalizedString("pr_tut_tour_3_1p"), LanguageManager.Instance.GetLocalizedString("pr_settings_miles").ToLower()), string.Empty, tutorialDaily, string.Empty);
		}
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_tour_4"), string.Empty, tutorialWeekly, string.Empty);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_tour_5"), string.Empty, tutorialBubbles, LanguageManager.Instance.GetLocalizedString("ok"));
		GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Manager, null);
	}

	/// <summary>
	/// Cancels the three repeating timers by name. One-shot invokes such as EnableAnimation or
	/// OpenTutorial are not cancelled.
	/// </summary>
	public void FadeOut()
	{
		CancelInvoke("UpdateTournamentData");
		CancelInvoke("CheckWeeklyTimer");
		CancelInvoke("CheckDailyTimer");
		GameManager.Instance.guiElements.topBar.CleanTutorialPage();
		animator.DoFadeOut();
		canAnimate = false;
	}

	/// <summary>
	/// Restores the main menu, its link button and shadows, then hides this screen through FadeOut.
	/// </summary>
	public void GoBack()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		AkSoundEngine.PostEvent("environment_on", GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.scrollerMainMenu.FadeIn(2);
		GameManager.Instance.guiElements.bottomBar.EnableLinkButton();
		GameManager.Instance.EnableShadows();
		FadeOut();
	}

	private void Update()
	{
		// Runs every frame. The animator is passed together with GoBack as the handler for the
		// Android back button.
		GameManager.Instance.HandleAndroidBackButton(animator, delegate
		{
			GoBack();
		});
	}
}
