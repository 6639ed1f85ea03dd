// Races: the rules a race rests on that run without a track scene (the wear and energy a race takes from
// the selected car, the handling the car gets from its specs and wear, the fuel at the green light,
// the ghost a finished race leaves, the grid and the track position on a bare track), and the single
// race from the start as far as it runs here.
using System.Collections;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

[Collection("InProcess")]
public class RaceRuleTests
{
	public RaceRuleTests(InProcessGame booted)
	{
		// The starting car, new: no setup, no wear, full energy bars.
		ObscuredPrefs.SetString("user_selectedCar", "100");
		GameManager.Instance.GenerateCarList();
		SetCar(new Hashtable());
	}

	static void SetCar(Hashtable values)
	{
		Hashtable car = GameManager.Instance.GetSelectedCar();
		foreach (string part in new[] { "grip", "susp", "brake", "accel", "speed" })
		{
			car["setup_" + part] = 0;
			car["usage_" + part] = 0;
			car["leftEnergy_" + part] = 1f;
		}
		foreach (DictionaryEntry value in values)
			car[value.Key] = value.Value;
		GameManager.Instance.SaveCar(car);
	}

	// The player's car as RaceManager.InitGrid makes it, off the track: its CarBehavior (kept from
	// driving, there is no track) with the specs CarBehavior.Init takes from the car, and its
	// CarPerformance, whose Start sets the handling.
	static CarPerformance PlayerCar()
	{
		Car spec = GameManager.Instance.availableCars.Select(c => c.GetComponent<Car>()).First(c => c.ID == "100");
		CarBehavior car = new GameObject("Car_HUMAN").AddComponent<CarBehavior>();
		car.enabled = false;
		car.statGrip = spec.steer;
		car.statSusp = spec.suspensions;
		car.statBrake = spec.brake;
		car.statAccel = spec.acceleration;
		car.statSpeed = spec.speed;
		CarPerformance performance = car.gameObject.AddComponent<CarPerformance>();
		Player.Frame();
		return performance;
	}

	[Fact]
	public void HandlingComesFromTheSpecsTheSetupAndTheWear()
	{
		// Specs 3 of 9, no setup, no wear: 0.2 + 0.2 + 3/9 * 0.35 of each range.
		CarBehavior car = PlayerCar().GetComponent<CarBehavior>();
		Assert.Equal(35.717f, (float)car.topGrip, 3);
		Assert.Equal(16.9f, (float)car.topSuspensions, 3);
		Assert.Equal(0.458f, (float)car.topBrake, 3);
		Assert.Equal(0.707f, (float)car.topAccel, 3);
		Assert.Equal(70.75f, (float)car.topSpeed, 3);
		Object.Destroy(car.gameObject);

		// Grip half worn (15 of 30 races) loses half of what is above the minimum; a full speed setup
		// (15) adds a quarter; a worn-out part is at the minimum.
		SetCar(new Hashtable { { "usage_grip", 15 }, { "setup_speed", 15 }, { "usage_accel", 40 } });
		car = PlayerCar().GetComponent<CarBehavior>();
		Assert.Equal(33.658f, (float)car.topGrip, 3);
		Assert.Equal(74.5f, (float)car.topSpeed, 3);
		Assert.Equal(1f, (float)car.speedSetup, 3);
		Assert.Equal(0.58f, (float)car.topAccel, 3);
		Object.Destroy(car.gameObject);
	}

	[Fact]
	public void ARaceWearsEveryPartAndDrainsTheEquippedEnergy()
	{
		// Energy bars last 20 races; the grip bar is on its last race, the accel part on its last use.
		ObscuredPrefs.SetInt("user_energyResistance", 20);
		SetCar(new Hashtable { { "setup_grip", 2 }, { "leftEnergy_grip", 0.05f }, { "setup_speed", 1 }, { "usage_accel", 39 } });
		CarPerformance performance = PlayerCar();

		// As CarBehavior invokes it after the finish.
		performance.ConsumeValues();
		Object.Destroy(performance.gameObject);

		Hashtable saved = GameManager.Instance.GetSelectedCar();
		Assert.Equal(new[] { 1.0, 1, 1, 40, 1 }, new[] { "grip", "susp", "brake", "accel", "speed" }.Select(p => (double)saved["usage_" + p]));
		// The emptied bar costs a setup level and fills again; parts without setup use no energy.
		Assert.Equal(1.0, (double)saved["setup_grip"]);
		Assert.Equal(1.0, (double)saved["leftEnergy_grip"], 3);
		Assert.Equal(1.0, (double)saved["setup_speed"]);
		Assert.Equal(0.95, (double)saved["leftEnergy_speed"], 3);
		Assert.Equal(1.0, (double)saved["leftEnergy_susp"], 3);
	}

	[Fact]
	public void TheGreenLightTakesNoTankFromAnEmptyOrAFreePlay()
	{
		ObscuredPrefs.SetInt("user_fuelFreePlay", 0);
		ObscuredPrefs.SetInt("user_freePlayTimestamp", 0);
		ObscuredPrefs.SetInt("user_fuel", 0);

		// No free play is what RaceManager.BeginRace reads as Off; an empty tank stays empty (a tank
		// taken: FuelTests).
		Assert.Equal(FuelManager.FreePlayStatus.Off, FuelManager.Instance.GetFreePlayStatus());
		FuelManager.Instance.ConsumeFuel();
		Assert.Equal(0, (int)ObscuredPrefs.GetInt("user_fuel"));

		// Free play bought for good: the race is free.
		ObscuredPrefs.SetInt("user_fuelFreePlay", 1);
		ObscuredPrefs.SetInt("user_fuel", 5);
		Assert.Equal(FuelManager.FreePlayStatus.Unlimited, FuelManager.Instance.GetFreePlayStatus());
		FuelManager.Instance.ConsumeFuel();
		Assert.Equal(5, (int)ObscuredPrefs.GetInt("user_fuel"));
		ObscuredPrefs.SetInt("user_fuelFreePlay", 0);
		ObscuredPrefs.SetInt("user_fuel", 10);
	}

	[Fact]
	public void AFinishedRacesGhostIsWhatTheNextGhostReplays()
	{
		// Three laps of spline positions as CarBehavior records them, compressed as FinishRace hands
		// them to RaceManager.PlayerFinished, which saves them (ghost_<track>) and sends them.
		string recorded = string.Join(",", Enumerable.Range(0, 1500).Select(i => (i * 0.002f).ToString("F3")));
		string saved = GameManager.Instance.CompressString(recorded);

		// The track's ghost, with the spline it follows; its name tag wakes a frame later.
		GameObject spline = new GameObject("TrackSpline");
		GhostBehavior ghost = new GameObject("Ghost").AddComponent<GhostBehavior>();
		Player.Frame();

		ghost.InitGhost(GhostBehavior.GhostMode.LocalBest, null, saved);
		Assert.Equal(recorded, string.Join(",", ghost.posList.Select(p => p.ToString("F3"))));
		// A rival's ghost that came through the server with its '+' turned to spaces reads the same.
		ghost.InitGhost(GhostBehavior.GhostMode.Rival, null, saved.Replace('+', ' '));
		Assert.Equal(1500, ghost.posList.Length);
		Assert.Equal(2.998f, ghost.posList[1499], 3);
		// On a phone whose numbers take a decimal comma, the same ghost reads the same.
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("") { NumberFormat = { NumberDecimalSeparator = ",", NumberGroupSeparator = "." } };
		ghost.InitGhost(GhostBehavior.GhostMode.LocalBest, null, saved);
		System.Globalization.CultureInfo.CurrentCulture = culture;
		Assert.Equal(2.998f, ghost.posList[1499], 3);
		// No ghost yet on this track: nothing to replay.
		ghost.InitGhost(GhostBehavior.GhostMode.LocalBest, null, string.Empty);
		Assert.Empty(ghost.posList);

		Object.Destroy(ghost.gameObject);
		Object.Destroy(spline);
	}

	// A bare track for RaceManager.InitGrid: the objects it finds by name, a loop of spline with the
	// start at a tenth of it, and car models that hold the lights and parts a model prefab holds.
	static RaceManager BareTrack(GameManager.GameMode mode, out GameObject[] before)
	{
		before = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
		foreach (GameObject car in GameManager.Instance.availableCars)
			car.isPlaceholder = true;
		new GameObject("LightingManager").AddComponent<LightingManager>();
		new GameObject("ChaseCamera").AddComponent<ChaseCamera>();
		GameObject track = new GameObject("TrackSpline");
		foreach (Vector3 corner in new[] { new Vector3(0, 0, 0), new Vector3(400, 0, 0), new Vector3(400, 0, 400), new Vector3(0, 0, 400) })
		{
			GameObject node = new GameObject("Node");
			node.transform.SetParent(track.transform);
			node.transform.position = corner;
			node.AddComponent<SplineNode>();
		}
		Spline spline = track.AddComponent<Spline>();
		GameManager.Instance.selectedTrack = GameManager.Instance.availableTracks[0];
		GameManager.Instance.currentGameMode = mode;
		ObscuredPrefs.SetString("user_selectedPaint", "101");
		RaceManager race = new GameObject("StartGrid").AddComponent<RaceManager>();
		race.startPositions = Enumerable.Range(0, 5).Select(i => new GameObject("Position_" + i)).ToArray();
		race.startPositions[0].transform.position = spline.GetPositionOnSpline(0.1f);
		return race;
	}

	// Takes away everything the track and its races made, before a frame runs on it.
	static void ClearTrack(GameObject[] before)
	{
		foreach (GameObject root in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects().Except(before))
			Object.Destroy(root);
		foreach (GameObject car in GameManager.Instance.availableCars)
			car.isPlaceholder = false;
		GameManager.Instance.previousOpponents.Clear();
		GameManager.Instance.previousOpponentsPaints.Clear();
		GameManager.Instance.previousProbability = -1;
		GameManager.Instance.pauseManager.canPause = false;
		GameManager.Instance.currentGameMode = GameManager.GameMode.Main;
	}

	// The car models in the scene that are not on a car.
	static int StrayCarModels()
	{
		return Object.FindObjectsOfType(typeof(Car)).Cast<Car>().Count(c => c.transform.parent == null || c.transform.parent.name != "Car_Collider");
	}

	[Fact]
	public void AGridPutsEachCarModelOnItsCarAndLeavesNoneBehind()
	{
		// The tutorial's lone car.
		RaceManager race = BareTrack(GameManager.GameMode.Tutorial, out GameObject[] before);
		try
		{
			race.InitGrid();
			Assert.Equal(0, StrayCarModels());

			// A single race field, twice: opponents drawn from two cars of two paints each, the player's
			// paint taken, so draws are turned down.
			GameManager.Instance.currentGameMode = GameManager.GameMode.SingleRace;
			race.InitGrid();
			race.InitGrid();
			Assert.Equal(0, StrayCarModels());
		}
		finally
		{
			ClearTrack(before);
		}
	}

	[Fact]
	public void ARepeatedSingleRaceBringsBackTheSameField()
	{
		RaceManager race = BareTrack(GameManager.GameMode.SingleRace, out GameObject[] before);
		try
		{
			race.InitGrid();
			// The green light stores the opponents; the retry lays the grid again.
			race.BeginSimulation();
			string[] field = race.carScripts.Where(c => c.AI).Select(c => (string)c.carId + "/" + (string)c.paintId).ToArray();
			Assert.All(field, car => Assert.Matches("^\\d+/\\d+$", car));
			foreach (CarBehavior car in race.carScripts)
				Object.Destroy(car.gameObject);
			race.InitGrid();
			Assert.Equal(field, race.carScripts.Where(c => c.AI).Select(c => (string)c.carId + "/" + (string)c.paintId));
		}
		finally
		{
			ClearTrack(before);
		}
	}

	[Fact]
	public void ACarStandingStillKeepsItsTrackPosition()
	{
		// The simulation's rivals, at the start, given no time to drive off.
		RaceManager race = BareTrack(GameManager.GameMode.Simulation, out GameObject[] before);
		try
		{
			race.InitGrid();
			race.BeginSimulation();
			Player.Step(1);
			Assert.All(race.carScripts, car => Assert.Equal(0.1f, (float)car.percent, 2));
		}
		finally
		{
			ClearTrack(before);
		}
	}

	[Fact]
	public void TheFinishShowsTheRaceTheNextStartTheBestAndALevelUpOnce()
	{
		// RaceManager.PlayerFinished as the track's StartGrid runs it at the line.
		GUIScreenRace view = GameManager.Instance.guiElements.singleRaceView;
		GameManager.Instance.selectedScenery = GameManager.Instance.availableSceneries[0];
		GameManager.Instance.selectedTrack = GameManager.Instance.availableTracks[0];
		RaceManager race = new GameObject("StartGrid").AddComponent<RaceManager>();

		// A tournament track raced in 51.25 s this week, then in 60 s: the finish shows the race, the
		// next start the best.
		GameManager.Instance.currentGameMode = GameManager.GameMode.Tournament;
		GameManager.Instance.guiElements.tournamentView.currentTournament = new Tournament { id = 1 };
		ObscuredPrefs.SetString("tour_weekData", "{\"" + (string)GameManager.Instance.selectedTrack.trackID + "\":{\"number\":1,\"time\":\"51.250\"}}");
		view.tourTimes = new float[] { 51.25f, 0f, 0f };
		view.tourIndex = 0;
		race.PlayerFinished(60f, string.Empty, 1);
		Player.Step(2);
		Assert.Equal("01:00.000", view.raceTimeText.text);
		view.viewMode = GUIScreenRace.ViewMode.Begin;
		view.FadeIn();
		Assert.Equal("00:51.250", view.playerBestText.text);

		// A single race that takes the player to level 2 (500 coins): paid once, though the finish
		// screen shows again (back from the shop).
		GameManager.Instance.currentGameMode = GameManager.GameMode.SingleRace;
		ObscuredPrefs.SetInt("user_exp", 99);
		ObscuredPrefs.SetInt("user_coins", 0);
		race.PlayerFinished(60f, string.Empty, 4);
		Player.Step(4);
		Assert.Equal(500, (int)ObscuredPrefs.GetInt("user_coins"));
		view.FadeIn();
		Player.Step(4);
		Assert.Equal(500, (int)ObscuredPrefs.GetInt("user_coins"));
		Assert.Equal(1, GameManager.Instance.guiElements.infoView.scroller.childCount);

		GameManager.Instance.guiElements.infoView.scroller.GetChild(0).GetComponent<INFO_LevelUp>().PressButton();
		Player.Step(1f);
		Object.Destroy(race.gameObject);
		GameManager.Instance.currentGameMode = GameManager.GameMode.Main;
	}
}

public class SingleRaceStartTests
{
	[Fact]
	public void ATrackPickedFromTheListLoadsAndTheMenuStaysUsable()
	{
		string output = GameRun.Run(GameRun.ReturningPlayer(), "wait 5\ntap GUIIntro PressStart\nwait 2\ntap GUIScrollerMainMenu SelectSingle\nwait 2\ntap ITEMScenery SelectThis\nwait 2\ntap ITEMTrack SelectThis\nwait 3\nshow GUIScreenRace\ntap GUIScreenRace PressStart\ntap GUIScreenRace GoBack\nwait 3\nshow GUIScrollerSelectTrack");
		Assert.Contains("Game Mode Single Race selected", output);
		Assert.Contains("Loading track 101...", output);
		Assert.Contains("Scene '101' couldn't be loaded", output);
		Assert.Contains("Track 101 has no race (no StartGrid); the game stays where it is.", output);
		// The race screen opens before the start; the start needs the track's RaceManager.
		Assert.Contains("playerBestText: -", output);
		Assert.Contains("No race track is loaded, so the race can't start.", output);
		// Back to the track list, over a menu track.
		Assert.Contains(" for the menu...", output.Substring(output.IndexOf("No race track is loaded")));
		Assert.Contains("trackNumber: 10", output.Substring(output.IndexOf("No race track is loaded")));
	}
}
