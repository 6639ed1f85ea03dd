/*
 * Builds and runs a race scene. InitTrackMode keeps one scene camera and calls InitGrid, which
 * lights the scene for the current game mode, spawns the human and AI cars from prefab models and
 * paints, and fills carScripts. BeginRace (or BeginSimulation) runs a timed countdown that ends in
 * GreenLight, which releases every car in carScripts at one shared start time, starts the ghost
 * and, in paid modes, spends fuel. PlayerFinished checks the result against the track minimum,
 * then stores records, stars, experience, coins or tournament data in ObscuredPrefs for the mode
 * and opens the finish screen. State between races is shared through GameManager.Instance, which
 * keeps the palette, the difficulty draw and the previous opponents.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using System.Collections;
using System;
using System.Threading;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class RaceManager : MonoBehaviour
{
    public GameObject vehicle;
    /// <summary>
    /// Index 0 is the slot for the single-car modes (Challenge, Tournament, Tutorial, Simulation,
    /// SingleRaceV2). The SingleRace grid uses indices 1 to racers, so that mode needs racers + 1
    /// entries. RemovePositions destroys every entry above 0.
    /// </summary>
    public GameObject[] startPositions;
    public PlayerCamera playerCamera;
    /// <summary>
    /// Step counter for Countdown. At 0 it shows "3", at 1 "2", at 2 "1", at 3 it fires GreenLight
    /// with "go", and at 4 it hides "go" and stops the repeat. BeginRace resets it to 0.
    /// </summary>
    private int startCount;
    /// <summary>
    /// The default of 4 matters only before InitGrid sets a grid, for example when OnDrawGizmos
    /// draws in the editor. Every mode branch except Demo overwrites it.
    /// </summary>
    private int racers = 4;
    private int demoRacers = 3;
    /// <summary>
    /// Stars stored for the selected track. In the SingleRace modes they choose the human's grid
    /// slot, and PlayerFinished reads them again before it applies the new result.
    /// </summary>
    private int trackStars;
    private CarBehavior playerCarBehavior;
    /// <summary>
    /// Found by the scene object name "Ghost" in InitGrid and may stay null. GreenLight and
    /// InstantiatePlayerCamera check it, but the Challenge branch calls InitGhost on it directly,
    /// so Challenge scenes need that object.
    /// </summary>
    private GhostBehavior ghost;
    public CarBehavior[] carScripts;
    /// <summary>
    /// Only the Challenge branch adds this component, so StopObstacles and the obstacle start in
    /// GreenLight do nothing in other modes.
    /// </summary>
    [HideInInspector] public ObstaclesManager obstacleHandler;
    public ArrayList carObstacles = new ArrayList();
    /// <summary>
    /// Every non-exclusive car prefab from GameManager.availableCars, refilled on each InitGrid.
    /// </summary>
    private ArrayList carModelsTemp = new ArrayList();
    /// <summary>
    /// The pool GetRandomCarModel draws from. In SingleRace it holds only prefabs rated close to
    /// the player's car. In Challenge and Tournament it holds all of carModelsTemp, and in Demo it
    /// is the very same list object as carModelsTemp.
    /// </summary>
    private ArrayList carModels = new ArrayList();
    /// <summary>
    /// Paint IDs already on the grid. GetRandomCarModel rejects any paint in this list, so random
    /// opponents never repeat a paint already drawn or, in SingleRace, the player's paint.
    /// </summary>
    private ArrayList paintsIDUsedInRace = new ArrayList();

    /// <summary>
    /// Kept so that Countdown can destroy the chase camera once the player camera is in
    /// third-person mode.
    /// </summary>
    private GameObject chaseCameraGO = null;

    public void InitTrackMode()
    {
        GameObject cameraDemo = null, cameraChase = null;

        // The tutorial props are removed in every mode except Tutorial, and UnloadUnusedAssets
        // then frees whatever only they referenced.
        if (GameObject.Find("TutorialObjects") && GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
        {
            Destroy(GameObject.Find("TutorialObjects"));
            Resources.UnloadUnusedAssets();
        }

        // Only root objects of the active scene are searched, so both cameras must sit at the root
        // under the names DemoCamera and ChaseCamera. The branch below calls SetActive on the
        // camera it keeps without a null check.
        foreach (GameObject obj in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            if (obj.name == "DemoCamera")
                cameraDemo = obj;
            else if (obj.name == "ChaseCamera")
            {
                cameraChase = obj;
                chaseCameraGO = obj;
            }
        }

        // Exactly one camera survives. Demo keeps the demo camera; every other mode keeps the
        // chase camera, which is also remembered in chaseCameraGO.
        if (GameManager.Instance.currentGameMode == GameManager.GameMode.Demo)
        {
            cameraDemo.SetActive(true);
            Destroy(cameraChase);
        }
        else
        {
            cameraChase.SetActive(true);
            Destroy(cameraDemo);
        }

        InitGrid();
    }

    public void InitGrid()
    {
        // Clearing first means a repeated call rebuilds the lists from empty instead of appending
        // to the previous grid's entries.
        carModels.Clear();
        carModelsTemp.Clear();
        paintsIDUsedInRace.Clear();

        string carId = ObscuredPrefs.GetString("user_selectedCar");
        string paintId = ObscuredPrefs.GetString("user_selectedPaint");
        GameObject carModelSelected = null;
        // Exclusive prefabs never enter carModelsTemp, so they can only appear when requested by
        // ID, as with the player's own car.
        foreach (GameObject carPrefab in GameManager.Instance.availableCars)
        {
            if (carPrefab.GetComponent<Car>().exclusive == false)
                carModelsTemp.Add(carPrefab);

            if (carPrefab.GetComponent<Car>().ID == carId)
                carModelSelected = carPrefab;
        }

        // Runs before the mode branches. For a one-lap track, the child FinishStage is destroyed
        // here.
        VerifyFinishStage();

        // -1 marks "no result yet". PlayerFinished writes the real position, record flag and time,
        // and leaves these at -1 when it rejects a time.
        GameManager.Instance.lastRacePos = -1;
        GameManager.Instance.lastRaceRecord = -1;
        GameManager.Instance.lastRaceTime = -1;

        if (GameObject.Find("Ghost"))
            ghost = GameObject.Find("Ghost").GetComponent<GhostBehavior>();
        if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
        {
            SaveCarLogData();

            // The palette is chosen once and kept on GameManager, so later setups reuse it while
            // it stays non-negative. Random.Range(0, 2) on ints yields 0 or 1, which map to Summer
            // and Autumn.
            if (GameManager.Instance.lastPalette < 0)
            {
                GameManager.Instance.lastPalette = Random.Range(0, 2);
            }

            LightingManager light = GameObject.Find("LightingManager").GetComponent<LightingManager>();
            if (GameManager.Instance.lastPalette == 0)
            {
                light.season = LightingManager.Season.Summer;
            }
            else
            {
                light.season = LightingManager.Season.Autumn;
            }
            light.apply = true;


            PrepareLapsInterface();

            // The track's stars choose the human grid slot in the loop below; more stars place the
            // player further forward.
            trackStars = ObscuredPrefs.GetInt("trk_" + (string) GameManager.Instance.selectedTrack.trackID + "_stars");

            // Registering the player's paint first keeps random opponents from drawing it.
            paintsIDUsedInRace.Add(paintId);
            // grid becomes the mean of the five stats of the player's car. It stays 0 if that ID
            // is not in availableCars.
            float grid = 0f;

            foreach (GameObject carPrefab in GameManager.Instance.availableCars)
            {
                Car car = carPrefab.GetComponent<Car>();
                if (car.ID == carId)
                {
                    grid = (car.steer + car.suspensions + car.brake + car.acceleration + car.speed) / 5f;
                    break;
                }
            }

            // An opponent's stat mean must lie strictly within 1.5 of the player's: with grid 6.0,
            // a car averaging 7.4 qualifies and one at exactly 7.5 does not. The player's own car
            // always qualifies when it is non-exclusive. If nothing qualifies, carModels stays
            // empty and GetRandomCarModel has nothing to draw from.
            foreach (GameObject carPrefab in carModelsTemp)
            {
                Car car = carPrefab.GetComponent<Car>();
                float carGrid = (car.steer + car.suspensions + car.brake + car.acceleration + car.speed) / 5f;

                if (carGrid > grid - 1.5f && carGrid < grid + 1.5f)
                    carModels.Add(carPrefab);
            }
            // Logging only: lists each candidate car and its paints.
            foreach (GameObject carPrefab in carModels)
            {
                Car car = carPrefab.GetComponent<Car>();
                GameManager.Instance.Log("Car available" + car.ID);
                foreach (Car.Paint paint in car.availablePaints)
                    GameManager.Instance.Log("Paint of car " + car.ID + " available: " + paint.ID);
            }

            // The grid holds the track's opponents plus the human. testRaceAlone shrinks it to the
            // human alone, who is moved to Position_0 below.
            racers = (int) GameManager.Instance.selectedTrack.trackOpponents + 1;
            if (GameManager.Instance.testRaceAlone)
                racers = 1;
            carScripts = new CarBehavior[racers];
            int difficultyIndex = 0;
            ObscuredInt userStars = ObscuredPrefs.GetInt("user_stars");
            ObscuredPrefs.SetInt("log_lastDiff", userStars);
            // One draw per race decides which AI cars get a malus. previousProbability reuses the
            // earlier draw while it is non-negative, so setting up the race again repeats the same
            // outcome.
            float randomProbability = Random.Range(0.0f, 1.0f);
            if (GameManager.Instance.previousProbability >= 0)
                randomProbability = GameManager.Instance.previousProbability;
            GameManager.Instance.previousProbability = randomProbability;
            string[] difficultyLines = GameManager.Instance.difficultyLevels.text.Split('\n');
            string difficultyRow = difficultyLines[Mathf.Clamp((int) userStars, 0, difficultyLines.Length - 1)];
            // With zero stars the draw becomes -1, which is below any non-negative threshold, so
            // every AI checked below gets the malus.
            if ((int) userStars == 0)
                randomProbability = -1.0f;
            // The help value is rounded to three decimals with midpoints away from zero (0.1235
            // becomes 0.124). It is stored for the logs and handed to each AI car.
            float helpValue = GameManager.Instance.guiElements.userView.CalculateHelpValue();
            helpValue = (float) Math.Round((decimal) helpValue, 3, MidpointRounding.AwayFromZero);
            ObscuredPrefs.SetFloat("user_help", float.Parse(helpValue.ToString("F3")));

            GameManager.Instance.Log("Help value: " + helpValue + ".");
            GameManager.Instance.Log("Reading victory chance at index " + userStars.ToString() + "; extracted value: " +
                                     randomProbability.ToString("F3") + ".");
            int aiCounter = 0, aiCountLose = 0, aiCountWin = 0;
            // Each pass spawns one car at startPositions[i + 1]. The human takes slot racers -
            // trackStars - 1 and every other slot is an AI. With 4 racers, 0 stars puts the human
            // at i = 3 (the back) and 3 stars at i = 0. trackStars must stay below racers for any
            // slot to match.
            for (int i = 0; i < racers; i++)
            {
                GameObject myVehicule =
                    Instantiate(vehicle, startPositions[i + 1].transform.position,
                        startPositions[i + 1].transform.rotation);
                // Detaching from any parent keeps the car's transform in world space.
                myVehicule.transform.parent = null;
                if (GameManager.Instance.testRaceAlone)
                {
                    myVehicule.transform.position = GameObject.Find("Position_0").transform.position;
                    myVehicule.transform.rotation = GameObject.Find("Position_0").transform.rotation;
                }
                carScripts[i] = myVehicule.GetComponent<CarBehavior>();

                // Each vehicle prefab needs a child named Car_Collider. The visual model is
                // parented under it and its local transform reset so that it lines up with the
                // collider.
                GameObject carCollider = myVehicule.transform.Find("Car_Collider").gameObject;
                GameObject carModel = null;

                if (i == racers - trackStars - 1 || GameManager.Instance.testRaceAlone)
                {
                    carModel = GetCarModelById(carId, paintId);
                }
                else
                {
                    // When an earlier GreenLight recorded opponents, the AI at aiCounter reuses
                    // the car and paint stored at that index; otherwise a random car is drawn from
                    // carModels.
                    if (GameManager.Instance.previousOpponents.Count > 0)
                        carModel = GetCarModelById((string) GameManager.Instance.previousOpponents[aiCounter],
                            (string) GameManager.Instance.previousOpponentsPaints[aiCounter]);
                    else
                    {
                        carModel = GetRandomCarModel();
                    }
                }

                carModel.transform.parent = carCollider.transform;
                carModel.transform.localPosition = Vector3.zero;
                carModel.transform.localScale = Vector3.one;
                carModel.transform.localEulerAngles = Vector3.zero;
                carModel.name = "Car_Model";

                // The human is set up here and the loop skips the AI code. No counter advances for
                // it, so aiCounter and difficultyIndex count AI cars only.
                if (i == racers - trackStars - 1 || GameManager.Instance.testRaceAlone)
                {
                    playerCarBehavior = myVehicule.GetComponent<CarBehavior>();
                    playerCarBehavior.carId = carId;
                    playerCarBehavior.paintId = paintId;
                    playerCarBehavior.AI = false;
                    playerCarBehavior.calcStartTime = 0;
                    myVehicule.name = "Car_HUMAN";
                    playerCarBehavior.Init();
                    continue;
                }

                CarBehavior carAI = myVehicule.GetComponent<CarBehavior>();
                carAI.carId = carModel.GetComponent<Car>().ID;
                // Without recorded opponents, the paint is the last entry of paintsIDUsedInRace,
                // which GetRandomCarModel has just appended for this car.
                carAI.paintId = GameManager.Instance.previousOpponents.Count > 0
                    ? (string) GameManager.Instance.previousOpponentsPaints[aiCounter]
                    : (string) paintsIDUsedInRace[paintsIDUsedInRace.Count - 1];
                carAI.AI = true;
                carAI.hasMalus = false;
                // AI start calculations are staggered 0.06 s apart: the car at i = 0 starts at
                // 0.06 and the car at i = 2 at 0.18, while the human's value is 0.
                carAI.calcStartTime = 0.06f + i * 0.06f;
                myVehicule.name = "Car_CPU_" + (aiCounter + 1);

                carAI.helpValue = helpValue;
                // The first three AI cars compare the draw against columns 2, 1 and 0 of the row;
                // a draw at or below the threshold gives a malus. With row "0.2,0.5,0.8" and draw
                // 0.6, the first AI gets the malus and the next two do not. A fourth AI matches no
                // case and keeps hasMalus false, with AInumber not set here.
                switch (difficultyIndex)
                {
                    case 0:
                        float chanceNeutral = float.Parse(difficultyRow.Split(',')[2]);
                        if (randomProbability <= chanceNeutral)
                        {
                            GameManager.Instance.Log(myVehicule.name + " has low victory chance (" +
                                                     randomProbability.ToString("F3") + " out of " + chanceNeutral +
                                                     ").");
                            carAI.hasMalus = true;
                            // AInumber counts the malus and non-malus cars separately, each group
                            // from 0, in grid order.
                            carAI.AInumber = aiCountLose;
                            aiCountLose++;
                        }
                        else
                        {
                            GameManager.Instance.Log(myVehicule.name + " has high victory chance (" +
                                                     randomProbability.ToString("F3") + " out of " + chanceNeutral +
                                                     ").");
                            carAI.hasMalus = false;
                            carAI.AInumber = aiCountWin;
                            aiCountWin++;
                        }

                        break;
                    case 1:
                        float chanceWin = float.Parse(difficultyRow.Split(',')[1]);
                        if (randomProbability <= chanceWin)
                        {
                            GameManager.Instance.Log(myVehicule.name + " has low victory chance (" +
                                                     randomProbability.ToString("F3") + " out of " + chanceWin + ").");
                            carAI.hasMalus = true;
                            carAI.AInumber = aiCountLose;
                            aiCountLose++;
                        }
                        else
                        {
                            GameManager.Instance.Log(myVehicule.name + " has high victory chance (" +
                                                     randomProbability.ToString("F3") + " out of " + chanceWin + ").");
                            carAI.hasMalus = false;
                            carAI.AInumber = aiCountWin;
                            aiCountWin++;
                        }

                        break;
                    case 2:
                        float chanceVeryWin = float.Parse(difficultyRow.Split(',')[0]);
                        if (randomProbability <= chanceVeryWin)
                        {
                            GameManager.Instance.Log(myVehicule.name + " has low victory chance (" +
                                                     randomProbability.ToString("F3") + " out of " + chanceVeryWin +
                                                     ").");
                            carAI.hasMalus = true;
                            carAI.AInumber = aiCountLose;
                            aiCountLose++;
                        }
                        else
                        {
                            GameManager.Instance.Log(myVehicule.name + " has high victory chance (" +
                                                     randomProbability.ToString("F3") + " out of " + chanceVeryWin +
                                                     ").");
                            carAI.hasMalus = false;
                            carAI.AInumber = aiCountWin;
                            aiCountWin++;
                        }

                        break;
                }

                // Only AI passes reach this point, so these counters follow AI order; aiCounter
                // also indexes the previous-opponent lists.
                aiCounter++;
                difficultyIndex++;
                carAI.Init();
            }

            // In SingleRace the player camera is created only when the third-person option is on,
            // while Challenge and Tournament always create it.
            if (GameManager.Instance.thirdPersonCameraEnabled == true)
            {
                InstantiatePlayerCamera();
            }
        }
        else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Challenge)
        {
            // Challenge keeps only startPositions[0] and races the human alone against the ghost.
            SaveCarLogData();
            RemovePositions();
            LightingManager light = GameObject.Find("LightingManager").GetComponent<LightingManager>();
            if (Random.Range(0, 2) == 0)
                light.season = LightingManager.Season.Autumn;
            else
                light.season = LightingManager.Season.Winter;
            // Mathf.Repeat wraps the challenge ID into 0 to 3 to pick the time of day. ID 10 gives
            // 2 (Sunset) and -1 gives 3 (Night). The ID string must parse as an int.
            switch ((int) Mathf.Repeat(
                int.Parse((string)GameManager.Instance.currentLocalChallenge.idChallenge), 4))
            {
                case 0:
                    light.dayTime = LightingManager.DayTime.Sunrise;
                    break;
                case 1:
                    light.dayTime = LightingManager.DayTime.Day;
                    break;
                case 2:
                    light.dayTime = LightingManager.DayTime.Sunset;
                    break;
                case 3:
                    light.dayTime = LightingManager.DayTime.Night;
                    break;
            }
            light.apply = true;

            PrepareLapsInterface();
            // Any non-exclusive car can be drawn in this mode, which happens only through the
            // fallback in GetCarModelById when the stored car or paint is not found.
            foreach (GameObject carPrefab in carModelsTemp)
                carModels.Add(carPrefab);
            racers = 1;

            GameObject myVehicule =
                Instantiate(vehicle, startPositions[0].transform.position,
                    startPositions[0].transform.rotation);
            myVehicule.transform.parent = null;
            playerCarBehavior = myVehicule.GetComponent<CarBehavior>();

            GameObject carCollider = myVehicule.transform.Find("Car_Collider").gameObject;

            GameObject carModel =
                GetCarModelById(ObscuredPrefs.GetString("user_selectedCar"),
                    ObscuredPrefs.GetString("user_selectedPaint"));
            carModel.transform.parent = carCollider.transform;
            carModel.transform.localPosition = Vector3.zero;
            carModel.transform.localScale = Vector3.one;
            carModel.transform.localEulerAngles = Vector3.zero;
            carModel.name = "Car_Model";

            playerCarBehavior.AI = false;
            playerCarBehavior.calcStartTime = 0;
            myVehicule.name = "Car_HUMAN";
            playerCarBehavior.Init();

            // carScripts holds only the human, so BeginRace and GreenLight drive a single car.
            carScripts = new CarBehavior[1];
            carScripts[0] = playerCarBehavior;

            // Scenery "100" and the listed track IDs become the flags ObstaclesManager.InitGroup
            // uses to choose its obstacle group. The obstacles themselves start in GreenLight.
            bool itsOnGenericScenery = false;
            if (GameManager.Instance.selectedTrack.sceneryID == "100")
                itsOnGenericScenery = true;

            string trackID = GameManager.Instance.selectedTrack.trackID;

            bool trackOffRoad = false;
            if (trackID == "107" || trackID == "208" || trackID == "209" || trackID == "210" ||
                trackID == "302" || trackID == "510")
                trackOffRoad = true;


            obstacleHandler = gameObject.AddComponent<ObstaclesManager>();
            obstacleHandler.InitGroup((int) GameManager.Instance.currentLocalChallenge.type,
                (int) GameManager.Instance.currentLocalChallenge.obstacle, trackOffRoad, itsOnGenericScenery);


            // The rival ghost uses the opponent avatar texture from the challenge detail view and
            // the challenge's ghost data.
            ghost.InitGhost(GhostBehavior.GhostMode.Rival, (Texture2D) GameManager.Instance.guiElements.challengeDetailView.P2_avatar.texture,
                        (string) GameManager.Instance.currentLocalChallenge.ghostOpponent);

            // On the first challenge with third-person support, the camera preference is switched
            // on; the flag keeps this from happening again on later challenges.
            if (GameManager.Instance.thirdPersonCameraEnabled == true && PlayerPrefs.GetInt("FirstTimeChallengeThirdPersonCamera") == 0)
            {
                PlayerPrefs.SetInt("player_camera_enable", 1);
                PlayerPrefs.SetInt("FirstTimeChallengeThirdPersonCamera", 1);
            }
            InstantiatePlayerCamera();
        }
        else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
        {
            SaveCarLogData();
            RemovePositions();
            // Palette 1 is the default when the selected track is not among the tournament's
            // tracks; otherwise the palette at the matching index of the parallel palettes array
            // is used. Values outside 1 to 4 leave the season unchanged.
            int palette = 1;
            int index = 0;
            while (index < GameManager.Instance.guiElements.tournamentView.currentTournament.tracks.Length)
            {
                ObscuredString trackId = GameManager.Instance.guiElements.tournamentView.currentTournament.tracks[index];
                if (trackId == GameManager.Instance.selectedTrack.trackID)
                {
                    palette = GameManager.Instance.guiElements.tournamentView.currentTournament.palettes[index];
                    break;
                }

                index++;
            }

            LightingManager light = GameObject.Find("LightingManager").GetComponent<LightingManager>();
            switch (palette)
            {
                case 1: 
                    light.season = LightingManager.Season.Summer;
                    break;
                case 2:
                    light.season = LightingManager.Season.Autumn;
                    break;
                case 3:
                    light.season = LightingManager.Season.Winter;
                    break;
                case 4:
                    light.season = LightingManager.Season.Spring;
                    break;
            }
            light.apply = true;
            
            PrepareLapsInterface();
            foreach (GameObject carPrefab in carModelsTemp)
                carModels.Add(carPrefab);
            racers = 1;
            GameObject myVehicule =
                Instantiate(vehicle, startPositions[0].transform.position,
                    startPositions[0].transform.rotation);
            myVehicule.transform.parent = null;
            playerCarBehavior = myVehicule.GetComponent<CarBehavior>();

            GameObject carCollider = myVehicule.transform.Find("Car_Collider").gameObject;

            GameObject carModel =
                GetCarModelById(ObscuredPrefs.GetString("user_selectedCar"),
                    ObscuredPrefs.GetString("user_selectedPaint"));
            carModel.transform.parent = carCollider.transform;
            carModel.transform.localPosition = Vector3.zero;
            carModel.transform.localScale = Vector3.one;
            carModel.transform.localEulerAngles = Vector3.zero;
            carModel.name = "Car_Model";

            playerCarBehavior.AI = false;
            playerCarBehavior.calcStartTime = 0;
            myVehicule.name = "Car_HUMAN";
            playerCarBehavior.Init();

            carScripts = new CarBehavior[1];
            carScripts[0] = playerCarBehavior;
            
            // The same one-time camera switch as in Challenge, with its own flag.
            if (GameManager.Instance.thirdPersonCameraEnabled == true && PlayerPrefs.GetInt("FirstTimeTournamentThirdPersonCamera") == 0)
            {
                PlayerPrefs.SetInt("player_camera_enable", 1);
                PlayerPrefs.SetInt("FirstTimeTournamentThirdPersonCamera", 1);
            }
            InstantiatePlayerCamera();

        }
        else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Demo)
        {
            // Demo picks one of four seasons at random and spawns three AI cars spread along the
            // track spline, with no countdown.
            LightingManager light = GameObject.Find("LightingManager").GetComponent<LightingManager>();
            switch (UnityEngine.Random.Range(0, 4))
            {
                case 0:
                    light.season = LightingManager.Season.Summer;
                    break;
                case 1:
                    light.season = LightingManager.Season.Autumn;
                    break;
                case 2:
                    light.season = LightingManager.Season.Winter;
                    break;
                case 3:
                    light.season = LightingManager.Season.Spring;
                    break;
            }

            light.apply = true;

            RemovePositions();
            // This assigns the same list object, not a copy, so changes made to either field show
            // in both.
            carModels = carModelsTemp;
            Spline spline = GameObject.Find("TrackSpline").GetComponent<Spline>();

            // Cars are spaced about a third of the spline apart with up to 0.15 of jitter, then
            // clamped to 0.1 to 0.9. Car 0 lands in 0.1 to 0.15 because its lower half clamps, car
            // 1 in about 0.18 to 0.48, and car 2 in about 0.52 to 0.82.
            for (int i = 0; i < demoRacers; i++)
            {
                float position = 0.33333333f * i + Random.Range(-0.15f, 0.15f);
                position = Mathf.Clamp(position, 0.1f, 0.9f);
                GameObject myVehicule = Instantiate(vehicle, spline.GetPositionOnSpline(position),
                    spline.GetOrientationOnSpline(position));
                myVehicule.transform.parent = null;
                // Rebuilds the rotation from the spline heading with world up, dropping any roll
                // from the spline orientation.
                myVehicule.transform.rotation = Quaternion.LookRotation(myVehicule.transform.forward, Vector3.up);
                CarBehavior carScript = myVehicule.GetComponent<CarBehavior>();

                GameObject carCollider = myVehicule.transform.Find("Car_Collider").gameObject;

                GameObject carModel = GetRandomCarModel();
                carModel.transform.parent = carCollider.transform;
                carModel.transform.localPosition = Vector3.zero;
                carModel.transform.localScale = Vector3.one;
                carModel.transform.localEulerAngles = Vector3.zero;
                carModel.name = "Car_Model";

                myVehicule.GetComponent<CarBehavior>().AI = true;
                myVehicule.GetComponent<CarBehavior>().isDemoAI = true;
                myVehicule.GetComponent<CarBehavior>().calcStartTime = i * 0.06f;
                myVehicule.name = "Car_DEMO_" + (i + 1);
                // Demo cars drive and calculate at once, because no countdown or GreenLight runs
                // in this mode. paintsIDUsedInRace is empty here, so the three random picks only
                // avoid each other's paints.
                carScript.canDrive = true;
                carScript.Init();
                carScript.StartCalculations();
            }
        }
        else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Simulation)
        {
            LightingManager light = GameObject.Find("LightingManager").GetComponent<LightingManager>();
            light.season = LightingManager.Season.Summer;
            light.apply = true;

            // Collects the selectable paints of the simulated car, meaning those neither exclusive
            // nor hidden. At least one must exist for the random paint pick below.
            ArrayList availablePaints = new ArrayList();
            foreach (GameObject carPrefab in carModelsTemp)
            {
                Car car = carPrefab.GetComponent<Car>();
                if (car.ID == SimulationSystem.Instance.carIdProgressive.ToString())
                    foreach (Car.Paint paint in car.availablePaints)
                        if (paint.exclusive == false && paint.hidden == false)
                            availablePaints.Add(paint.ID);
            }

            // All simulated cars spawn at startPositions[0] with the same car ID and differ only
            // in paint.
            racers = SimulationSystem.Instance.cars;
            carScripts = new CarBehavior[racers];
            for (int i = 0; i < racers; i++)
            {
                GameObject myVehicule = Instantiate(vehicle, startPositions[0].transform.position,
                    startPositions[0].transform.rotation);
                myVehicule.transform.parent = null;
                carScripts[i] = myVehicule.GetComponent<CarBehavior>();

                GameObject carCollider = myVehicule.transform.Find("Car_Collider").gameObject;
                carCollider.gameObject.layer = 21;

                GameObject carModel =
                    GetCarModelById(SimulationSystem.Instance.carIdProgressive.ToString(),
                        availablePaints[UnityEngine.Random.Range(0, availablePaints.Count)].ToString());
                carModel.transform.parent = carCollider.transform;
                carModel.transform.localPosition = Vector3.zero;
                carModel.transform.localScale = Vector3.one;
                carModel.transform.localEulerAngles = Vector3.zero;
                carModel.name = "Car_Model";

                CarBehavior carAI = myVehicule.GetComponent<CarBehavior>();
                carAI.AI = true;
                // With a fixed timestep of 0.02 s this gives 25 × 0.02 × 0.02 = 0.01 s for every
                // car.
                carAI.calcStartTime = 25 * Time.fixedDeltaTime * 0.02f;
                myVehicule.name = "Car_CPU_" + i;

                float cheatValue = 0;
                CarPerformance performance = myVehicule.GetComponent<CarPerformance>();
                // performanceAttempt picks the AI tuning. Values 0 to 7 call SetAISetup with
                // falling values and a cheat falling from 0.88 in steps of 0.11. Value 8 applies
                // nothing, with cheat 0. Values 9 to 19 call ConsumeAIValues with rising
                // five-value sets and a cheat falling 0.06 per step to -0.66. Any other value
                // leaves the car untuned with cheat 0.
                switch (SimulationSystem.Instance.performanceAttempt)
                {
                    case 0:
                        performance.SetAISetup(100);
                        cheatValue = 0.88f;
                        break;
                    case 1:
                        performance.SetAISetup(89);
                        cheatValue = 0.77f;
                        break;
                    case 2:
                        performance.SetAISetup(76);
                        cheatValue = 0.66f;
                        break;
                    case 3:
                        performance.SetAISetup(63);
                        cheatValue = 0.55f;
                        break;
                    case 4:
                        performance.SetAISetup(50);
                        cheatValue = 0.44f;
                        break;
                    case 5:
                        performance.SetAISetup(37);
                        cheatValue = 0.33f;
                        break;
                    case 6:
                        performance.SetAISetup(25);
                        cheatValue = 0.22f;
                        break;
                    case 7:
                        performance.SetAISetup(12);
                        cheatValue = 0.11f;
                        break;
                    case 8:
                        cheatValue = 0f;
                        break;
                    case 9:
                        performance.ConsumeAIValues(8, 13, 19, 26, 30);
                        cheatValue = -0.06f;
                        break;
                    case 10:
                        performance.ConsumeAIValues(11, 17, 26, 35, 43);
                        cheatValue = -0.12f;
                        break;
                    case 11:
                        performance.ConsumeAIValues(13, 21, 32, 42, 52);
                        cheatValue = -0.18f;
                        break;
                    case 12:
                        performance.ConsumeAIValues(15, 24, 36, 48, 60);
                        cheatValue = -0.24f;
                        break;
                    case 13:
                        performance.ConsumeAIValues(17, 27, 40, 53, 66);
                        cheatValue = -0.30f;
                        break;
                    case 14:
                        performance.ConsumeAIValues(19, 30, 46, 61, 76);
                        cheatValue = -0.36f;
                        break;
                    case 15:
                        performance.ConsumeAIValues(21, 34, 52, 69, 86);
                        cheatValue = -0.42f;
                        break;
                    case 16:
                        performance.ConsumeAIValues(23, 37, 55, 73, 91);
                        cheatValue = -0.48f;
                        break;
                    case 17:
                        performance.ConsumeAIValues(24, 38, 57, 76, 95);
                        cheatValue = -0.54f;
                        break;
                    case 18:
                        performance.ConsumeAIValues(24, 39, 59, 78, 98);
                        cheatValue = -0.60f;
                        break;
                    case 19:
                        performance.ConsumeAIValues(25, 40, 60, 80, 100);
                        cheatValue = -0.66f;
                        break;
                }
                carAI.AIcheat = cheatValue;
                carAI.Init();
            }
        }
        else if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRaceV2)
        {
            // The palette rule is the same as in SingleRace; this mode skips SaveCarLogData and
            // the difficulty draw.
            if (GameManager.Instance.lastPalette < 0)
            {
                GameManager.Instance.lastPalette = Random.Range(0, 2);
            }

            LightingManager light = GameObject.Find("LightingManager").GetComponent<LightingManager>();
            if (GameManager.Instance.lastPalette == 0)
            {
                light.season = LightingManager.Season.Summer;
            }
            else
            {
                light.season = LightingManager.Season.Autumn;
            }
            light.apply = true;


            PrepareLapsInterface();

            trackStars = ObscuredPrefs.GetInt("trk_" + (string) GameManager.Instance.selectedTrack.trackID + "_stars");

            float grid = 0f;

            foreach (GameObject carPrefab in GameManager.Instance.availableCars)
            {
                Car car = carPrefab.GetComponent<Car>();
                if (car.ID == carId)
                {
                    grid = (car.steer + car.suspensions + car.brake + car.acceleration + car.speed) / 5f;
                    break;
                }
            }

            ArrayList availablePaints = new ArrayList();
            foreach (GameObject carPrefab in carModelsTemp)
            {
                Car car = carPrefab.GetComponent<Car>();
                if (car.ID == "200")
                    foreach (Car.Paint paint in car.availablePaints)
                        if (paint.exclusive == false && paint.hidden == false)
                            availablePaints.Add(paint.ID);
            }


            // Grid size and the human slot follow the SingleRace rules, but every car spawns at
            // startPositions[0].
            racers = (int) GameManager.Instance.selectedTrack.trackOpponents + 1;
            if (GameManager.Instance.testRaceAlone)
                racers = 1;
            carScripts = new CarBehavior[racers];
            ObscuredInt userStars = ObscuredPrefs.GetInt("user_stars");
            ObscuredPrefs.SetInt("log_lastDiff", userStars);
            // heavyPerformanceDice is fixed at 17, so each AI gets ConsumeAIValues(24, 38, 57, 76,
            // 95) and a cheat of -0.54 from the switch below.
            int aiCounter = 0, heavyPerformanceDice = 17;
            for (int i = 0; i < racers; i++)
            {
                GameObject myVehicule = Instantiate(vehicle, startPositions[0].transform.position,
                    startPositions[0].transform.rotation);
                myVehicule.transform.parent = null;
                if (GameManager.Instance.testRaceAlone)
                {
                    myVehicule.transform.position = GameObject.Find("Position_0").transform.position;
                    myVehicule.transform.rotation = GameObject.Find("Position_0").transform.rotation;
                }

                carScripts[i] = myVehicule.GetComponent<CarBehavior>();

                GameObject carCollider = myVehicule.transform.Find("Car_Collider").gameObject;
                carCollider.gameObject.layer = 21;

                GameObject carModel = null;

                // AI cars in this mode request the same fixed car and paint IDs whether or not
                // opponents were recorded.
                if (i == racers - trackStars - 1 || GameManager.Instance.testRaceAlone)
                {
                    carModel = GetCarModelById(carId, paintId);
                }
                else
                {
                    if (GameManager.Instance.previousOpponents.Count > 0)
                        carModel = GetCarModelById("1900", "1902");
                    else
                    {
                        carModel = GetCarModelById("1900", "1902");
                    }
                }

                carModel.transform.parent = carCollider.transform;
                carModel.transform.localPosition = Vector3.zero;
                carModel.transform.localScale = Vector3.one;
                carModel.transform.localEulerAngles = Vector3.zero;
                carModel.name = "Car_Model";

                if (i == racers - trackStars - 1 || GameManager.Instance.testRaceAlone)
                {
                    playerCarBehavior = myVehicule.GetComponent<CarBehavior>();
                    playerCarBehavior.carId = carId;
                    playerCarBehavior.paintId = paintId;
                    playerCarBehavior.AI = false;
                    playerCarBehavior.calcStartTime = 0;
                    myVehicule.name = "Car_HUMAN";
                    playerCarBehavior.Init();
                    continue;
                }

                CarBehavior carAI = myVehicule.GetComponent<CarBehavior>();
                carAI.carId = carModel.GetComponent<Car>().ID;
                carAI.paintId = string.Empty;
                carAI.AI = true;
                carAI.calcStartTime = 0;
                myVehicule.name = "Car_CPU_" + (aiCounter + 1);


                carAI.AI = true;
                carAI.calcStartTime = 0 * Time.fixedDeltaTime * 0.02f;

                float cheatValue = 0;
                CarPerformance performance = myVehicule.GetComponent<CarPerformance>();
                // The same tuning table as Simulation, read here at the fixed entry 17.
                switch (heavyPerformanceDice)
                {
                    case 0:
                        performance.SetAISetup(100);
                        cheatValue = 0.88f;
                        break;
                    case 1:
                        performance.SetAISetup(89);
                        cheatValue = 0.77f;
                        break;
                    case 2:
                        performance.SetAISetup(76);
                        cheatValue = 0.66f;
                        break;
                    case 3:
                        performance.SetAISetup(63);
                        cheatValue = 0.55f;
                        break;
                    case 4:
                        performance.SetAISetup(50);
                        cheatValue = 0.44f;
                        break;
                    case 5:
                        performance.SetAISetup(37);
                        cheatValue = 0.33f;
                        break;
                    case 6:
                        performance.SetAISetup(25);
                        cheatValue = 0.22f;
                        break;
                    case 7:
                        performance.SetAISetup(12);
                        cheatValue = 0.11f;
                        break;
                    case 8:
                        cheatValue = 0;
                        break;
                    case 9:
                        performance.ConsumeAIValues(8, 13, 19, 26, 30);
                        cheatValue = -0.06f;
                        break;
                    case 10:
                        performance.ConsumeAIValues(11, 17, 26, 35, 43);
                        cheatValue = -0.12f;
                        break;
                    case 11:
                        performance.ConsumeAIValues(13, 21, 32, 42, 52);
                        cheatValue = -0.18f;
                        break;
                    case 12:
                        performance.ConsumeAIValues(15, 24, 36, 48, 60);
                        cheatValue = -0.24f;
                        break;
                    case 13:
                        performance.ConsumeAIValues(17, 27, 40, 53, 66);
                        cheatValue = -0.30f;
                        break;
                    case 14:
                        performance.ConsumeAIValues(19, 30, 46, 61, 76);
                        cheatValue = -0.36f;
                        break;
                    case 15:
                        performance.ConsumeAIValues(21, 34, 52, 69, 86);
                        cheatValue = -0.42f;
                        break;
                    case 16:
                        performance.ConsumeAIValues(23, 37, 55, 73, 91);
                        cheatValue = -0.48f;
                        break;
                    case 17:
                        performance.ConsumeAIValues(24, 38, 57, 76, 95);
                        cheatValue = -0.54f;
                        break;
                    case 18:
                        performance.ConsumeAIValues(24, 39, 59, 78, 98);
                        cheatValue = -0.60f;
                        break;
                    case 19:
                        performance.ConsumeAIValues(25, 40, 60, 80, 100);
                        cheatValue = -0.66f;
                        break;
                }

                carAI.AIcheat = cheatValue;
                aiCounter++;
                carAI.Init();
            }
        }
        else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tutorial)
        {
            // Tutorial races the human alone with a fixed car and paint ID pair under summer
            // lighting.
            SaveCarLogData();
            RemovePositions();
            LightingManager light = GameObject.Find("LightingManager").GetComponent<LightingManager>();
            light.season = LightingManager.Season.Summer;
            light.apply = true;

            PrepareLapsInterface();
            racers = 1;

            GameObject myVehicule =
                Instantiate(vehicle, startPositions[0].transform.position,
                    startPositions[0].transform.rotation);
            myVehicule.transform.parent = null;
            playerCarBehavior = myVehicule.GetComponent<CarBehavior>();

            GameObject carCollider = myVehicule.transform.Find("Car_Collider").gameObject;

            GameObject carModel = GetCarModelById("700", "703");
            carModel.transform.parent = carCollider.transform;
            carModel.transform.localPosition = Vector3.zero;
            carModel.transform.localScale = Vector3.one;
            carModel.transform.localEulerAngles = Vector3.zero;
            carModel.name = "Car_Model";

            playerCarBehavior.AI = false;
            playerCarBehavior.calcStartTime = 0;
            myVehicule.name = "Car_HUMAN";
            playerCarBehavior.Init();

            carScripts = new CarBehavior[1];
            carScripts[0] = playerCarBehavior;
        }

        // Lighting is recalculated 0.2 s of scaled time after setup, once every branch has set its
        // season or time of day and raised apply.
        Invoke("SetupLightingManager", 0.2f);
    }

    /// <summary>
    /// Logs the selected car, then stores a wear figure and an energy figure. Wear is the mean of
    /// the five usage values, each converted against its resistance; energy is the sum of the five
    /// setup values. Each hashtable value is read as double and truncated to int, so every key must
    /// be present and numeric.
    /// </summary>
    private void SaveCarLogData()
    {
        GameManager.Instance.Log(ObscuredPrefs.GetString("user_selectedCar"));
        Hashtable currentCar = GameManager.Instance.GetSelectedCar();
        float wear = (GameManager.Instance.ConvertUsageValue((int) (double) currentCar["usage_grip"], GameManager.Instance.resistance_grip) + GameManager.Instance.ConvertUsageValue((int) (double) currentCar["usage_susp"], GameManager.Instance.resistance_susp) + GameManager.Instance.ConvertUsageValue((int) (double) currentCar["usage_brake"], GameManager.Instance.resistance_brake) + GameManager.Instance.ConvertUsageValue((int) (double) currentCar["usage_accel"], GameManager.Instance.resistance_accel) + GameManager.Instance.ConvertUsageValue((int) (double) currentCar["usage_speed"], GameManager.Instance.resistance_speed)) / 5f;
        int energy = (int) (double) currentCar["setup_grip"] + (int)(double) currentCar["setup_susp"] + (int)(double) currentCar["setup_brake"] + (int)(double) currentCar["setup_accel"] + (int)(double) currentCar["setup_speed"];
        ObscuredPrefs.SetFloat("log_lastCarWear", wear);
        ObscuredPrefs.SetInt("log_lastCarEnergy", energy);
    }

    private void SetupLightingManager()
    {
        GameObject.Find("LightingManager").GetComponent<LightingManager>().CalculateLighting();
    }

    /// <summary>
    /// Instantiates the first prefab whose ID matches and that offers the requested paint, and sets
    /// the copy's own MeshRenderer to that paint's material. If the car or paint is missing, a
    /// random car from carModels is returned instead. A matched paint is not added to
    /// paintsIDUsedInRace; only the random path records paints.
    /// </summary>
    private GameObject GetCarModelById(string carId, string paintId)
    {
        foreach (GameObject car in GameManager.Instance.availableCars)
        {
            Car c = car.GetComponent<Car>();
            if (c.ID == carId)
                foreach (Car.Paint paint in c.availablePaints)
                    if (paint.ID == paintId)
                    {
                        GameObject returnedCar = Instantiate(car);
                        returnedCar.GetComponent<MeshRenderer>().material = paint.paintMaterial;
                        return returnedCar;
                    }
        }

        return GetRandomCarModel();
    }

    /// <summary>
    /// Picks a random car from carModels and a random paint of it; if that paint is already on the
    /// grid, it starts over. It needs at least one car in carModels and at least one unused paint
    /// among them, or the retries do not end. Each successful call adds its paint to
    /// paintsIDUsedInRace.
    /// </summary>
    private GameObject GetRandomCarModel()
    {
        int someCar = Random.Range(0, carModels.Count);
        GameObject tempAi = Instantiate((GameObject) carModels[someCar]);
        Car c = tempAi.GetComponent<Car>();
        int somePaint = Random.Range(0, c.availablePaints.Length);
        string paint = c.availablePaints[somePaint].ID;

        if (paintsIDUsedInRace.Contains(paint))
        {
            // The rejected instance is destroyed; only the retry's result is returned.
            Destroy(tempAi);
            return GetRandomCarModel();
        }

        paintsIDUsedInRace.Add(paint);
        tempAi.GetComponent<MeshRenderer>().material = c.availablePaints[somePaint].paintMaterial;
        return tempAi;
    }

    private void PrepareLapsInterface()
    {
        // A one-lap track shows lap 1 of 1 with the flag set; longer tracks show lap 1 of
        // trackLaps with it cleared.
        if ((int) GameManager.Instance.selectedTrack.trackLaps == 1)
            GameManager.Instance.guiElements.inGameView.UpdateLaps(1, 1, true);
        else
            GameManager.Instance.guiElements.inGameView.UpdateLaps(1, (int) GameManager.Instance.selectedTrack.trackLaps,
                false);
    }

    /// <summary>
    /// Starts the pre-race sequence after InitGrid: every car's engine, the get-ready banner, music
    /// at 1 s, and the Countdown repeat from 2 s at 1 s intervals. So "3" shows at 2 s, "2" at 3 s,
    /// "1" at 4 s, GreenLight and "go" run at 5 s, and the repeat stops at 6 s.
    /// </summary>
    public void BeginRace()
    {
        // Remembers whether free play was active when this race began.
        if (FuelManager.Instance.GetFreePlayStatus() != FuelManager.FreePlayStatus.Off)
            GameManager.Instance.lastFreeFuelStatus = true;
        else
            GameManager.Instance.lastFreeFuelStatus = false;

        // Kill any remaining web requests before starting the race
        BackendManager.Instance.StopAllCoroutines();
        BackendManager.Instance.DisposeAllRequests();

        // pauseManager is handed the human car that InitGrid set up.
        GameManager.Instance.pauseManager.playerCar = playerCarBehavior;
        GameManager.Instance.guiElements.inGameView.FadeIn();
        foreach (CarBehavior behavior in carScripts)
            behavior.StartEngine();
        startCount = 0;
        GameManager.Instance.guiElements.inGameView.animCount_getReady.DoFadeIn();
        InvokeRepeating("Countdown", 2f, 1f);
        Invoke("StartMusic", 1f);

        // -1 lets the first performance sample seed the average. Sampling repeats every 1/60 s
        // until PlayerFinished or OnDestroy cancels it.
        GameManager.Instance.performanceAverage = -1f;
        InvokeRepeating("CheckGamePerformance", 0f, 1f / 60f);

        switch (GameManager.Instance.currentGameMode)
        {
            case GameManager.GameMode.SingleRace:
                GoogleAnalyticsV4.instance.LogEvent("Game Single", "Start", GameManager.Instance.selectedTrack.trackID,
                    0);
                break;
            case GameManager.GameMode.Tournament:
                GoogleAnalyticsV4.instance.LogEvent("Game Tournament", "Start",
                    GameManager.Instance.guiElements.tournamentView.currentTournament.id.ToString(), 0);
                break;
        }

        // For analytics, looks up the selected car's title and ID. If none matches, the event
        // label becomes " ()".
        string currentCarModel = string.Empty, currentCarID = string.Empty;
        ObscuredString selectedCarId = ObscuredPrefs.GetString("user_selectedCar");
        bool selectedCarFound = false;
        foreach (GameObject carPrefab in GameManager.Instance.availableCars)
        {
            Car car = carPrefab.GetComponent<Car>();
            if (car.ID == selectedCarId)
            {
                currentCarModel = car.title;
                currentCarID = car.ID;
                selectedCarFound = true;
                break;
            }
        }

        GoogleAnalyticsV4.instance.LogEvent("Cars", currentCarModel + " (" + currentCarID + ")",
            GameManager.Instance.GetPlayerLevel().ToString(), 0);
    }
    
    public void BeginSimulation()
    {
        // Simulation skips engines, countdown and music and releases the cars straight away.
        GreenLight();
    }

    private void StartMusic()
    {
        // The Halloween event replaces the track's music. trackMusic values outside 0 to 4 post
        // nothing.
        if (GameManager.Instance.gameEvent != GameManager.GameEvent.Halloween)
            switch ((int) GameManager.Instance.selectedTrack.trackMusic)
            {
                case 0:
                    AkSoundEngine.PostEvent("race_start_country", GameManager.Instance.gameObject);
                    break;
                case 1:
                    AkSoundEngine.PostEvent("race_start_canyon", GameManager.Instance.gameObject);
                    break;
                case 2:
                    AkSoundEngine.PostEvent("race_start_bond", GameManager.Instance.gameObject);
                    break;
                case 3:
                    AkSoundEngine.PostEvent("race_start_china", GameManager.Instance.gameObject);
                    break;
                case 4:
                    AkSoundEngine.PostEvent("race_start_africa", GameManager.Instance.gameObject);
                    break;
            }
        else
            AkSoundEngine.PostEvent("race_start_halloween", GameManager.Instance.gameObject);
    }

    #region Ambient Sounds

    public void StartAmbient()
    {
        // The ambient loop follows the same pattern: the Halloween event overrides the track's
        // ambient setting, and values outside 0 to 3 post nothing.
        if (GameManager.Instance.gameEvent != GameManager.GameEvent.Halloween)
            switch ((int) GameManager.Instance.selectedTrack.trackAmbient)
            {
                case 0:
                    AkSoundEngine.PostEvent("circuit_play", GameManager.Instance.gameObject);
                    break;
                case 1:
                    AkSoundEngine.PostEvent("country_play", GameManager.Instance.gameObject);
                    break;
                case 2:
                    AkSoundEngine.PostEvent("windy_play", GameManager.Instance.gameObject);
                    break;
                case 3:
                    AkSoundEngine.PostEvent("desert_play", GameManager.Instance.gameObject);
                    break;
            }
        else
            AkSoundEngine.PostEvent("hallo_amb_play", GameManager.Instance.gameObject);
    }

    #endregion

    private void InstantiatePlayerCamera()
    {
        // Builds a new CameraPlayerManager object holding a PlayerCamera and a child Camera at
        // depth -2, so any camera with a higher depth renders over it. It then links the ghost's
        // PlayerMark when present and points the third-person button at this camera.
        GameObject cameraPlayerParent = new GameObject();
        cameraPlayerParent.name = "CameraPlayerManager";
        cameraPlayerParent.transform.localPosition = new Vector3(0, 0, 0);
        cameraPlayerParent.transform.localScale = new Vector3(1, 1, 1);
        cameraPlayerParent.transform.localRotation = Quaternion.Euler(0, 0, 0);
        cameraPlayerParent.AddComponent(typeof(PlayerCamera));

        GameObject cameraGO = new GameObject();
        cameraGO.name = "CameraPlayer";
        cameraGO.AddComponent(typeof(Camera));
        cameraGO.transform.SetParent(cameraPlayerParent.transform);
        cameraGO.GetComponent<Camera>().depth = -2;

        playerCamera = cameraPlayerParent.GetComponent<PlayerCamera>();

        // The mark is the ghost's second child, so a ghost must have at least two children;
        // GetChild throws for an index that does not exist.
        if (ghost && ghost.transform.GetChild(1))
        {
            PlayerMark mark = ghost.transform.GetChild(1).GetComponent<PlayerMark>();
            mark.camPlayer = playerCamera.gameObject;
            playerCamera.playerMark = mark;
        }

        // The camera gets the same array object as carScripts, so this call has to come after
        // carScripts is filled.
        playerCamera.cars = carScripts; 
        // Clearing first keeps repeated setups from stacking handlers that point at earlier
        // cameras. RemoveAllListeners clears only listeners added from code.
        GameManager.Instance.guiElements.singleRaceView.buttonThirPersonCamera.GetComponent<Button>().onClick.RemoveAllListeners();
        GameManager.Instance.guiElements.singleRaceView.buttonThirPersonCamera.GetComponent<Button>().onClick.AddListener(() =>
        {

            cameraPlayerParent.GetComponent<PlayerCamera>().SwitchModeButtonPressed();
        });
    }
    
    private void GreenLight()
    {
        // All lap timers share one unscaled start instant taken before the loop.
        float startTime = Time.unscaledTime;
        GameManager.Instance.finishGrid.Clear();
        GameManager.Instance.pauseManager.canPause = true;
        GameManager.Instance.pauseManager.isPaused = false;
        foreach (CarBehavior behavior in carScripts)
        {
            behavior.StartCalculations();
            behavior.canDrive = true;
            behavior.lapStartTime = startTime;
            // The human records a ghost. In SingleRace each AI's car and paint are appended to the
            // opponent lists, which InitGrid reads from index 0. This code only appends, so later
            // setups keep reusing the first recorded lineup.
            if (behavior.AI == false)
                behavior.canRecordGhost = true;
            else
            {
                if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
                {
                    GameManager.Instance.previousOpponents.Add((string) behavior.carId);
                    GameManager.Instance.previousOpponentsPaints.Add((string) behavior.paintId);
                }

                if (behavior.followGhost)
                {
                    behavior.StartAIGhost();
                }
            }
        }

        // Tutorial scenes may contain a ghost, but it is not started there.
        if (ghost && GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
        {
            ghost.StartGhost();
        }

        // Fuel is spent in every mode except Demo, Tutorial and Simulation, and the count before
        // spending is kept in lastFuelCount.
        if (GameManager.Instance.currentGameMode != GameManager.GameMode.Demo &&
            GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial &&
            GameManager.Instance.currentGameMode != GameManager.GameMode.Simulation)
        {
            GameManager.Instance.guiElements.inGameView.pauseButtonAnimator.DoFadeIn();
            if (GameManager.Instance.guiElements.inGameView.changeCameraButtonAnimator != null)
            {
                GameManager.Instance.guiElements.inGameView.changeCameraButtonAnimator.DoFadeIn();
            }

            GameManager.Instance.lastFuelCount = ObscuredPrefs.GetInt("user_fuel");
            FuelManager.Instance.ConsumeFuel();
        }

        // The challenge ID stays stored until PlayerFinished clears it, so a leftover value marks
        // a challenge that started but did not finish.
        if (GameManager.Instance.currentGameMode == GameManager.GameMode.Challenge)
            ObscuredPrefs.SetString("user_lastChallengeId", (string) GameManager.Instance.currentLocalChallenge.idChallenge);

        if (GameManager.Instance.currentGameMode == GameManager.GameMode.Challenge && obstacleHandler != null)
        {
            obstacleHandler.InitObstacles();
        }
    }

    private void OnDrawGizmos()
    {
        // Editor aid that draws a translucent green sphere at each of the first racers start
        // positions, skipped in Simulation. Mathf.Clamp(racers, 1, racers) is at least 1, so even
        // racers 0 draws index 0. The null check skips positions that RemovePositions destroyed.
        if (GameManager.Instance != null && GameManager.Instance.currentGameMode == GameManager.GameMode.Simulation)
            return;
        Gizmos.color = new Color(0f, 1f, 0f, 0.2f);
        for (int i = 0; i < Mathf.Clamp(racers, 1, racers); i++)
        {
            if (startPositions[i] != null)
                Gizmos.DrawWireSphere(startPositions[i].transform.position, 1f);
        }
    }

    private void Countdown()
    {
        // Called once a second by the repeat set up in BeginRace. Each call advances startCount
        // one step and swaps the visible number.
        switch (startCount)
        {
            case 0:
                // On the first tick the camera choice becomes final: a deactivated player camera
                // is destroyed, while a third-person one takes over and the chase camera is
                // destroyed.
                if (GameManager.Instance.thirdPersonCameraEnabled == true && playerCamera != null)
                {
                    if (playerCamera.playerCameraMode == PlayerCamera.PlayerCameraMode.Deactive)
                    {
                        Destroy(playerCamera.gameObject);
                    }
                    else if (playerCamera.playerCameraMode == PlayerCamera.PlayerCameraMode.ThirdPerson)
                    {
                        if (chaseCameraGO)
                        {
                            Destroy(chaseCameraGO);
                        }
                    }
                }
                startCount = 1;
                // The player mark stays for 3 s; ActivatePlayerMark does nothing outside
                // SingleRace.
                ActivatePlayerMark(3f);
                GameManager.Instance.guiElements.inGameView.animCount_getReady.DoFadeOut();
                GameManager.Instance.guiElements.inGameView.animCount_3.DoFadeIn();
                AkSoundEngine.PostEvent("start_numbers", GameManager.Instance.gameObject);
                break;
            case 1:
                startCount = 2;
                GameManager.Instance.guiElements.inGameView.animCount_3.DoFadeOut();
                GameManager.Instance.guiElements.inGameView.animCount_2.DoFadeIn();
                AkSoundEngine.PostEvent("start_numbers", GameManager.Instance.gameObject);
                break;
            case 2:
                startCount = 3;
                GameManager.Instance.guiElements.inGameView.animCount_2.DoFadeOut();
                GameManager.Instance.guiElements.inGameView.animCount_1.DoFadeIn();
                AkSoundEngine.PostEvent("start_numbers", GameManager.Instance.gameObject);
                break;
            case 3:
                startCount = 4;
                // GreenLight runs on the same tick that shows "go".
                GreenLight();
                GameManager.Instance.guiElements.inGameView.animCount_1.DoFadeOut();
                GameManager.Instance.guiElements.inGameView.animCount_go.DoFadeIn();
                AkSoundEngine.PostEvent("start_go", GameManager.Instance.gameObject);
                break;
            case 4:
                startCount = 5;
                GameManager.Instance.guiElements.inGameView.animCount_go.DoFadeOut();
                // Stops the repeat after "go" has been on screen for one tick.
                CancelInvoke("Countdown");
                break;
        }
    }

    private void ActivatePlayerMark(float duration)
    {
        // Shows an orange "YOU" marker with the player's avatar above each human car in
        // SingleRace, and schedules its fade-out after duration seconds of scaled time.
        if (GameManager.Instance.currentGameMode != GameManager.GameMode.SingleRace)
            return;
        foreach (CarBehavior behavior in carScripts)
        {
            if (behavior.AI == false)
            {
                behavior.playerMark.FadeIn();
                behavior.playerMark.heightFromCar = 3.5f;
                behavior.playerMark.SetColor(new Color(1f, 0.66f, 0f, 1f));
                behavior.playerMark.SetText("YOU");
                AvatarManager.Instance.GetPlayerAvatar(behavior.playerMark);
                Invoke("DeactivatePlayerMark", duration);
            }
        }
    }

    private void DeactivatePlayerMark()
    {
        foreach (CarBehavior behavior in carScripts)
        {
            if (behavior.AI == false)
                behavior.playerMark.FadeOut();
        }

        // One call fades every human car's mark, so any further pending calls are cancelled.
        CancelInvoke("DeactivatePlayerMark");
    }

    private PlayerMark GetPlayerMark()
    {
        foreach (CarBehavior behavior in carScripts)
        {
            if (behavior.AI == false)
            {
                return behavior.playerMark;
            }
        }

        return null;
    }

    private void RemovePositions()
    {
        // Index 0 is kept for the single car. Destroyed entries stay in the array and compare
        // equal to null afterwards.
        for (int i = 0; i < startPositions.Length; i++)
        {
            if (i > 0)
                Destroy(startPositions[i]);
        }
    }

    private void VerifyFinishStage()
    {
        // With no selected track nothing happens. A one-lap track loses its FinishStage child,
        // which must exist in that case.
        if (!GameManager.Instance.selectedTrack)
        {
            return;
        }

        if ((int) GameManager.Instance.selectedTrack.trackLaps == 1)
            Destroy(transform.Find("FinishStage").gameObject);
    }

    public void PlayerFinished(float time, string ghostData, int arrivePosition)
    {
        // Receives the finish time, the recorded ghost data and the finishing place. Times are
        // rounded to three decimals with decimal banker's rounding, so 65.4325 becomes 65.432. A
        // time below the track minimum goes to InvalidTimeHandler and skips every reward. Valid
        // times are stored per mode, and every mode except Tutorial schedules a login 1 s later.
        GameManager.Instance.guiElements.singleRaceView.racesToday++;
        time = (float) Math.Round((decimal) time, 3);
        // Sampling stops here so performanceAverage covers the race itself.
        CancelInvoke("CheckGamePerformance");
        GameManager.Instance.Log("Average device performance of this race was " + GameManager.Instance.performanceAverage +
                                 ".");
        ObscuredPrefs.SetFloat("log_performanceValue", GameManager.Instance.performanceAverage);
        if (time < (float) GameManager.Instance.selectedTrack.minimumValidTime)
        {
            GameManager.Instance.Log("Invalid time detected, most probably because of cheating.");
            StartCoroutine(InvalidTimeHandler(time));
            return;
        }

        // lastRaceRecord starts at 0 and becomes 1 only on a new SingleRace best.
        GameManager.Instance.lastRacePos = arrivePosition;
        GameManager.Instance.lastRaceRecord = 0;
        GameManager.Instance.lastRaceTime = time;
        if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
        {
            float trackPreviousTime =
                ObscuredPrefs.GetFloat("trk_" + (string) GameManager.Instance.selectedTrack.trackID + "_time");
            bool hasStoredGhost = false;
            if (!string.IsNullOrEmpty(
                ObscuredPrefs.GetString("ghost_" + (string) GameManager.Instance.selectedTrack.trackID)))
                hasStoredGhost = true;

            // A stored time under 1 counts as no time yet. On a first finish trackPreviousTime is
            // 0, so the record check below is false: the time is saved, but the run does not count
            // as a record.
            if (trackPreviousTime < 1f)
            {
                GameManager.Instance.Log("Time saved for the first time in this track.");
                ObscuredPrefs.SetFloat("trk_" + (string) GameManager.Instance.selectedTrack.trackID + "_time", time);
                ObscuredPrefs.SetInt("trk_" + (string) GameManager.Instance.selectedTrack.trackID + "_update", 1);
            }

            // A ghost is stored whenever none exists yet, even when the run is not a record.
            if (!hasStoredGhost)
            {
                GameManager.Instance.Log("Ghost saved for the first time in this track.");
                ObscuredPrefs.SetString("ghost_" + (string) GameManager.Instance.selectedTrack.trackID, ghostData);
            }

            ObscuredBool recordSaved = false;
            // A faster run replaces both the time and the ghost and sets the track's update flag.
            if (time < trackPreviousTime)
            {
                GameManager.Instance.Log("New track record! Time and ghost saved.");
                ObscuredPrefs.SetFloat("trk_" + (string) GameManager.Instance.selectedTrack.trackID + "_time", time);
                ObscuredPrefs.SetString("ghost_" + (string) GameManager.Instance.selectedTrack.trackID, ghostData);
                ObscuredPrefs.SetInt("trk_" + (string) GameManager.Instance.selectedTrack.trackID + "_update", 1);
                recordSaved = true;
                GameManager.Instance.lastRaceRecord = 1;
            }

            LogManager.Instance.SaveHighestTrack();

            Thread.Sleep(100);

            ObscuredPrefs.SetInt("log_totalRacesSingle", ObscuredPrefs.GetInt("log_totalRacesSingle") + 1);
            ObscuredPrefs.SetInt("log_totalPlays", ObscuredPrefs.GetInt("log_totalPlays") + 1);

            // Stars are read again before this result is applied. The energy bonus therefore needs
            // a win, a record, and stars already earned on this track in earlier races.
            trackStars = ObscuredPrefs.GetInt("trk_" + (string) GameManager.Instance.selectedTrack.trackID + "_stars");
            if (arrivePosition == 1 && trackStars > 0 && recordSaved)
            {
                GameManager.Instance.guiElements.singleRaceView.newRecord = true;
                ObscuredPrefs.SetInt("user_energy", ObscuredPrefs.GetInt("user_energy") + 1);
                ObscuredPrefs.SetInt("log_energyAbsolute", ObscuredPrefs.GetInt("log_energyAbsolute") + 1);
            }

            GameManager.Instance.guiElements.singleRaceView.previousStars = trackStars;
            // Places 1, 2 and 3 earn 3, 2 and 1 stars, and any other place earns 0. Stored stars
            // only rise: with 2 stored and a third place, the track keeps 2 while this race shows
            // 1.
            int starsObtained = 0;
            switch (arrivePosition)
            {
                case 1:
                    starsObtained = 3;
                    break;
                case 2:
                    starsObtained = 2;
                    break;
                case 3:
                    starsObtained = 1;
                    break;
            }

            if (starsObtained > trackStars)
                ObscuredPrefs.SetInt("trk_" + (string) GameManager.Instance.selectedTrack.trackID + "_stars",
                    starsObtained);
            GameManager.Instance.guiElements.singleRaceView.currentStars = starsObtained;

            ObscuredInt coinsAdded = 0;

            ObscuredInt expBefore = ObscuredPrefs.GetInt("user_exp");
            ObscuredInt startingExp = GameManager.Instance.GetCurrentLevelExperience();
            ObscuredBool levelUp = false;

            // The star count sets the experience factor (0.5, 0.7, 0.9 or 1.3), the scenery prize
            // and the performance value. Only a win also adds to the count of races won.
            switch (starsObtained)
            {
                case 0:
                    levelUp = GameManager.Instance.AddExperience(0.5f);
                    coinsAdded = 0;
                    GameManager.Instance.UpdatePlayerPerformance(0);
                    break;
                case 1:
                    levelUp = GameManager.Instance.AddExperience(0.7f);
                    coinsAdded = GameManager.Instance.selectedScenery.sceneryThirdPrize;
                    GameManager.Instance.UpdatePlayerPerformance(0.3f);
                    break;
                case 2:
                    levelUp = GameManager.Instance.AddExperience(0.9f);
                    coinsAdded = GameManager.Instance.selectedScenery.scenerySecondPrize;
                    GameManager.Instance.UpdatePlayerPerformance(0.6f);
                    break;
                case 3:
                    levelUp = GameManager.Instance.AddExperience(1.3f);
                    coinsAdded = GameManager.Instance.selectedScenery.sceneryFirstPrize;
                    ObscuredPrefs.SetInt("user_wonRaces", ObscuredPrefs.GetInt("user_wonRaces") + 1);
                    GameManager.Instance.UpdatePlayerPerformance(1f);
                    break;
            }

            if (coinsAdded > 0)
            {
                ObscuredPrefs.SetInt("user_coins",
                    ObscuredPrefs.GetInt("user_coins") + (int) coinsAdded);
                ObscuredPrefs.SetInt("log_coinsAbsolute",
                    ObscuredPrefs.GetInt("log_coinsAbsolute") + (int) coinsAdded);
            }

            GameManager.Instance.guiElements.singleRaceView.coinsWon = coinsAdded;

            GameManager.Instance.guiElements.singleRaceView.didLevelUp = levelUp;
            GameManager.Instance.guiElements.singleRaceView.startingExp = startingExp;
            // Experience gained is the stored total after AddExperience minus the total before it.
            GameManager.Instance.guiElements.singleRaceView.expGained =
                ObscuredPrefs.GetInt("user_exp") - expBefore;
            // Recounts the stars of the selected scenery over its tracks, then sets user_stars to
            // the sum over all sceneries; the next InitGrid uses user_stars to pick the difficulty
            // row. For example, tracks at 3, 2 and 0 stars store 5 for their scenery.
            int scenStars = 0;
            int totStars = 0;
            foreach (ITEMTrack trackClass in GameManager.Instance.availableTracks)
            {
                int stars = ObscuredPrefs.GetInt("trk_" + (string) trackClass.trackID + "_stars");
                totStars += stars;
                if (trackClass.sceneryID == GameManager.Instance.selectedScenery.sceneryID)
                    scenStars += stars;
            }

            ObscuredPrefs.SetInt("scn_" + (string) GameManager.Instance.selectedScenery.sceneryID + "_stars", scenStars);
            int userStars = 0;
            foreach (ITEMScenery sceneryClass in GameManager.Instance.availableSceneries)
                userStars += ObscuredPrefs.GetInt("scn_" + (string) sceneryClass.sceneryID + "_stars");
            ObscuredPrefs.SetInt("user_stars", userStars);

            // The in-game view closes after 1 s of scaled time while the finish screen opens after
            // 1 s of real time. The score upload runs on BackendManager, so it does not depend on
            // this object.
            Invoke("CloseInGameView", 1f);


            StartCoroutine(OpenFinishScreen(time));

            BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_SendScore(GameManager.Instance.selectedTrack.trackID,
                time, ghostData));

            GoogleAnalyticsV4.instance.LogEvent("Game Single", "Position " + arrivePosition,
                GameManager.Instance.selectedTrack.trackID, 0);
        }
        else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Challenge)
        {
            // The challenge keeps the player's time, adds experience at factor 0.7 and bumps the
            // race counters.
            GameManager.Instance.currentLocalChallenge.timePlayer = time;
            ObscuredPrefs.SetInt("log_totalRacesChallenge", ObscuredPrefs.GetInt("log_totalRacesChallenge") + 1);
            ObscuredPrefs.SetInt("log_totalPlays", ObscuredPrefs.GetInt("log_totalPlays") + 1);


            ObscuredInt expBefore = ObscuredPrefs.GetInt("user_exp");
            ObscuredInt startingExp = GameManager.Instance.GetCurrentLevelExperience();
            ObscuredBool levelUp = GameManager.Instance.AddExperience(0.7f);
            GameManager.Instance.guiElements.singleRaceView.didLevelUp = levelUp;
            GameManager.Instance.guiElements.singleRaceView.startingExp = startingExp;
            GameManager.Instance.guiElements.singleRaceView.expGained =
                ObscuredPrefs.GetInt("user_exp") - expBefore;

            Invoke("CloseInGameView", 1f);

            StartCoroutine(OpenFinishScreen(time));
            // Clearing the ID that GreenLight stored marks the challenge as finished.
            ObscuredPrefs.SetString("user_lastChallengeId", string.Empty);

            // This upload runs as a coroutine on this object, so StopAllCoroutines in OnDestroy
            // also stops it.
            StartCoroutine(BackendManager.Instance.NET_UpdateChallenge(time, ghostData, null));

            FacebookManager.Instance.LogChallengeRace();
        }
        else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
        {
            // weekData maps each track ID to a table with the string fields time, lastTime and
            // ghost. previousRaces counts the tracks that already had a time over 1 before this
            // run.
            int previousRaces = 0;
            Hashtable weekData = (Hashtable) JSON.JsonDecode(ObscuredPrefs.GetString("tour_weekData"));
            foreach (DictionaryEntry item in weekData)
            {
                Hashtable track = (Hashtable) item.Value;
                if (float.Parse((string) track["time"]) > 1f)
                    previousRaces++;
            }

            if (previousRaces == 0)
            {
                GoogleAnalyticsV4.instance.LogEvent("Game Tournament", "Joined",
                    GameManager.Instance.guiElements.tournamentView.currentTournament.id.ToString(), 0);
            }

            
            // The timestamp is taken once and used for both the daily and the weekly score stamps.
            ObscuredInt nowTimestamp = TimeManager.Instance.GetTimestamp();
            ObscuredPrefs.SetInt("log_totalRacesTour", ObscuredPrefs.GetInt("log_totalRacesTour") + 1);
            ObscuredPrefs.SetInt("log_totalPlays", ObscuredPrefs.GetInt("log_totalPlays") + 1);

            ObscuredInt expBefore = ObscuredPrefs.GetInt("user_exp");
            ObscuredInt startingExp = GameManager.Instance.GetCurrentLevelExperience();
            ObscuredBool levelUp = false;

            UpdateTourKMs(nowTimestamp);
            bool itsNewRecord = false;
            float totTime = 0f;
            // For the track just raced, lastTime always takes this run. time and ghost take it
            // only when it is faster or when no time was set yet (0).
            foreach (DictionaryEntry track in weekData)
            {
                Hashtable table = (Hashtable) track.Value;
                if (track.Key.ToString() == GameManager.Instance.selectedTrack.trackID.ToString())
                {
                    float prevTime = float.Parse((string) table["time"]);
                    table["lastTime"] = time.ToString("F3");
                    if (time < prevTime || prevTime == 0f)
                    {
                        GameManager.Instance.Log("New tournament record on track " +
                                                 (string) GameManager.Instance.selectedTrack.trackID + " -> " +
                                                 GameManager.Instance.ConvertSecondsToTime(time) + ".");
                        table["time"] = time.ToString("F3");
                        table["ghost"] = ghostData.ToString();
                        itsNewRecord = true;
                    }
                }

                totTime += float.Parse((string) table["time"]);
            }

            // weekData is saved back even without a record, because lastTime has changed.
            ObscuredPrefs.SetString("tour_weekData", JSON.JsonEncode(weekData));

            // A record earns experience at factor 0.7 and full performance; otherwise both are
            // 0.5.
            if (itsNewRecord)
            {
                levelUp = GameManager.Instance.AddExperience(0.7f);

                // The week score exists only once every track has a positive time. Times of 60, 0
                // and 70 give 0 and leave the timestamp alone; 60, 65 and 70 give 195.
                float tournamentScore = 0;
                foreach (DictionaryEntry track in weekData)
                {
                    Hashtable table = (Hashtable) track.Value;
                    float trackTime = float.Parse((string) table["time"]);
                    if (trackTime > 0)
                        tournamentScore += trackTime;
                    else
                    {
                        tournamentScore = 0;
                        break;
                    }
                }

                if (tournamentScore > 0)
                {
                    // A zero weekly timestamp means this is the first complete week score, which
                    // is counted once in the join log.
                    if (ObscuredPrefs.GetInt("tour_weekScoreTimestamp") == 0)
                        ObscuredPrefs.SetInt("log_tourJoinWeek", ObscuredPrefs.GetInt("log_tourJoinWeek") + 1);
                    ObscuredPrefs.SetInt("tour_weekScoreTimestamp", nowTimestamp);
                }

                GameManager.Instance.UpdatePlayerPerformance(1f);
            }
            else
            {
                levelUp = GameManager.Instance.AddExperience(0.5f);
                GameManager.Instance.UpdatePlayerPerformance(0.5f);
            }

            GameManager.Instance.guiElements.singleRaceView.didLevelUp = levelUp;
            GameManager.Instance.guiElements.singleRaceView.startingExp = startingExp;
            GameManager.Instance.guiElements.singleRaceView.expGained =
                ObscuredPrefs.GetInt("user_exp") - expBefore;
            GameManager.Instance.guiElements.singleRaceView.tourTimes[GameManager.Instance.guiElements.singleRaceView.tourIndex] =
                time;
            GameManager.Instance.guiElements.bottomBar.Refresh();
            GameManager.Instance.RefreshCoins();
            GameManager.Instance.RefreshCash();
            Invoke("CloseInGameView", 1f);
            StartCoroutine(OpenFinishScreen(time));

            // totalTimes counts tracks with a time after this run. Going from two tracks to three
            // means this run completed the set.
            int totalTimes = 0;
            foreach (DictionaryEntry track in weekData)
            {
                Hashtable table = (Hashtable) track.Value;
                if (float.Parse((string) table["time"]) > 1f)
                    totalTimes++;
            }

            GoogleAnalyticsV4.instance.LogEvent("Game Tournament", "End " + totalTimes,
                GameManager.Instance.guiElements.tournamentView.currentTournament.id.ToString(), 0);
            if (totalTimes == 3 && previousRaces == 2)
            {
                GoogleAnalyticsV4.instance.LogEvent("Game Tournament", "Completed",
                    GameManager.Instance.guiElements.tournamentView.currentTournament.id.ToString(), 0);
            }

            FacebookManager.Instance.LogTournamentRace();
        }
        else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tutorial)
        {
            // Finishing within tutorialTime continues the tutorial, otherwise it is repeated, each
            // after 1 s. The log is sent here because CloseInGameView is not invoked in this mode.
            if (time <= GameManager.Instance.tutorialTime)
                Invoke("ContinueTutorial", 1f);
            else
                Invoke("RepeatTutorial", 1f);
            SendLog();
        }

        if (GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
            Invoke("LaunchLogin", 1f);
    }

    private IEnumerator InvalidTimeHandler(float time)
    {
        // Flags the player in the log prefs and sends the log right away.
        ObscuredPrefs.SetInt("log_cheater", 1);
        LogManager.Instance.SendLog(true);

        // Waits 5 s of real time, so the wait is not affected by timeScale.
        yield return new WaitForSecondsRealtime(5);
        GameObject[] crashList = new GameObject[0];
        GameObject crasher = crashList[100000];
        Application.Quit();
    }

    private void LaunchLogin()
    {
        // Allows the next login to overwrite saved data, then runs the login on BackendManager so
        // it outlives this object's coroutines.
        BackendManager.Instance.overwriteSaveData = true;
        BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Login(false));
    }

    private IEnumerator OpenFinishScreen(float time)
    {
        // Waits 1 s of real time, switches the race view to finish mode and shows it; player
        // placement is set up only in SingleRace.
        yield return new WaitForSecondsRealtime(1f);
        GameManager.Instance.guiElements.singleRaceView.viewMode = GUIScreenRace.ViewMode.Finish;
        GameManager.Instance.guiElements.singleRaceView.FadeIn();
        if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
        {
            GameManager.Instance.guiElements.singleRaceView.SetupPlayerPlacement(time);
        }
    }

    private void ContinueTutorial()
    {
        // Hides the race HUD and shows the tutorial-won page. Closing it leads 0.3 s later to
        // ShowSlotTutorial, which ends by opening the shop in tutorial mode.
        GameManager.Instance.guiElements.inGameView.FadeOut();
        GameManager.Instance.guiElements.inGameView.animCount_finish.DoFadeOut();
        GameManager.Instance.guiElements.infoView.AddPageTextImage(
            LanguageManager.Instance.GetLocalizedString("pr_tut_intro_7"),
            LanguageManager.Instance.GetLocalizedString("pr_tut_intro_8"),
            GameManager.Instance.tutorialWon, LanguageManager.Instance.GetLocalizedString("ok"));

        GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Mechanic, () =>
        {
            Invoke("ShowSlotTutorial", 0.3f);
        });
    }

    private void RepeatTutorial()
    {
        // Shows the failure page; on close, GameManager starts the coroutine named
        // RestartTutorialRace by string, so that method must exist on GameManager.
        GameManager.Instance.guiElements.inGameView.FadeOut();
        GameManager.Instance.guiElements.inGameView.animCount_finish.DoFadeOut();
        GameManager.Instance.guiElements.infoView.AddPageTextImage(
            LanguageManager.Instance.GetLocalizedString("pr_tut_intro_fail"), string.Empty, null, LanguageManager.Instance.GetLocalizedString("ok"));

        GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Mechanic, () =>
        {
            
            GameManager.Instance.StartCoroutine("RestartTutorialRace");
        });
    }

    private void ShowSlotTutorial()
    {
        GameManager.Instance.guiElements.infoView.AddPageTextImage(
            LanguageManager.Instance.GetLocalizedString("pr_tut_intro_9"),
            string.Empty, GameManager.Instance.tutorialSlot, LanguageManager.Instance.GetLocalizedString("ok"));

        GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Manager, () =>
        {
            GameManager.Instance.guiElements.shopView.FadeInTutorialMode();
        });
    }

    public void UpdateTourKMs(ObscuredInt timestamp)
    {
        // Adds the last run's kilometres to the daily score and stamps it. A zero stamp means this
        // is the first daily score, which is counted once in the join log.
        if (ObscuredPrefs.GetInt("tour_dayScoreTimestamp") == 0)
            ObscuredPrefs.SetInt("log_tourJoinDay", ObscuredPrefs.GetInt("log_tourJoinDay") + 1);
        ObscuredPrefs.SetFloat("tour_dayScore",
            ObscuredPrefs.GetFloat("tour_dayScore") + ObscuredPrefs.GetFloat("user_lastKms"));
        ObscuredPrefs.SetInt("tour_dayScoreTimestamp", timestamp);
    }

    public void StopObstacles()
    {
        // Does nothing outside Challenge, because only that mode adds an obstacle handler.
        if(obstacleHandler != null)
            obstacleHandler.DissolveObstacles();
    }

    private void CheckGamePerformance()
    {
        // Compares the last frame's unscaled duration with 1/60 s, capped at 1: a 1/120 s frame
        // gives 0.5, and 1/60 s or slower gives 1. The average moves halfway toward each sample,
        // so 0.8 with a sample of 1 becomes 0.9. Any average under 0.001, including the -1 set in
        // BeginRace, is replaced by the sample.
        float performance = Mathf.Clamp01(Time.unscaledDeltaTime / (1f / 60f));
        if (GameManager.Instance.performanceAverage < 0.001f)
        {
            GameManager.Instance.performanceAverage = performance;
        }
        else
        {
            GameManager.Instance.performanceAverage += performance;
            GameManager.Instance.performanceAverage /= 2;
        }
    }
    
    private void CloseInGameView()
    {
        // Hides the in-game view and the finish banner, then sends the log.
        GameManager.Instance.guiElements.inGameView.FadeOut();
        GameManager.Instance.guiElements.inGameView.animCount_finish.DoFadeOut();

        SendLog();
    }

    private void SendLog()
    {
        LogManager.Instance.SendLog(true);
    }

    private void OnDestroy()
    {
        // Stops the performance sampling and every coroutine started on this object; coroutines
        // started on BackendManager keep running.
        CancelInvoke("CheckGamePerformance");
        StopAllCoroutines();
    }
}
