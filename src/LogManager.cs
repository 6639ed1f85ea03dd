/*
 * Builds one analytics log per call from saved prefs, device info and game managers, encodes it as
 * JSON and posts it to a logging endpoint. Any log that fails to send is stored in a compressed,
 * '|'-joined queue in ObscuredPrefs, and that queue is retried every 60 seconds while the game is
 * in its menus. SendLog checks the build and mode, ComposeLog builds the payload, and DoSendLog
 * posts it and hands failures to AddLogToSendQueue. DoSendLogsFromQueue empties the stored queue
 * and resends each entry through DoSendLog, so only logs that fail again return to the queue.
 * Start fills derived counters before any log reads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Acts as a single persistent instance: the first LogManager to wake claims the static flag, and
/// every later one destroys its own GameObject.
/// </summary>
public class LogManager : MonoBehaviour {

    [HideInInspector]
    public static LogManager Instance = null;

    /// <summary>
    /// Static, so it stays true for the whole process, not just one scene, and it is never cleared
    /// here.
    /// </summary>
    private static bool _instantiated;
    private ArrayList logsToSend;
    /// <summary>
    /// True while a queue drain is running; a second drain waits in one-second steps until the
    /// first clears it.
    /// </summary>
    private ObscuredBool sendingLogsFromQueue = false;

    void Awake () {
        if (_instantiated) {
            Destroy(gameObject);
            return;
        }
        _instantiated = true;

        Instance = this;
        // The method is looked up by its string name, so renaming SendLogsFromQueue breaks it. The
        // first call comes 5 seconds after Awake, then one every 60 seconds.
        InvokeRepeating("SendLogsFromQueue", 5f, 60f);
    }

    void Start () {
        // Seeds the total once from the three per-mode race counters, e.g. 3 single + 2 challenge
        // + 0 tour gives 5. If the sum is 0, the key stays 0 and is recomputed on the next Start.
        if (ObscuredPrefs.GetInt("log_totalPlays") <= 0) {
            int playTotal = 0;
            playTotal += ObscuredPrefs.GetInt("log_totalRacesSingle");
            playTotal += ObscuredPrefs.GetInt("log_totalRacesChallenge");
            playTotal += ObscuredPrefs.GetInt("log_totalRacesTour");
            ObscuredPrefs.SetInt("log_totalPlays", playTotal);
            if (playTotal > 0) {
                GameManager.Instance.Log("Total plays count for this user has been loaded from previous plays in different game modes (count: " + playTotal + ").");
            }
        }
        // Default before the scan; SaveHighestTrack below overwrites it in every case.
        if (string.IsNullOrEmpty(ObscuredPrefs.GetString("log_trackIdMax"))) {
            ObscuredPrefs.SetString("log_trackIdMax", "101");
        }
        SaveHighestTrack();
    }

    /// <summary>
    /// Scans 50 ids in 5 groups of 10: i 0–9 checks 101–110, i 10–19 checks 201–210, and so on up
    /// to 501–510 (i=49: 100+4*100+10). A track counts as played when its saved
    /// "trk_&lt;id&gt;_time" is above 1. Ids rise in scan order, so the last match is the highest
    /// played id, and "101" is kept if none match.
    /// </summary>
    public void SaveHighestTrack () {
        string highestTrackId = "101";
        int currentTrack = 1;
        for (int i = 0; i < 50; i++) {
            int addToTrack = (100 + Mathf.FloorToInt(i / 10f) * 100);
            if (ObscuredPrefs.GetFloat("trk_" + (currentTrack + addToTrack) + "_time") > 1f) {
                highestTrackId = (currentTrack + addToTrack).ToString();
            }
            currentTrack++;
            if (currentTrack > 10) {
                currentTrack = 1;
            }
        }
        GameManager.Instance.Log("Highest played track for this user is track id " + highestTrackId + ".");
		ObscuredPrefs.SetString("log_trackIdMax", highestTrackId);
    }

    /// <summary>
    /// Logs are sent only in production builds, and never in Undefined or Simulation mode. With
    /// antiLag set, composing is spread over many short realtime waits instead of running in one
    /// frame.
    /// </summary>
    public void SendLog (bool antiLag) {
		if (!GameManager.Instance.productionBuild || GameManager.Instance.currentGameMode == GameManager.GameMode.Undefined || GameManager.Instance.currentGameMode == GameManager.GameMode.Simulation) {
			return;
		}

		StartCoroutine(ComposeLog(antiLag));
    }

    /// <summary>
    /// Each key is added once. Hashtable.Add throws on a duplicate key, which would end the
    /// coroutine before anything is sent.
    /// </summary>
    private IEnumerator ComposeLog (bool antiLag) {
		GameManager.Instance.Log ("Attempting to send user log...");
        
        bool markSteps = false;
		Hashtable main = new Hashtable();
		Hashtable data = new Hashtable();

		// The payload has the shape {"game_code":..., "data":{...}}, and data is filled step by
		// step below.
		main.Add("game_code","PCKRSH");
        
        if (!GameManager.Instance.productionBuild) {
            data.Add("usr_id","TEST LOG - PLEASE IGNORE");
        } else {
            data.Add("usr_id",ObscuredPrefs.GetString("user_idLogin"));
        }

		data.Add("usr_name",ObscuredPrefs.GetString("user_fbFirstName"));
		data.Add("usr_surname",ObscuredPrefs.GetString("user_fbLastName"));
		data.Add("usr_gender",ObscuredPrefs.GetString("user_fbGender"));
		data.Add("usr_locale",ObscuredPrefs.GetString("settings_language"));
		data.Add("usr_birthday",ObscuredPrefs.GetString("user_fbBirthday"));
		data.Add("usr_age",ObscuredPrefs.GetString("user_age"));
		data.Add("usr_mail",ObscuredPrefs.GetString("user_fbEmail"));
		data.Add("usr_loginType",ObscuredPrefs.GetString("user_loginType"));
		data.Add("usr_nation",BackendManager.Instance.GetCountryAlphaTwo());
		data.Add("usr_beginDate",ObscuredPrefs.GetString("log_beginDate"));

		if (antiLag) {
			yield return new WaitForSecondsRealtime(0.01f);
		}
        if (markSteps) {
            Debug.Log("STEP 1");
        }

		// date and i_date come from the device's local clock. i_session is the time since the app
		// started, not a wall-clock time.
		data.Add("date",GetLogDateShort());
		data.Add("i_date",GetLogDate());
		data.Add("i_device",SystemInfo.deviceModel.ToString());
		data.Add("i_os",SystemInfo.operatingSystem.ToString());
		data.Add("i_uid",BackendManager.Instance.GetUniqueIdentifier());
		data.Add("i_session",GetLogTime());
        data.Add("i_gameVerCode",Application.version);
        data.Add("i_logVer",2);

		if (antiLag) {
			yield return new WaitForSecondsRealtime(0.01f);
		}
        if (markSteps) {
            Debug.Log("STEP 2");
        }

		data.Add("rp_mode",GameManager.Instance.currentGameMode.ToString());
		// Reads selectedTrack.trackID, so a track must be selected whenever a log is composed.
		data.Add("rp_trkId",GameManager.Instance.selectedTrack.trackID.ToString());
		data.Add("rp_diff",ObscuredPrefs.GetInt("log_lastDiff"));
		data.Add("rp_pos",GameManager.Instance.lastRacePos);
		// The float goes through decimal and is rounded to 3 places, midpoint away from zero, e.g.
		// 83.4567 becomes 83.457.
		data.Add("rp_time",Math.Round((decimal)GameManager.Instance.lastRaceTime,3,MidpointRounding.AwayFromZero));
		data.Add("rp_record",GameManager.Instance.lastRaceRecord);

        data.Add("rp_carId",ObscuredPrefs.GetString("user_selectedCar"));
        if (antiLag) {
			yield return new WaitForSecondsRealtime(0.01f);
		}
        if (markSteps) {
            Debug.Log("STEP 3");
        }
		data.Add("rp_carWear",Math.Round((decimal)ObscuredPrefs.GetFloat("log_lastCarWear"),3,MidpointRounding.AwayFromZero));
		data.Add("rp_carEn",ObscuredPrefs.GetInt("log_lastCarEnergy"));
		data.Add("rp_help",ObscuredPrefs.GetFloat("user_help"));
        
        if (antiLag) {
			yield return new WaitForSecondsRealtime(0.01f);
		}
        if (markSteps) {
            Debug.Log("STEP 4");
        }
        
		data.Add("plr_cheater",ObscuredPrefs.GetInt("log_cheater"));
		data.Add("plr_coin",ObscuredPrefs.GetInt("user_coins"));
		data.Add("plr_cash",ObscuredPrefs.GetInt("user_cash"));
		data.Add("plr_energy",ObscuredPrefs.GetInt("user_energy"));
        // -1 is sent in place of a fuel count when the free-fuel status is set.
        if (GameManager.Instance.lastFreeFuelStatus) {
            data.Add("plr_fuel",-1);
        } else {
            data.Add("plr_fuel",GameManager.Instance.lastFuelCount);
        }
		data.Add("plr_coinAbs",ObscuredPrefs.GetInt("log_coinsAbsolute"));
		data.Add("plr_cashAbs",ObscuredPrefs.GetInt("log_cashAbsolute"));
		data.Add("plr_energyAbs",ObscuredPrefs.GetInt("log_energyAbsolute"));
		data.Add("plr_coinRep",ObscuredPrefs.GetInt("log_repairAbsolute"));

		data.Add("plr_lvl",GameManager.Instance.GetPlayerLevel());
        if (antiLag) {
            yield return new WaitForSecondsRealtime(0.01f);
		}
        if (markSteps) {
            Debug.Log("STEP 5");
        }

		// Needs guiElements.userView to exist when the log is composed.
		data.Add("plr_perf",Math.Round((decimal)GameManager.Instance.guiElements.userView.CalculatePlayerPerformance(false),3,MidpointRounding.AwayFromZero));
        if (antiLag) {
            yield return new WaitForSecondsRealtime(0.01f);
		}
        if (markSteps) {
            Debug.Log("STEP 6");
        }

		int playerCars = 0;
        
        Hashtable cars;
        // If user_cars does not decode to a Hashtable, cars is null, the loop below throws, and
        // the log is dropped. Each car entry must be a Hashtable whose "purchased" value is a
        // string, and a car counts only when that string is "1".
        cars = JSON.JsonDecode(ObscuredPrefs.GetString("user_cars").ToString()) as Hashtable;
        
        foreach (Hashtable tempCar in cars.Values) {
            if ((string)tempCar["purchased"] == "1") {
                playerCars += 1;
            }
        }
        if (antiLag) {
			yield return new WaitForSecondsRealtime(0.01f);
		}
        if (markSteps) {
            Debug.Log("STEP 7");
        }

        data.Add("plr_cars",playerCars);
		// The stored counter is sent minus one, so a missing or zero counter is sent as -1.
		data.Add("plr_trns",ObscuredPrefs.GetInt("user_transactionsCount")-1);
		data.Add("plr_tot",ObscuredPrefs.GetInt("log_totalPlays"));
		// Holds the value SaveHighestTrack stored at Start.
		data.Add("plr_trkIdMax",ObscuredPrefs.GetString("log_trackIdMax"));
        if (antiLag) {
			yield return new WaitForSecondsRealtime(0.01f);
		}
        if (markSteps) {
            Debug.Log("STEP 8");
        }

		data.Add("shp_ads",ObscuredPrefs.GetInt("log_adsAbsolute"));
		data.Add("shp_coinAbs",ObscuredPrefs.GetInt("log_slotPaidSpins"));
		data.Add("shp_coinWon",ObscuredPrefs.GetInt("log_slotWonCoins"));
		data.Add("shp_cashWon",ObscuredPrefs.GetInt("log_slotWonCash"));
		data.Add("shp_energyWon",ObscuredPrefs.GetInt("log_slotWonEnergy"));
		data.Add("shp_fuelWon",ObscuredPrefs.GetInt("log_slotWonFuel"));
		data.Add("shp_buyCoin",ObscuredPrefs.GetInt("log_shopBuyCoin"));
		data.Add("shp_buyCash",ObscuredPrefs.GetInt("log_shopBuyCash"));
		data.Add("shp_buyEnergy",ObscuredPrefs.GetInt("log_shopBuyEnergy"));
		data.Add("shp_fuel2h",ObscuredPrefs.GetInt("log_fuel2h"));
		data.Add("shp_fuelXL",ObscuredPrefs.GetInt("log_fuelXL"));
		data.Add("shp_fuelFast",ObscuredPrefs.GetInt("log_fuelFast"));
		data.Add("shp_fuelUnl",ObscuredPrefs.GetInt("log_fuelUnl"));
		data.Add("shp_iAPList",ObscuredPrefs.GetString("log_iAPList"));

        // A flag, not a count: 1 when any current offer exists, otherwise 0.
        if (PurchaseManager.Instance.currentOffers.Count > 0) {
			data.Add("shp_offer",1);
		} else {
			data.Add("shp_offer",0);
		}
        if (antiLag) {
			yield return new WaitForSecondsRealtime(0.01f);
		}
        if (markSteps) {
            Debug.Log("STEP 9");
        }

		data.Add("scn_2",ObscuredPrefs.GetInt("log_unlockedScn2"));
		data.Add("scn_3",ObscuredPrefs.GetInt("log_unlockedScn3"));
        data.Add("scn_4",ObscuredPrefs.GetInt("log_unlockedScn4"));
        data.Add("scn_5",ObscuredPrefs.GetInt("log_unlockedScn5"));
		data.Add("sng_tot",ObscuredPrefs.GetInt("log_totalRacesSingle"));
		data.Add("sng_won",ObscuredPrefs.GetInt("user_wonRaces"));
        
        if (antiLag) {
			yield return new WaitForSecondsRealtime(0.01f);
		}
        if (markSteps) {
            Debug.Log("STEP 10");
        }

		data.Add("chl_tot",ObscuredPrefs.GetInt("log_totalRacesChallenge"));
		data.Add("chl_usr",ObscuredPrefs.GetInt("log_challengeStartedUser"));
		data.Add("chl_fake",ObscuredPrefs.GetInt("log_challengeStartedFake"));
		data.Add("chl_frnd",ObscuredPrefs.GetInt("log_challengeStartedFriend"));
		data.Add("chl_wonUsr",ObscuredPrefs.GetInt("log_challengeWonUser"));
		data.Add("chl_wonFake",ObscuredPrefs.GetInt("log_challengeWonFake"));
		data.Add("chl_wonFrnd",ObscuredPrefs.GetInt("log_challengeWonFriend"));
		data.Add("chl_rematch",ObscuredPrefs.GetInt("log_challengeRematch"));
		data.Add("chl_betAbs",ObscuredPrefs.GetInt("log_challengeBetAbs"));
		data.Add("chl_wonAbs",ObscuredPrefs.GetInt("log_challengePrizeAbs"));
        
        if (antiLag) {
			yield return new WaitForSecondsRealtime(0.01f);
		}
        if (markSteps) {
            Debug.Log("STEP 11");
        }

		data.Add("tou_tot",ObscuredPrefs.GetInt("log_totalRacesTour"));
		data.Add("tou_week",ObscuredPrefs.GetInt("log_tourJoinWeek"));
		data.Add("tou_day",ObscuredPrefs.GetInt("log_tourJoinDay"));
		data.Add("tou_weekWon",ObscuredPrefs.GetInt("log_tourWeekWon"));
		data.Add("tou_dayWon",ObscuredPrefs.GetInt("log_tourDayWon"));
		data.Add("tou_weekCash",ObscuredPrefs.GetInt("log_tourWeekPrizeAbsolute"));
		data.Add("tou_dayCash",ObscuredPrefs.GetInt("log_tourDayPrizeAbsolute"));

		if (antiLag) {
			yield return new WaitForSecondsRealtime(0.01f);
		}
        if (markSteps) {
            Debug.Log("STEP 12");
        }

		data.Add("perf_bgm",ObscuredPrefs.GetInt("settings_music"));
		data.Add("perf_sfx",ObscuredPrefs.GetInt("settings_sound"));
		data.Add("perf_qual",ObscuredPrefs.GetInt("settings_graphicQuality"));
		data.Add("perf_val",Math.Round((decimal)ObscuredPrefs.GetFloat("log_performanceValue"),3,MidpointRounding.AwayFromZero));

        if (GameManager.Instance.thirdPersonCameraEnabled) {
            // Added only when the third-person camera is enabled. The value is read from plain
            // PlayerPrefs, not ObscuredPrefs.
            data.Add("third_camera",PlayerPrefs.GetInt("player_camera_enable"));
        }
        if (antiLag) {
			yield return new WaitForSecondsRealtime(0.01f);
		}
        if (markSteps) {
            Debug.Log("STEP 13");
        }

		main.Add("data",data);
		string json = JSON.JsonEncode(main);
        // The purchase list is cleared once it is in a new log, sent or queued: a queued copy still
        // holds the list in its saved JSON, and a retried old log leaves the current list alone.
        ObscuredPrefs.DeleteKey("log_iAPList");
        // Flushes the deletion to storage right away, before the send starts.
        ObscuredPrefs.Save();

        // Sending runs as its own coroutine, so ComposeLog ends here whatever the outcome of the
        // send.
        StartCoroutine(DoSendLog(json));
    }

	/// <summary>
	/// authToken is the SHA1 of the body, a fixed salt and the timestamp. The same timestamp goes
	/// in its own header, so the hash input can be rebuilt from the request plus the salt.
	/// </summary>
	private IEnumerator DoSendLog(string json) {
		Dictionary<string,string> headers = new Dictionary<string, string>();
        headers.Add("Content-Type","application/json; charset=utf-8");
        headers.Add("Content-Encoding","gzip");
		string timestamp = TimeManager.Instance.GetTimestamp().ToString();
		headers.Add("authToken",BackendManager.Instance.GetSHA1String(json + "LOG_AUTH_SALT_PLACEHOLDER" + timestamp));
		headers.Add("timestamp",timestamp);
        
		// Passing a body makes WWW send a POST; the JSON goes as UTF-8 bytes.
		WWW request = new WWW("https://logs.studio.example/app_log.php",new System.Text.UTF8Encoding().GetBytes(json),headers);

        // The timeout watcher runs on BackendManager with three times its usual timeout length,
        // separate from this coroutine.
        BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Timeout(request, BackendManager.Instance.timeoutLength*3));
        yield return request;
        // If even reading request.error throws, the request is treated as timed out and the JSON
        // is queued for a retry.
        try {
            string requestError = request.error;
        }
        catch {
            GameManager.Instance.Log("User log timeout.");
            AddLogToSendQueue(json);
            yield break;
        }
        
		// Success is judged only by an empty error string. Any error queues the exact same JSON,
		// which keeps its original dates and session time.
		if (string.IsNullOrEmpty(request.error)) {
			GameManager.Instance.Log("Successfully sent user log. [Click to view JSONS]\n\nSENT JSON:\n"+json);
		} else {
			GameManager.Instance.Log ("Could not send user log. Error:\n" + request.error);
            AddLogToSendQueue(json);
        }
	}

    /// <summary>
    /// The queue is one compressed string with entries joined by '|'. A '|' inside a log's JSON is
    /// written as its \u007c escape, so each log survives the round trip as one entry.
    /// </summary>
    private void AddLogToSendQueue (string json) {
        // A missing or empty queue gives an empty string, so the split is skipped and the new log
        // becomes the only entry.
        string rawLogList = ObscuredPrefs.GetString("log_queue");
        string[] logList = new string[] {};
        if (rawLogList.Length > 0) {
            logList = GameManager.Instance.DecompressString(rawLogList).Split('|');
        }
        ArrayList fixedList = new ArrayList();
        foreach (string temp in logList) {
            fixedList.Add(temp);
        }
        fixedList.Add(json.Replace("|", "\\u007c"));

        // Rejoins the entries with '|' only between them, e.g. a queue "A|B" plus new log C
        // becomes "A|B|C" with 3 entries.
        string newLogList = string.Empty;
        for (int i=0; i<fixedList.Count; i++) {
            newLogList += fixedList[i];
            if (i < fixedList.Count-1) {
                newLogList += "|";
            }
        }
        GameManager.Instance.Log("There are now " + fixedList.Count + " offline logs. [Click to view JSON]" + "\n\nSAVED JSON:\n"+newLogList);
        // The whole queue is compressed and saved as one string, so its size grows with every
        // failed log.
        ObscuredPrefs.SetString("log_queue",GameManager.Instance.CompressString(newLogList));
    }

    /// <summary>
    /// Retries run only in the menus (Undefined mode while booting, Main after), never during a race.
    /// </summary>
    public void SendLogsFromQueue () {
        if (GameManager.Instance.currentGameMode == GameManager.GameMode.Undefined || GameManager.Instance.currentGameMode == GameManager.GameMode.Main) {
            // Started by name, so the string must match the coroutine's method name.
            StartCoroutine("DoSendLogsFromQueue");
        }
    }

	IEnumerator DoSendLogsFromQueue () {
        while (sendingLogsFromQueue) {
            yield return new WaitForSecondsRealtime(1f);
        }
        sendingLogsFromQueue = true;
        
        string rawLogList = ObscuredPrefs.GetString("log_queue");
        string[] logList = new string[] {};
        if (rawLogList.Length > 0) {
            logList = GameManager.Instance.DecompressString(rawLogList).Split('|');
        } else {
            sendingLogsFromQueue = false;
            yield break;
        }
        // The queue is cleared before sending. Each failed send calls AddLogToSendQueue, so the
        // queue afterward holds only logs that failed again, plus any new logs that failed in the
        // meantime.
        ObscuredPrefs.SetString("log_queue",string.Empty);
        
        int count = 0;
        foreach (string json in logList) {
            GameManager.Instance.Log("Attempting to send offline log (" + (count+1) + " out of " + (logList.Length) + ")...");
            // Waits for each send to finish before starting the next, so only one queued request
            // is in flight at a time.
            yield return StartCoroutine(DoSendLog(json));
            count += 1;
        }
        sendingLogsFromQueue = false;
    }

    /// <summary>
    /// Local date as zero-padded year-month-day text, with no time part.
    /// </summary>
    string GetLogDateShort() {
		System.DateTime clientDate = System.DateTime.Now;
		string logTime = clientDate.Year.ToString("0000") + "-" + clientDate.Month.ToString("00") + "-" + clientDate.Day.ToString("00");
		return logTime;
	}

	/// <summary>
	/// Same local date plus a zero-padded 24-hour time, separated by one space.
	/// </summary>
	string GetLogDate() {
		System.DateTime clientDate = System.DateTime.Now;
		string logTime = clientDate.Year.ToString("0000") + "-" + clientDate.Month.ToString("00") + "-" + clientDate.Day.ToString("00") +
			" " + clientDate.Hour.ToString("00") + ":" + clientDate.Minute.ToString("00") + ":" + clientDate.Second.ToString("00");
		return logTime;
	}

	/// <summary>
	/// Turns seconds since startup into a time of day after fixed date text, e.g. 3725.4 s gives
	/// 01:02:05. Past 24 hours it wraps, so 90000 s reads 01:00:00.
	/// </summary>
	string GetLogTime() {
		System.DateTime clientDate = new System.DateTime(1970,1,1,0,0,0);
		clientDate = clientDate.AddSeconds(Time.unscaledTime);
		string logTime = "1970-01-01" +" " + clientDate.Hour.ToString("00") + ":" + clientDate.Minute.ToString("00") + ":" + clientDate.Second.ToString("00");
		return logTime;
	}

    /// <summary>
    /// Unlike the log dates, this uses TimeManager's time, not the local clock. It is stored as
    /// log_beginDate and sent in every log as usr_beginDate.
    /// </summary>
    public void SaveBeginDate () {
        System.DateTime clientDate = TimeManager.Instance.GetDateTime();
        string beginDate = clientDate.Year.ToString("0000") + "-" + clientDate.Month.ToString("00") + "-" + clientDate.Day.ToString("00") +
            " " + clientDate.Hour.ToString("00") + ":" + clientDate.Minute.ToString("00") + ":" + clientDate.Second.ToString("00");
        ObscuredPrefs.SetString("log_beginDate",beginDate);
    }
}
