/*
 * Drives one race car, either the human player or an AI opponent, by turning a Rigidbody toward a
 * pivot object kept by CarPivot and pushing it forward while gas is on. Init wires up child
 * objects, stats and HUD, Start creates the AI look-ahead pivot and tints the dust particles, and
 * StartCalculations schedules the repeating surface check, pivot refresh, SlowUpdate and HUD
 * timer. Update decides gas and FixedUpdate turns the temp* values that CheckSurface rebuilds into
 * forces, calling GetSplinePercent every few steps to advance track progress. For AI cars,
 * AIPivotRoutine turns progress into look-ahead angles and a catch-up value, AIcheat, that scales
 * the temp* values. Trigger entries count laps and, on the final crossing, hand the car to a
 * scripted glide into a finish slot and report the result.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using UnityEngine;

public class CarBehavior : MonoBehaviour {
    /// <summary>
    /// A car whose leader is in None moves to Overtake and the second strafe lane, and one whose
    /// leader is in Overtake drops back to None and the first lane, so a line of following cars
    /// alternates lanes (see SlowUpdate).
    /// </summary>
    [HideInInspector]
    public enum OvertakeStatus { None = 0, Overtake = 1, Obstacle = 2 };
    /// <summary>
    /// Assigned in AIPivotRoutine: GHOST while following a recorded ghost, GO while AIcheat is
    /// positive, STOP otherwise.
    /// </summary>
    private enum AIstatus { GO, STOP, GHOST };
    //TEMPS
    private ObscuredFloat tempTopSpeed;
    /// <summary>
    /// Running forward push: FixedUpdate adds tempTopAccel each step while gas is on, subtracts 1.5
    /// otherwise, and clamps it to 0..pushForce. Collisions divide it down.
    /// </summary>
    private ObscuredFloat tempAccel;
    /// <summary>
    /// tempTopAccel, tempTopGrip, tempTopSpeed and tempTopSuspensions are rebuilt from the top*
    /// values by SetTempPerformanceValues at the start of each CheckSurface, then cut by the
    /// surface the raycast hits.
    /// </summary>
    private ObscuredFloat tempTopAccel;
    private ObscuredFloat tempTopGrip;
    private ObscuredFloat tempTopSuspensions;
    private ObscuredFloat tempDrift;
    /// <summary>
    /// Steering input: the pivot's lateral offset in car space times min(speed,1) times topSteer,
    /// so a stopped car produces no turn.
    /// </summary>
    private ObscuredFloat tempSteer;
    //AUDIO
    [Header("Audio")]
    public AnimationCurve rpmAtSpeed;
    /// <summary>
    /// dopplerDistance is the change in distance to the listener point between two
    /// EvaluateDopplerEffect calls, positive while the car moves away.
    /// </summary>
    private float dopplerDistance, newDistance, prevDopplerDistance;
    /// <summary>
    /// impactTimer counts down once per SlowUpdate. An impact sound is only posted at zero and then
    /// resets it to impactWait, so repeat hits within about 25 SlowUpdates stay silent.
    /// </summary>
    private int impactTimer = 0, impactWait = 25;
    private GameObject wwiseListener;
    //GRAPHICS
    private ChaseCamera cam;
    private Camera cameraComponent;
    private PlayerCamera playerCamera;
    [HideInInspector]
    public Vector3 screenRefPoint;
    //AI
    [Header("AI Pivot Distance")]
    private ObscuredFloat AIPivotNear = 42f;
    /// <summary>
    /// The near AI pivot sits AIPivotNear plus speed/10 ahead of the car along the track, in the
    /// same units as trackLength. The far point sits AIPivotFar beyond the near one.
    /// </summary>
    private ObscuredFloat AIPivotFar = 34f;
    /// <summary>
    /// x holds an angle in degrees and y a height difference, filled by AIPivotRoutine for the near
    /// (AIshift) and far (AIshiftFar) points.
    /// </summary>
    private ObscuredVector2 AIshift, AIshiftFar;
    /// <summary>
    /// movementForceAI multiplies the whole grounded force of AI cars and is kept at 1 for the
    /// player.
    /// </summary>
    private ObscuredFloat playerDistance, movementForceAI;
    [Header("AI Settings")]
    private ObscuredFloat speedNear = 49f;
    /// <summary>
    /// Update lifts an AI car's gas when it is too fast (or the near pivot is more than 18 units
    /// below it) and the angle to that pivot is too sharp. Init raises the speed and angle limits
    /// by statAverage/1.6.
    /// </summary>
    private ObscuredFloat angleNear = 38f;
    private ObscuredFloat heightNear = -18f;

    /// <summary>
    /// Same thresholds for the far point. They are tested separately, so either one alone can lift
    /// the gas.
    /// </summary>
    private ObscuredFloat speedFar = 53f;
    private ObscuredFloat angleFar = 29f;
    private ObscuredFloat heightFar = -23f;
    [Header("AI")]
    public ObscuredBool printDebug = false;
    /// <summary>
    /// Makes SetTempPerformanceValues use AImultiplier as AIcheat directly, skips the linecast
    /// snap-back in SlowUpdate, and sends the car back to Position_0 at EndLine after its final lap
    /// instead of finishing.
    /// </summary>
    public ObscuredBool recorderAI = false;
    /// <summary>
    /// Chooses the lower set of catch-up offsets in AIPivotRoutine, so the car settles closer to or
    /// behind the player.
    /// </summary>
    public ObscuredBool hasMalus = false;
    public ObscuredFloat AImultiplier = 1f;
    /// <summary>
    /// Each unit of helpValue lowers AIcheat by 0.04 before difficultyMain is added.
    /// </summary>
    public ObscuredFloat helpValue = 0f;
    [HideInInspector]
    public ObscuredInt AInumber = 0;
    [HideInInspector]
    public ObscuredFloat AIcheat = 0f;
    [HideInInspector]
    public ObscuredBool AI, isDemoAI;
    [HideInInspector]
    public ObscuredBool
                    isSlowedDown = false,
                   followGhost = false,
                 overtaking = false, drifting = false, canDrive = false, gas = false;

    /// <summary>
    /// Set by DoForcedBrake for 0.2 seconds, during which Update keeps an AI car's gas off.
    /// </summary>
    private ObscuredBool forcedBrake = false;
    /// <summary>
    /// Mean of the five car stats, computed in Init.
    /// </summary>
    private ObscuredFloat statAverage = 1f;
    //GHOST
    [HideInInspector]
    public float[] ghostToFollowPos;
    /// <summary>
    /// Index into ghostToFollowPos, advanced by UpdateAIGhost and read by AIPivotRoutine.
    /// </summary>
    private ObscuredInt ghostIndex;
    /// <summary>
    /// Nearest car or obstacle ahead as chosen by SlowUpdate. At most one of the two is non-null
    /// after a scan.
    /// </summary>
    private CarBehavior previousCar;
    private CarObstacle previousObstacle;
    [HideInInspector]
    public OvertakeStatus overtakeStatus;
    private AIstatus aiStatus;
    /// <summary>
    /// Kept as a field so OnDrawGizmos can draw the last surface ray.
    /// </summary>
    private Ray ray;
    private RaycastHit hit;
    /// <summary>
    /// Rebuilt from zero every FixedUpdate and applied once per step.
    /// </summary>
    private Vector3 movementForce = Vector3.zero, torqueForce = Vector3.zero, movementDelta = Vector3.zero;
    //PHYSICS
    [Header("Physics")]
    public LayerMask rayMask;
    private Rigidbody myRigidbody;
    /// <summary>
    /// prevPosition is where SlowUpdate last saw the car, for its linecast. finishDelta is the
    /// finish glide velocity captured at the line.
    /// </summary>
    private Vector3 prevPosition, finishDelta, VY;
    private Quaternion finishRotation;
    private Transform finishTarget;
    /// <summary>
    /// Extra drag that builds while the car coasts slowly without gas (0.175 per step, capped at
    /// 150) and drops to 0 on gas or on impacts. Start sets it to 150, so a standing car without
    /// gas is held in place.
    /// </summary>
    private ObscuredFloat additiveDrag, prevSpeed, distanceToFinishTarget, prevDistance;
    private ObscuredFloat topSteer = 1.6f;
    /// <summary>
    /// Replaced in Init by the Rigidbody's own drag, which FixedUpdate restores whenever gas is on.
    /// </summary>
    private ObscuredFloat topDrag = 0.2f;
    private ObscuredFloat drift = 10f;
    /// <summary>
    /// Upper bound for tempAccel, so the forward force never exceeds pushForce + 5 before the
    /// lateral terms are added.
    /// </summary>
    private ObscuredFloat pushForce = 50f;
    /// <summary>
    /// Downward forces per step: the smaller one while grounded and the larger while airborne, so
    /// jumps come down fast.
    /// </summary>
    private ObscuredFloat gravityGrounded = 40f, gravityJumping = 120f;
    /// <summary>
    /// Normalised remaining distance in FinishAnimation, starting at infinity so the first sample
    /// always replaces it. After that it only decreases.
    /// </summary>
    private ObscuredFloat targetDistance = Mathf.Infinity;
    /// <summary>
    /// justStarted stays true until the first track waypoint and blocks the overtake scan in
    /// SlowUpdate. jumped marks a missed ground ray, so the next hit can play a landing.
    /// </summary>
    private ObscuredBool goToFinishTarget = false, grounded = false, jumped = false, offroad = false, justStarted = true;
    [HideInInspector]
    public ObscuredFloat speed;
    //TIMERS + TRACK
    [HideInInspector]
    public ObscuredFloat calcStartTime = 0f;
    [HideInInspector]
    public float totalTime, lapTime, lapStartTime, totalPauseTime, currentPauseTime, pauseStartingTime;
    [HideInInspector]
    public ArrayList lapTimes;
    /// <summary>
    /// currentLap is 0 until the first start-line crossing. arrivePosition is the 1-based finishing
    /// place.
    /// </summary>
    private ObscuredInt currentLap = 0, arrivePosition;
    /// <summary>
    /// Set in the 0.4..0.6 band of the lap. A line crossing only counts while it is true and clears
    /// it, so reversing over the line cannot add laps. It starts true so the first crossing counts.
    /// </summary>
    private ObscuredBool halfTrackDone = true;
    /// <summary>
    /// Comma-separated progress samples (percent plus loops, three decimals) recorded for the
    /// player and sent compressed to FinishRace.
    /// </summary>
    private string ghostData = string.Empty;
    [HideInInspector]
    public bool canRecordGhost;
    [HideInInspector]
    public Spline trackSpline;
    /// <summary>
    /// Empty GameObject that marks the near AI target on the track. It is created in Start for
    /// every car and destroyed in OnDestroy.
    /// </summary>
    private GameObject AIpivotPosition;
    private Vector3 AIpivotPositionFar;
    [HideInInspector]
    public CarPivot carPivot;
    /// <summary>
    /// Physics step counter. CalculateSplineTimer runs the spline search every 3rd step for the
    /// player and every 6th for AI.
    /// </summary>
    private int timer = 0;
    private bool splineFixedUpdate;
    /// <summary>
    /// Number of times percent has wrapped from near 1 to near 0. Added to percent, it gives
    /// progress across laps.
    /// </summary>
    private ObscuredInt splineLoops;
    private ObscuredFloat minPercent = 0f, maxPercent = 1f, oldPercent;
    /// <summary>
    /// Width of the forward search window in spline parameter units (0..1).
    /// </summary>
    private float percentCalcRadius = 0.01f;
    /// <summary>
    /// percent is the 0..1 position on the spline. raceProgress is (percent + loops) * trackLength
    /// / 300, clamped at 0. AIpercent and AIpercentFar are the look-ahead parameters.
    /// </summary>
    [HideInInspector]
    public ObscuredFloat percent, raceProgress, AIpercent, AIpercentFar, trackLength;
    //PARTICLE EFFECTS
    private ParticleSystem particleDrift, particleDust, particleSpark, particleWater;
    /// <summary>
    /// emitParticle flips on every grounded step that may emit, so drift, dust and spin particles
    /// are emitted only on every other step.
    /// </summary>
    [HideInInspector]
    private bool hasEmitter = true, emitParticle = true, inWater = false;
    //MODEL EFFECTS
    [Header("Effects")]
    public GameObject carShadow;
    /// <summary>
    /// Active trail emitters. Each DeactivateSkidmarks leaves these behind as finished trails and
    /// replaces the array entries with fresh copies.
    /// </summary>
    public GameObject[] skidmarkEmitters;
    /// <summary>
    /// Visual-only tilt of the model: roll from steering, pitch from speed change, fall while
    /// airborne.
    /// </summary>
    private ObscuredFloat vehicleRoll, vehiclePitch, vehicleFall;
    /// <summary>
    /// Progress 0..1 of the headlight shrink. Above 0, ShrinkHeadlights will not start again.
    /// </summary>
    private float lightConeAnim;
    [HideInInspector]
    public GameObject carServiceLights, carHeadlightCone, carBrakeLights;
    private Vector3 lightConeScale = Vector3.one;
    /// <summary>
    /// skidActivated keeps the activate and deactivate pair balanced, so start/stop sounds and
    /// trail swaps happen once per episode.
    /// </summary>
    [HideInInspector]
    private bool skidActivated;
    [HideInInspector]
    public GameObject skidmarkGroup;
    /// <summary>
    /// Velocity reference used by SmoothDamp for the shadow scale.
    /// </summary>
    private Vector3 shadowV;
    //MANAGERS
    private CarBehavior playerCar;
    private RaceManager raceManager;
    //HIERARCHY
    [HideInInspector]
    public ObscuredString carId, paintId;
    [HideInInspector]
    public ObscuredFloat speedSetup, speedUsage, maxSpeedAllowed;
    [HideInInspector]
    public PlayerMark playerMark;
    [HideInInspector]
    public GameObject carModel, carCollider;
    //PERFORMANCE
    [Header("Top performance values")]
    public ObscuredFloat topSpeed = 70f;
    /// <summary>
    /// Base performance values. The temp* copies used each step are derived from these in
    /// SetTempPerformanceValues.
    /// </summary>
    public ObscuredFloat topAccel = 1f;
    public ObscuredFloat topGrip = 40f;
    public ObscuredFloat topBrake = 1.5f;
    public ObscuredFloat topSuspensions = 13f;
    [HideInInspector]
    public ObscuredFloat deltaMultiplier = 1f;
    [Header("Performance multipliers")]
    public ObscuredFloat speedMultiplier = 1f;
    public ObscuredFloat accelMultiplier = 1f;
    public ObscuredFloat gripMultiplier = 1f;
    public ObscuredFloat brakeMultiplier = 1f;
    public ObscuredFloat suspMultiplier = 1f;
    [Header("Specifics")]
    public ObscuredInt statGrip = 1;
    public ObscuredInt statSusp = 1;
    public ObscuredInt statBrake = 1;
    public ObscuredInt statAccel = 1;
    public ObscuredInt statSpeed = 1;

    /// <summary>
    /// Runs after Init, since it uses trackSpline, carPivot, carServiceLights and particleDust set
    /// there. It places the car on the spline and sets the first surface and strafe state before
    /// racing starts.
    /// </summary>
    private void Start() {
        // Created for every car. Only AI cars move it, in AIPivotRoutine.
        AIpivotPosition = new GameObject();
        AIpivotPosition.name = this.name + "_AI_pivot";
        if (AI == false) {
            // The player car posts 0 and AI cars post 2 to this sound parameter.
            AkSoundEngine.SetRTPCValue("enabler_3D", 0f, this.gameObject);
        } else {
            AkSoundEngine.SetRTPCValue("enabler_3D", 2f, this.gameObject);
        }
        if (AI == true) {
            // AI cars lose the light source under their cone. The player's light is brightened
            // instead.
            Destroy(carServiceLights.transform.Find("LightCone/Lightsource").gameObject);
            if (isDemoAI == false) {
                // Demo AI skips this lookup, so playerCar stays null and no player-based catch-up
                // ever runs for it.
                if (GameObject.Find("Car_HUMAN")) {
                    playerCar = GameObject.Find("Car_HUMAN").GetComponent<CarBehavior>();
                } else {
                    playerCar = null;
                }
            }
        } else {
            carServiceLights.transform.Find("LightCone/Lightsource").gameObject.GetComponent<Light>().intensity = 3f;
        }
        trackLength = trackSpline.Length;
        additiveDrag = 150f;
        // PivotInit runs after a short delay and records the starting lateral offset from the
        // pivot as the car's lane.
        Invoke("PivotInit", 0.002f);
        // One surface check and one full-track spline search here give grounded, offroad and
        // percent valid values before the repeating updates begin.
        CheckSurface();
        carPivot.UpdatePivotPosition();
        GetSplinePercentAbsolute();
        DeactivateSkidmarks();
        prevPosition = this.transform.position;
        // Throws if the scene has no LightingManager.
        LightingManager scenery = GameObject.Find("LightingManager").GetComponent<LightingManager>();
        GameObject[] allObjects = (GameObject[])GameObject.FindObjectsOfType(typeof(GameObject));
        // Only the first object whose name contains env_def is sampled, because of the break.
        foreach (GameObject go in allObjects) {
            if (go.name.Contains("env_def")) {
                Texture2D t = (Texture2D)go.GetComponent<Renderer>().sharedMaterial.mainTexture;
                // Sample column = width * (0.025 + season * 0.235), row 7% below the top. Example:
                // width 1024, season 2 gives 1024 * 0.495 = 506.88, rounded to 507.
                Color c = t.GetPixel(Mathf.RoundToInt(t.width * (0.025f + ((int)scenery.season * 0.235f))), Mathf.RoundToInt(t.height - (t.height * 0.07f)));
                var main = particleDust.main;
                // Brightened by 1.5 per channel. Channels can go past 1.
                main.startColor = new Color(c.r * 1.5f, c.g * 1.5f, c.b * 1.5f, 1f);
                break;
            }
        }
    }

    /// <summary>
    /// Must run before Start. It resolves the car's hierarchy by exact child names, copies stats
    /// from the Car component, and for the player adds the camera link, the overhead mark and a
    /// zeroed HUD timer.
    /// </summary>
    public void Init() {
        raceManager = GameObject.Find("StartGrid").GetComponent<RaceManager>();
        carPivot = this.gameObject.GetComponent<CarPivot>();
        carPivot.carPivot.name = this.name + "_pivot";
        // Transform.Find returns null for a missing child, so a wrongly named child makes the
        // chained access below throw.
        carCollider = transform.Find("Car_Collider").gameObject;
        carModel = carCollider.transform.Find("Car_Model").gameObject;
        carServiceLights = carModel.transform.Find("ServiceLights").gameObject;
        carBrakeLights = carModel.transform.Find("BrakeLights").gameObject;
        carHeadlightCone = carServiceLights.transform.Find("LightCone").gameObject;
        particleDrift = carCollider.transform.Find("PRT_Drift").GetComponent<ParticleSystem>();
        particleDust = carCollider.transform.Find("PRT_Dust").GetComponent<ParticleSystem>();
        particleSpark = carCollider.transform.Find("PRT_Spark").GetComponent<ParticleSystem>();
        particleWater = carCollider.transform.Find("PRT_Water").GetComponent<ParticleSystem>();
        myRigidbody = this.GetComponent<Rigidbody>();
        if (!AI) {
            cam = GameObject.Find("ChaseCamera").GetComponent<ChaseCamera>();
            cameraComponent = cam.GetComponent<Camera>();
        }
        AddElementToList();
        Car car = carModel.GetComponent<Car>();
        statGrip = car.steer;
        statSusp = car.suspensions;
        statBrake = car.brake;
        statAccel = car.acceleration;
        statSpeed = car.speed;
        // Example: stats 3, 4, 2, 5, 1 sum to 15, giving 3.
        statAverage = ((int)statGrip + (int)statSusp + (int)statBrake + (int)statAccel + (int)statSpeed) / 5f;
        gripMultiplier = car.steerMultiplier;
        suspMultiplier = car.suspMultiplier;
        accelMultiplier = car.accelMultiplier;
        speedMultiplier = car.speedMultiplier;
        brakeMultiplier = car.brakeMultiplier;
        // Each call adds statAverage/1.6 again. Example: average 3 raises speedNear from 49 to
        // 50.875 and angleNear from 38 to 39.875.
        speedNear = (float)speedNear + (float)statAverage / 1.6f;
        angleNear = (float)angleNear + (float)statAverage / 1.6f;
        speedFar = (float)speedFar + (float)statAverage / 1.6f;
        angleFar = (float)angleFar + (float)statAverage / 1.6f;
        if (!AI) {
            GameObject MARK = Instantiate((GameObject)Resources.Load("Prefabs/Cars/PlayerMark"));
            MARK.transform.SetParent(carCollider.transform);
            MARK.transform.localPosition = Vector3.zero;
            playerMark = MARK.GetComponent<PlayerMark>();
            playerMark.heightFromCar = 4.5f;
            playerMark.size = 5f;
        }
        trackSpline = GameObject.Find("TrackSpline").GetComponent<Spline>();
        // Keeps the authored drag so FixedUpdate can return to it whenever gas is pressed.
        topDrag = myRigidbody.drag;
        lapTimes = new ArrayList();
        skidmarkGroup = new GameObject();
        skidmarkGroup.name = this.name + "_skidmarks";
        // New trails are created under this group, so they stay in the world when the car moves
        // on.
        foreach (GameObject e in skidmarkEmitters) {
            e.GetComponent<CarSkidmark>().trailParent = skidmarkGroup.transform;
        }
        if (!AI) {
            totalTime = 0f;
            totalPauseTime = 0f;
            GameManager.Instance.guiElements.inGameView.raceTime_min.text = GameManager.Instance.GetMinutesFromTime(0f);
            GameManager.Instance.guiElements.inGameView.raceTime_sec.text = GameManager.Instance.GetSecondsFromTime(0f);
            GameManager.Instance.guiElements.inGameView.raceTime_dec.text = GameManager.Instance.GetMillisecondsFromTime(0f);
        } else {
            if (isDemoAI) {
                StartEngine();
            }
        }
        wwiseListener = GameObject.Find("Wwise_Listener");
    }

    public void AddElementToList() {
        GameManager.Instance.sceneryElements.Add(carModel);
        GameManager.Instance.sceneryElements.Add(carShadow);
    }

    /// <summary>
    /// Starts the repeating work. With a 0.02 s fixed step, CheckSurface and the pivot refresh
    /// repeat every 0.08 s and SlowUpdate every 0.06 s. A second call would add second schedules of
    /// the same methods.
    /// </summary>
    public void StartCalculations() {
        GetSplinePercentAbsolute();
        InvokeRepeating("CheckSurface", 0, Time.fixedDeltaTime * 4);
        carPivot.UpdatePivotPosition();
        carPivot.InvokeRepeating("UpdatePivotPosition", calcStartTime, Time.fixedDeltaTime * 4);
        splineFixedUpdate = true;
        InvokeRepeating("SlowUpdate", 0f, Time.fixedDeltaTime * 3f);
        // Only the player drives the HUD clock, about 24 times a second.
        if (AI == false)
            InvokeRepeating("UpdateTimer", 0, 0.041f);
    }

    /// <summary>
    /// Chooses one of three engine start events from the quality level and whether the car is AI.
    /// Demo AI always posts the first one.
    /// </summary>
    public void StartEngine() {
        if (AI == true && isDemoAI == true) {
            AkSoundEngine.PostEvent("engine_panda_start_l", this.gameObject);
        } else {
            switch (QualitySettings.GetQualityLevel()) {
                case 0:
                    if (AI == false) {
                        AkSoundEngine.PostEvent("engine_panda_start_l", this.gameObject);
                    } else {
                        AkSoundEngine.PostEvent("engine_panda_start_l", this.gameObject);
                    }
                    break;
                case 1:
                    if (AI == false) {
                        AkSoundEngine.PostEvent("engine_panda_start_l", this.gameObject);
                    } else {
                        AkSoundEngine.PostEvent("engine_panda_start_m", this.gameObject);
                    }
                    break;
                case 2:
                    if (AI == false) {
                        AkSoundEngine.PostEvent("engine_panda_start_m", this.gameObject);
                    } else {
                        AkSoundEngine.PostEvent("engine_panda_start_m", this.gameObject);
                    }
                    break;
                case 3:
                    if (AI == false) {
                        AkSoundEngine.PostEvent("engine_panda_start_h", this.gameObject);
                    } else {
                        AkSoundEngine.PostEvent("engine_panda_start_m", this.gameObject);
                    }
                    break;
                case 4:
                    if (AI == false) {
                        AkSoundEngine.PostEvent("engine_panda_start_h", this.gameObject);
                    } else {
                        AkSoundEngine.PostEvent("engine_panda_start_h", this.gameObject);
                    }
                    break;
                default:
                    if (AI == false) {
                        AkSoundEngine.PostEvent("engine_panda_start_m", this.gameObject);
                    } else {
                        AkSoundEngine.PostEvent("engine_panda_start_m", this.gameObject);
                    }
                    break;
            }
        }
    }
    private void PivotInit() {
        // Negated local x of the pivot is the car's starting lateral offset. It becomes both
        // currentStrafe and firstStrafe, and secondStrafe is reset to 0.
        carPivot.currentStrafe = -transform.InverseTransformPoint(carPivot.carPivot.transform.position).x;
        carPivot.firstStrafe = carPivot.currentStrafe;
        carPivot.secondStrafe = 0f;
    }
    /// <summary>
    /// Computes the running race time and decides gas and brake lights every frame.
    /// </summary>
    private void Update() {
        if (GameManager.Instance.currentGameMode != GameManager.GameMode.Simulation) {
            if (lapTimes != null) {
                // totalTime = sum of finished laps + current lap elapsed. Example: laps 30.2 and
                // 31.0, lap started at 100, now 110, paused 2 gives 61.2 + 8 = 69.2.
                totalTime = 0;
                foreach (float f in lapTimes) {
                    totalTime += f;
                }
                if (canDrive) {
                    totalTime += Time.unscaledTime - lapStartTime - totalPauseTime;
                }
            }
        }
        if (AI == false) {
            gas = false;
            // The player accelerates while any touch is down or Space is held. There is no other
            // throttle level.
            if (Input.touchCount > 0) { gas = true; } else if (Input.GetKey(KeyCode.Space)) { gas = true; }
        } else {
            // AI holds gas by default and lifts only when a look-ahead test fails. Example: speed
            // 55 > speedNear 50.875 and angle 40 > 39.875 lifts gas. Offroad, all speed and angle
            // limits drop to 90%.
            gas = true;
            if (offroad == false) {
                if ((float)speed > (float)speedNear || AIshift.y < (float)heightNear) {
                    if (AIshift.x > (float)angleNear) { gas = false; }
                }
                if ((float)speed > (float)speedFar || AIshiftFar.y < (float)heightFar) {
                    if (AIshiftFar.x > (float)angleFar) { gas = false; }
                }
            } else {
                if ((float)speed > (float)speedNear * 0.9f || AIshift.y < (float)heightNear) {
                    if (AIshift.x > (float)angleNear * 0.9f) { gas = false; }
                }
                if ((float)speed > (float)speedFar * 0.9f || AIshiftFar.y < (float)heightFar) {
                    if (AIshiftFar.x > (float)angleFar * 0.9f) { gas = false; }
                }
            }
            if (forcedBrake) { gas = false; }
        }
        // Brake lights show whenever the car is not both driving and on gas, except while the race
        // is paused.
        if ((gas && canDrive) || GameManager.Instance.isRacePaused) {
            carBrakeLights.SetActive(false);
        } else {
            carBrakeLights.SetActive(true);
        }
    }

    /// <summary>
    /// Full-range search over the whole spline (0..1), used at start and after a teleport. The
    /// narrow search in GetSplinePercent can only move forward.
    /// </summary>
    private void GetSplinePercentAbsolute() {
        oldPercent = -1f;
        percent = trackSpline.GetClosestPointParam(carCollider.transform.position, 3, 0, 1f, 0.001f);
    }

    /// <summary>
    /// Narrow search for the car's track position. It only looks ahead of the last value, from the
    /// last value itself to the search radius past it, so the progress value cannot jump to a
    /// parallel stretch of track. Example: with percent 0.5 and radius 0.01, it searches the range
    /// 0.5 to 0.51.
    /// </summary>
    private void GetSplinePercent() {
        oldPercent = percent;
        minPercent = Mathf.Clamp01((float)percent);
        maxPercent = Mathf.Clamp01((float)percent + percentCalcRadius);
        // Near the end of the spline the window restarts at 0, with width percentCalcRadius /
        // trackLength, so the search can cross the start line.
        if ((float)minPercent >= 1f - (percentCalcRadius / trackLength)) {
            minPercent = 0f;
            maxPercent = percentCalcRadius / trackLength;
        }
        if (AI) {
            percent = trackSpline.GetClosestPointParam(carCollider.transform.position, 1, minPercent, maxPercent, 0.05f);
        } else {
            percent = trackSpline.GetClosestPointParam(carCollider.transform.position, 2, minPercent, maxPercent, 0.04f);
        }
        // A backward result counts as a lap wrap only when it jumps from above 0.9 to below 0.1.
        // Any other backward result is discarded, so percent never decreases within a lap.
        if ((float)oldPercent > (float)percent) {
            if (oldPercent > 0.9f && percent < 0.1f) {
                splineLoops++;
            } else {
                percent = oldPercent;
            }
        }
        if ((float)percent > 0.4f && (float)percent < 0.6f) {
            halfTrackDone = true;
        }
        // One sample per call. Example: percent 0.25 after 2 loops is written as "2.250". The
        // invariant culture keeps the decimal point a dot, so commas only separate samples.
        if (canRecordGhost && !AI) {
            if (ghostData == string.Empty) {
                ghostData += ((float)percent + (int)splineLoops).ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
            } else {
                ghostData += "," + ((float)percent + (int)splineLoops).ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        // Before the first line crossing, progress and loops are held at 0, and percent too
        // outside Simulation, so the grid start behind the line does not count.
        if ((int)currentLap == 0) {
            raceProgress = 0;
            splineLoops = 0;
            if (GameManager.Instance.currentGameMode != GameManager.GameMode.Simulation) {
                percent = 0;
            }
        } else {
            // Example: percent 0.5 after 1 loop on a 600-long track gives 1.5 * 600 / 300 = 3.
            raceProgress = Mathf.Clamp(((float)percent + (int)splineLoops) * (float)trackLength / 300f, 0f, Mathf.Infinity);
        }
        if (AI) {
            AIPivotRoutine();
        }
    }

    /// <summary>
    /// Places the AI look-ahead points and measures the car against them, then, depending on mode
    /// and lap, sets AIcheat and aiStatus for the next SetTempPerformanceValues.
    /// </summary>
    private void AIPivotRoutine() {
        // Example: percent 0.98, trackLength 1000, speed 30 gives 0.98 + 45/1000 = 1.025, wrapped
        // by Repeat to 0.025. The far point is then 0.025 + 0.034 = 0.059.
        AIpercent = Mathf.Repeat((float)percent + ((float)AIPivotNear + (float)speed / 10f) / (float)trackLength, 1f);
        AIpercentFar = Mathf.Repeat((float)AIpercent + (float)AIPivotFar / (float)trackLength, 1f);
        AIpivotPosition.transform.position = trackSpline.GetPositionOnSpline((float)AIpercent);
        AIpivotPosition.transform.rotation = trackSpline.GetOrientationOnSpline((float)AIpercent);
        AIpivotPositionFar = trackSpline.GetPositionOnSpline((float)AIpercentFar);
        // Angle between the car's backward direction and the direction from pivot to car. It is 0
        // when the pivot is straight ahead and grows as it swings aside.
        AIshift.x = Vector3.Angle(-this.transform.forward, this.transform.position - AIpivotPosition.transform.position);
        // Same measure taken from the near pivot toward the far point, so it grows with how much
        // the track bends between them.
        AIshiftFar.x = Vector3.Angle(-AIpivotPosition.transform.forward, AIpivotPosition.transform.position - AIpivotPositionFar);
        // Negative when the target is below the car. Update compares this with the negative height
        // thresholds to catch drops.
        AIshift.y = AIpivotPosition.transform.position.y - this.transform.position.y;
        AIshiftFar.y = AIpivotPositionFar.y - this.transform.position.y;
        // In Simulation and SingleRaceV2 no catch-up is computed, and AIcheat keeps its last
        // value.
        if (GameManager.Instance.currentGameMode == GameManager.GameMode.Simulation || GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRaceV2) {
            return;
        }
        // No catch-up during the first 0.3 of race progress.
        if (!isDemoAI && (float)raceProgress < 0.3f) {
            AIcheat = 0;
        } else if (!isDemoAI && (int)currentLap > 0) {
            if (followGhost && ghostToFollowPos != null) {
                aiStatus = AIstatus.GHOST;
                float recordedProgress = Mathf.Clamp(ghostToFollowPos[ghostIndex] * (float)trackLength / 300f, 0f, Mathf.Infinity);
                // Aims slightly ahead of the recording. Example: ghost sample 3.0 on a 600 track
                // gives 6.0, and with own progress 5.9 AIcheat = 0.12.
                AIcheat = recordedProgress - (float)raceProgress + 0.02f;
            } else {
                if (playerCar != null) {
                    if (hasMalus) {
                        switch ((int)AInumber) {
                            default:
                                // AInumber picks an offset relative to the player. Example: player
                                // 5.0, AI 4.9, AInumber 1 without malus gives 0.1 + 0.05 = 0.15,
                                // and helpValue 1 brings it to 0.11 before difficultyMain.
                                AIcheat = (float)playerCar.raceProgress - (float)raceProgress + 0.01f;
                                break;
                            case 1:
                                AIcheat = (float)playerCar.raceProgress - (float)raceProgress - 0.01f;
                                break;
                            case 2:
                                AIcheat = (float)playerCar.raceProgress - (float)raceProgress - 0.03f;
                                break;
                        }
                    } else {
                        switch ((int)AInumber) {
                            default:
                                AIcheat = (float)playerCar.raceProgress - (float)raceProgress + 0.03f;
                                break;
                            case 1:
                                AIcheat = (float)playerCar.raceProgress - (float)raceProgress + 0.05f;
                                break;
                            case 2:
                                AIcheat = (float)playerCar.raceProgress - (float)raceProgress + 0.07f;
                                break;
                        }
                    }
                    AIcheat = (float)AIcheat - (float)helpValue / 25f;
                    AIcheat = (float)AIcheat + (float)GameManager.Instance.difficultyMain;
                    if (AIcheat > 0) {
                        aiStatus = AIstatus.GO;
                    } else {
                        aiStatus = AIstatus.STOP;
                    }
                }
            }
        } else {
            // Covers demo AI and non-demo cars that have passed 0.3 progress while currentLap is
            // still 0. A fixed small boost applies, except in SingleRace once progress times
            // metersMultiplier reaches 100.
            if (GameManager.Instance.currentGameMode != GameManager.GameMode.SingleRace || (float)raceProgress * (float)GameManager.Instance.metersMultiplier < 100f) {
                AIcheat = 0.06f;
            }
        }
    }

    /// <summary>
    /// Begins stepping through ghostToFollowPos from the start. The IsInvoking guard keeps repeated
    /// calls from stacking schedules, and a null array turns following off instead.
    /// </summary>
    public void StartAIGhost() {
        if (ghostToFollowPos == null) {
            followGhost = false;
            return;
        }
        ghostIndex = 0;
        if (!IsInvoking("UpdateAIGhost")) {
            InvokeRepeating("UpdateAIGhost", 0, Time.fixedDeltaTime * 3f);
        }
    }
    /// <summary>
    /// Advances every third fixed step, the player's recording interval, and stops at the last
    /// valid index so ghostToFollowPos[ghostIndex] stays in range.
    /// </summary>
    private void UpdateAIGhost() {
        ghostIndex++;
        if (ghostIndex >= ghostToFollowPos.Length - 1) {
            CancelInvoke("UpdateAIGhost");
        }
    }
    private void UnforceBrake() {
        forcedBrake = false;
    }
    /// <summary>
    /// Rebuilds temp* values, then casts a 0.9-long ray down from just above and behind the
    /// collider center. The layer hit applies its cuts to the fresh values, so repeated checks do
    /// not compound them.
    /// </summary>
    private void CheckSurface() {
        SetTempPerformanceValues();
        ray = new Ray(carCollider.transform.position + carCollider.transform.up / 2f - carCollider.transform.forward / 1.7f, -carCollider.transform.up);
        if (Physics.Raycast(ray, out hit, 0.9f, rayMask)) {
            // Layer 10 is the only surface that counts as on-road. Landing on it from a jump emits
            // sparks and plays a landing sound.
            if (hit.collider.gameObject.layer == 10) {
                if (offroad) {
                    AkSoundEngine.PostEvent("dirt_off", this.gameObject);
                }
                if (jumped) {
                    jumped = false;
                    particleSpark.Emit(5);
                    AkSoundEngine.PostEvent("impact_ground", this.gameObject);
                }
                grounded = true;
                offroad = false;
                isSlowedDown = false;
            } else if (hit.collider.gameObject.layer == 19) {
                if (!offroad) {
                    AkSoundEngine.PostEvent("dirt_on", this.gameObject);
                }
                if (jumped) {
                    jumped = false;
                }
                DeactivateSkidmarks();
                grounded = true;
                offroad = true;
                isSlowedDown = false;
            } else if (hit.collider.gameObject.layer == 24) {
                if (!offroad) {
                    AkSoundEngine.PostEvent("dirt_on", this.gameObject);
                }
                // Layer 24 cuts top speed by a factor of 1.1. Example: 70 becomes about 63.6.
                tempTopSpeed = (float)tempTopSpeed / 1.1f;
                if (jumped) {
                    jumped = false;
                }
                DeactivateSkidmarks();
                grounded = true;
                offroad = true;
                isSlowedDown = false;
            } else if (hit.collider.gameObject.layer == 11) {
                if (!offroad) {
                    AkSoundEngine.PostEvent("dirt_on", this.gameObject);
                }
                // Layer 11 quarters top speed (70 becomes 17.5), raises angular drag by half, and
                // sets isSlowedDown.
                tempTopSpeed = (float)tempTopSpeed / 4f;
                tempTopSuspensions = (float)tempTopSuspensions * 1.5f;
                grounded = true;
                if (jumped) {
                    jumped = false;
                }
                DeactivateSkidmarks();
                grounded = true;
                offroad = true;
                isSlowedDown = true;
            }
        } else {
            // A missed ray means airborne. jumped is set so the next hit on layer 10 plays the
            // landing.
            grounded = false;
            DeactivateSkidmarks();
            if (!jumped) {
                jumped = true;
            }
        }
    }
    /// <summary>
    /// Starts the headlight shrink unless there are no lights or it is already running. For the
    /// player, the cone's first child is moved up a level first so it survives when the cone is
    /// destroyed.
    /// </summary>
    public void ShrinkHeadlights() {
        if (!carServiceLights || lightConeAnim > 0f) {
            return;
        }
        lightConeScale = carHeadlightCone.transform.localScale;
        if (!AI) {
            carHeadlightCone.transform.GetChild(0).SetParent(carHeadlightCone.transform.parent);
        }
        InvokeRepeating("DoShrinkHeadlights", 0f, 1f / Application.targetFrameRate);
    }
    private void DoShrinkHeadlights() {
        // 0.015 per tick reaches 1 after about 67 ticks. The cone is then destroyed and the repeat
        // cancelled.
        lightConeAnim += 0.015f;
        carHeadlightCone.transform.localScale = Vector3.Slerp(lightConeScale, Vector3.zero, Mathf.Clamp01(lightConeAnim));
        carServiceLights.transform.localPosition += new Vector3(0, 0, 0.005f);
        if (lightConeAnim >= 1f) {
            Destroy(carHeadlightCone);
            CancelInvoke("DoShrinkHeadlights");
        }
    }

    /// <summary>
    /// Called from CheckSurface before surface cuts. It derives this check's working performance,
    /// with grip falling and angular drag rising as speed grows for every car.
    /// </summary>
    private void SetTempPerformanceValues() {
        if (!AI) {
            AIcheat = 0f;
            tempTopSpeed = topSpeed;
            tempTopAccel = topAccel;
            // Example: topGrip 40 at speed 32 gives 38, and suspensions 13 become 15.
            tempTopGrip = (float)topGrip - (float)speed / 16f;
            tempTopSuspensions = (float)topSuspensions + (float)speed / 16f;
            movementForceAI = 1f;
        } else {
            if (!followGhost) {
                if (recorderAI) {
                    AIcheat = AImultiplier;
                }
                // Example: topSpeed 70 with AIcheat 0.15 gives 72.85, inside the 28..77 band.
                // AIcheat 1 would give 89, clamped to 77.
                tempTopSpeed = ClampToPerformancePercent((float)topSpeed, (float)AIcheat * 19f, 0.4f, 1.1f);
                tempTopAccel = ClampToPerformancePercent((float)topAccel, (float)AIcheat * 1.2f, 0.3f, 1.2f);
                tempTopGrip = ClampToPerformancePercent((float)topGrip - (float)speed / 16f, (float)AIcheat * 0.3f, 0.4f, 3f);
                // Negated variation: positive catch-up lowers angular drag, so a catching-up car
                // turns more freely.
                tempTopSuspensions = ClampToPerformancePercent((float)topSuspensions + (float)speed / 16f, -(float)AIcheat * 10f, 0.6f, 1.5f);
                // Clamped to 1..1.5, so catch-up can increase force but never shrink it below the
                // base value.
                movementForceAI = ClampToPerformancePercent(1f, ((float)AIcheat) * 1.0003f, 1f, 1.5f);
            } else {
                // The ghost branch uses wider, unscaled gains. Example: AIcheat 0.1 gives top
                // speed 80, accel +4, grip +40, with AIcheat first clamped to -0.5..0.35.
                AIcheat = Mathf.Clamp((float)AIcheat, -0.5f, 0.35f);
                tempTopSpeed = Mathf.Clamp((float)topSpeed + (float)AIcheat * 100f, 0f, (float)topSpeed * 2);
                tempTopAccel = (float)topAccel + Mathf.Clamp((float)AIcheat * 40f, 0f, Mathf.Infinity);
                tempTopGrip = (float)topGrip - (float)speed / 32f + (float)AIcheat * 400f;
                tempTopSuspensions = (float)topSuspensions + (float)speed / 32f - (float)AIcheat * 16f;
                movementForceAI = Mathf.Clamp(1f + (float)AIcheat * 1.5f, 1f, 2f);
            }
        }
    }

    /// <summary>
    /// Adds a variation to a base value, then keeps the result between percentMin and percentMax of
    /// that base. Example: base 1, variation 0.5, band 0.3..1.2 gives 1.2.
    /// </summary>
    private float ClampToPerformancePercent(float standardPerformance, float inputVariation, float percentMin, float percentMax) {
        return Mathf.Clamp(standardPerformance + inputVariation, standardPerformance * percentMin, standardPerformance * percentMax);
    }

    /// <summary>
    /// One physics step. It samples speed, runs the finish glide if active, otherwise builds drive,
    /// grip, steering and gravity forces from the temp* values, animates the model tilt and skids,
    /// and every few steps updates spline progress.
    /// </summary>
    private void FixedUpdate() {
        prevSpeed = speed;
        speed = myRigidbody.velocity.magnitude;
        if (goToFinishTarget) {
            screenRefPoint = Vector3.zero;
            FinishAnimation();
            if (cam && !AI) { cam.ManualUpdate(); }
            if (!AI) { CalculateSplineTimer(); }
            return;
        }

        // Suspension value becomes angular drag, so higher values damp spin.
        myRigidbody.angularDrag = tempTopSuspensions;
        tempSteer = transform.InverseTransformPoint(carPivot.carPivot.transform.position).x;
        tempSteer = (float)tempSteer * (Mathf.Clamp01(speed) * (float)topSteer);
        if (!canDrive) {
            gas = false;
            tempAccel = 0;
            vehicleFall = 0f;
        } else {
            // Accel ramps rather than jumps. Example: tempTopAccel 1 takes 50 gas steps to reach
            // pushForce 50, and releasing gas drains it by 1.5 per step.
            if (gas) {
                tempAccel = (float)tempAccel + (float)tempTopAccel;
            } else {
                tempAccel = (float)tempAccel - 1.5f;
            }
        }
        tempAccel = Mathf.Clamp(tempAccel, 0f, pushForce);
        movementForce = Vector3.zero;
        torqueForce = Vector3.zero;

        // Water spray plays only in water at speed 20 or more and stops when either condition
        // ends.
        if (inWater && (float)speed >= 20 && !particleWater.isPlaying) { particleWater.Play(); }
        if (!inWater || (float)speed < 20) { if (particleWater.isPlaying) { particleWater.Stop(); } }

        if (grounded) {
            carShadow.transform.localScale = Vector3.SmoothDamp(carShadow.transform.localScale, new Vector3(4.075985f, 3.960099f, 1f), ref shadowV, 0.1f);
            movementDelta = transform.InverseTransformDirection(myRigidbody.velocity);
            // Yaw torque as a velocity change, scaled up to full at speed 9, so a slow car turns
            // gently.
            torqueForce += transform.up * (float)tempSteer / 9f * Mathf.Clamp01((float)speed / 9f);
            if (gas && canDrive) {
                // Drive force is only applied below the current top speed.
                if ((float)speed < (float)tempTopSpeed) {
                    movementForce += transform.forward * ((float)tempAccel + 5);
                    // When sliding more sideways than forward, sideways speed is pushed back and
                    // turned into forward push. A rightward slide also loses some forward push.
                    if (Mathf.Abs(movementDelta.z) < Mathf.Abs(movementDelta.x)) {
                        movementForce -= transform.right * (movementDelta.x * 3);
                        movementForce += transform.forward * Mathf.Abs(movementDelta.x * 3);
                    }
                    if (movementDelta.x > 0) {
                        movementForce -= transform.forward * Mathf.Abs(movementDelta.x / 2);
                    }
                }
            }
            // Lateral grip opposes sideways velocity. Above tempTopGrip speed it is divided by
            // speed/tempTopGrip. Example: speed 60, grip 30 halves it.
            movementForce += -transform.right * (movementDelta.x * 5 * (float)deltaMultiplier) / Mathf.Clamp((float)speed / (float)tempTopGrip, 1f, Mathf.Infinity);

            if (AI) { movementForce *= (float)movementForceAI; }

            // On road, a sideways slide above 14 at speed over 15 counts as drifting, and full gas
            // below 15 marks launch skids. Offroad above 5, dust is emitted instead.
            if (hasEmitter) {
                if (offroad == false) {
                    if ((float)speed > 15f) {
                        if (Mathf.Abs(movementDelta.x) > 14f) {
                            drifting = true;
                            ActivateSkidmarks();
                            if (emitParticle && !(GameManager.Instance.currentGameMode == GameManager.GameMode.Simulation)) {
                                particleDrift.Emit(2);
                                emitParticle = false;
                            } else {
                                emitParticle = true;
                            }
                        } else {
                            drifting = false;
                            DeactivateSkidmarks();
                        }
                    } else if (gas && canDrive) {
                        ActivateSkidmarks();
                        if (emitParticle && !(GameManager.Instance.currentGameMode == GameManager.GameMode.Simulation)) {
                            particleDrift.Emit(1);
                            emitParticle = false;
                        } else {
                            emitParticle = true;
                        }
                    } else {
                        DeactivateSkidmarks();
                    }
                } else {
                    if ((float)speed > 5f) {
                        if (emitParticle && !(GameManager.Instance.currentGameMode == GameManager.GameMode.Simulation)) {
                            particleDust.Emit(1);
                            emitParticle = false;
                        } else {
                            emitParticle = true;
                        }
                    }
                }
            }

            float driftMove = 0f;
            if (drifting) {
                // Visual drift yaw follows the yaw rate, scaled by drift and faded out as the yaw
                // rate nears 1.
                driftMove = myRigidbody.angularVelocity.y * (float)drift * Mathf.Clamp01(Mathf.Abs(myRigidbody.angularVelocity.y - 1));
            }
            tempDrift = Mathf.SmoothStep((float)tempDrift, driftMove, 0.12f);
            vehicleFall = Mathf.SmoothStep((float)vehicleFall, 0f, 0.7f);
            vehicleRoll = Mathf.Clamp(Mathf.SmoothStep((float)vehicleRoll, (float)speed / 2f * (float)tempSteer / 10f, 0.1f), -35f, 35f);
            // Braking (speed dropping) pitches the nose positively. Both tilts are clamped: roll
            // to ±35 degrees, pitch to ±7.
            vehiclePitch = Mathf.Clamp(Mathf.SmoothStep((float)vehiclePitch, ((float)prevSpeed - (float)speed) * 4, 0.2f), -7f, 7f);

            // Drift yaw is applied to the collider, not the Rigidbody, scaled to full for cars
            // with topSpeed 15 or more.
            carCollider.transform.localEulerAngles = new Vector3(0f, (float)tempDrift * Mathf.Clamp01((float)topSpeed / 15f), 0f);
            carModel.transform.localEulerAngles = new Vector3((float)vehiclePitch + (float)vehicleFall, 0f, (float)vehicleRoll);

            // Without gas, drag is topBrake plus the slowly growing additiveDrag, so a car
            // coasting under 15 is brought to a stop. With gas, the authored drag returns.
            if (gas == false) {
                if ((float)speed < 15f) {
                    additiveDrag = (float)additiveDrag + 0.175f;
                    additiveDrag = Mathf.Clamp(additiveDrag, 0f, 150f);
                }
                myRigidbody.drag = (float)topBrake + (float)additiveDrag;
            } else {
                myRigidbody.drag = topDrag;
                additiveDrag = 0f;
            }
            movementForce -= Vector3.up * (float)gravityGrounded;

            myRigidbody.AddForce(movementForce, ForceMode.Force);
            myRigidbody.AddTorque(torqueForce, ForceMode.VelocityChange);
        } else {
            DeactivateSkidmarks();
            carShadow.transform.localScale = Vector3.SmoothDamp(carShadow.transform.localScale, Vector3.zero, ref shadowV, 0.2f);
            vehicleFall = Mathf.SmoothStep((float)vehicleFall, 90f, 0.065f);
            vehicleRoll = Mathf.SmoothStep((float)vehicleRoll, 0f, 0.3f);
            vehiclePitch = Mathf.SmoothStep((float)vehiclePitch, 0f, 0.3f);

            carCollider.transform.localEulerAngles = new Vector3(0f, (float)tempDrift * Mathf.Clamp01((float)topSpeed / 15f), 0f);
            carModel.transform.localEulerAngles = new Vector3((float)vehiclePitch + (float)vehicleFall, 0f, (float)vehicleRoll);


            myRigidbody.AddForce(-Vector3.up * (float)gravityJumping, ForceMode.Force);
        }

        // Lifts the model slightly in proportion to its tilt so tilted corners do not sink.
        carModel.transform.localPosition = new Vector3(0, (Mathf.Abs((float)vehiclePitch * 1.8f + (float)vehicleRoll) / 100), 0);

        // Blends 10% per step toward a rotation with the same heading but no roll or pitch,
        // keeping the car upright.
        Quaternion r = Quaternion.LookRotation(transform.forward, Vector3.up);
        transform.rotation = Quaternion.Slerp(transform.rotation, r, 0.1f);
        if (cam && !AI) { cam.ManualUpdate(); }
        if (splineFixedUpdate) { CalculateSplineTimer(); }
    }

    /// <summary>
    /// Runs GetSplinePercent on the first call and then every 3rd step for the player or every 6th
    /// for AI, when timer wraps to 0.
    /// </summary>
    private void CalculateSplineTimer() {
        if (AI) {
            timer = (int)Mathf.Repeat(timer, 6);
        } else {
            timer = (int)Mathf.Repeat(timer, 3);
        }
        if (timer == 0) {
            GetSplinePercent();
        }
        timer++;
    }

    /// <summary>
    /// Glides the car from the line to its finish slot. Speed and rotation follow the remaining
    /// fraction of the starting horizontal distance, and the car is frozen kinematic once below
    /// speed 1.
    /// </summary>
    private void FinishAnimation() {
        carShadow.transform.localScale = Vector3.SmoothDamp(carShadow.transform.localScale, new Vector3(4.075985f, 3.960099f, 1f), ref shadowV, 0.1f);
        prevDistance = targetDistance;
        float dist = Mathf.Clamp01(Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(finishTarget.position.x, finishTarget.position.z)) / (float)distanceToFinishTarget);
        // The fraction only ever decreases, so overshooting or bouncing cannot push the car back.
        if (dist < (float)prevDistance) {
            targetDistance = dist;
        } else {
            targetDistance = prevDistance;
        }
        this.transform.rotation = Quaternion.Slerp(finishRotation, finishTarget.rotation, 1 - (float)targetDistance);
        // Speed scales with the remaining fraction (halfway gives half of finishDelta).
        // RotateTowards then points it at the target while keeping its length.
        myRigidbody.velocity = finishDelta * (float)targetDistance;
        myRigidbody.velocity = Vector3.RotateTowards(myRigidbody.velocity, (finishTarget.position - transform.position).normalized, 1f, 0);

        if (speed > 8) {
            drifting = true;
            ActivateSkidmarks();
        } else {
            drifting = false;
            DeactivateSkidmarks();
        }

        vehicleFall = Mathf.SmoothStep((float)vehicleFall, 0f, 0.7f);
        vehicleRoll = Mathf.SmoothStep((float)vehicleRoll, 0f, 0.3f);
        vehiclePitch = Mathf.SmoothStep((float)vehiclePitch, 0f, 0.3f);

        carModel.transform.localEulerAngles = new Vector3((float)vehiclePitch + (float)vehicleFall, 0f, (float)vehicleRoll);

        if (speed < 1f && !myRigidbody.isKinematic) {
            myRigidbody.velocity = Vector3.zero;
            myRigidbody.angularVelocity = Vector3.zero;
            myRigidbody.isKinematic = true;
        }
    }

    /// <summary>
    /// Turns on every trail emitter and plays the skid sound. It does nothing if already active, in
    /// Simulation, offroad or airborne.
    /// </summary>
    private void ActivateSkidmarks() {
        if (skidActivated || GameManager.Instance.currentGameMode == GameManager.GameMode.Simulation || offroad || !grounded) {
            return;
        }
        AkSoundEngine.PostEvent("skid_start", this.gameObject);
        foreach (GameObject obj in skidmarkEmitters) {
            obj.SetActive(true);
        }
        skidActivated = true;
    }

    /// <summary>
    /// Ends the current skid. Each trail is left in skidmarkGroup with emission off, and a fresh
    /// inactive copy, tuned by quality level, takes its place under the collider for the next skid.
    /// </summary>
    private void DeactivateSkidmarks() {
        if (!skidActivated) {
            return;
        }
        AkSoundEngine.PostEvent("skid_stop", this.gameObject);
        ArrayList newSkidmarks = new ArrayList();
        foreach (GameObject obj in skidmarkEmitters) {
            obj.transform.SetParent(skidmarkGroup.transform);
            CarSkidmark sc = obj.GetComponent<CarSkidmark>();
            sc.trailParent = skidmarkGroup.transform;
            sc.emit = false;
            GameObject newTrail = Instantiate(obj.gameObject);
            newTrail.name = obj.name;
            CarSkidmark ns = newTrail.GetComponent<CarSkidmark>();
            ns.emit = true;
            // Higher quality keeps trails longer with denser points. Levels outside 0..4 keep the
            // copy's values.
            switch (QualitySettings.GetQualityLevel()) {
                case 4:
                    ns.lifeTime = 5f;
                    ns.minVertexDistance = 1f;
                    ns.maxVertexDistance = 2f;
                    break;
                case 3:
                    ns.lifeTime = 4f;
                    ns.minVertexDistance = 1.25f;
                    ns.maxVertexDistance = 2.25f;
                    break;
                case 2:
                    ns.lifeTime = 3f;
                    ns.minVertexDistance = 1.5f;
                    ns.maxVertexDistance = 2.5f;
                    break;
                case 1:
                    ns.lifeTime = 2f;
                    ns.minVertexDistance = 1.75f;
                    ns.maxVertexDistance = 2.75f;
                    break;
                case 0:
                    ns.lifeTime = 2f;
                    ns.minVertexDistance = 2f;
                    ns.maxVertexDistance = 3f;
                    break;
            }
            newTrail.transform.position = obj.transform.position;
            newTrail.transform.SetParent(carCollider.transform);
            newTrail.SetActive(false);
            newSkidmarks.Add(newTrail);
            obj.name += "_finished";
        }
        // The array slots now point at the fresh copies, in the same order as before.
        for (int i = 0; i < newSkidmarks.Count; i++) {
            skidmarkEmitters[i] = (GameObject)newSkidmarks[i];
        }
        skidActivated = false;
    }

    /// <summary>
    /// Runs every third fixed step. It feeds engine sound, picks an overtake lane from the nearest
    /// car or obstacle ahead, snaps back after passing through geometry, and updates the player's
    /// screen reference point.
    /// </summary>
    private void SlowUpdate() {
        // Example: speed 30 gives rpm 800 + 1800 = 2600.
        AkSoundEngine.SetRTPCValue("rpm_panda", 800f + (float)speed * 60, this.gameObject);
        AkSoundEngine.SetRTPCValue("speed", Mathf.Clamp((float)speed, 0f, 70f), this.gameObject);
        if (!justStarted && GameManager.Instance.currentGameMode != GameManager.GameMode.Simulation && GameManager.Instance.currentGameMode != GameManager.GameMode.SingleRaceV2) {
            previousCar = null;
            previousObstacle = null;
            float closestFactor = 70f;
            foreach (CarBehavior other in raceManager.carScripts) {
                Vector2 otherPos = new Vector2(other.gameObject.transform.position.x, other.gameObject.transform.position.z);
                Vector3 pos = this.transform.InverseTransformPoint(other.gameObject.transform.position);
                // Faster targets must be closer to count: (speed/73)^2 shrinks the reach. Example:
                // a car at 36.5 is picked within 0.75 * 70 = 52.5, and at 73 or more never.
                float deltaFactor = 1f - Mathf.Clamp01(Mathf.Pow((float)other.speed, 2f) / Mathf.Pow(73, 2f));
                float distFactor = Vector2.Distance(new Vector2(this.transform.position.x, this.transform.position.z), otherPos);
                // Cars must be at least 1 ahead in local z and within 5 sideways and vertically.
                // Each pick shrinks closestFactor, so the nearest wins.
                if (distFactor < deltaFactor * closestFactor && pos.z > 1f && Mathf.Abs(pos.x) < 5f && Mathf.Abs(pos.y) < 5f) {
                    previousCar = other;
                    previousObstacle = null;
                    closestFactor = distFactor;
                }
            }
            foreach (CarObstacle obstacle in raceManager.carObstacles) {
                Vector2 otherPos = new Vector2(obstacle.gameObject.transform.position.x, obstacle.gameObject.transform.position.z);
                Vector3 pos = this.transform.InverseTransformPoint(obstacle.gameObject.transform.position);
                float deltaFactor = 1f - Mathf.Clamp01(Mathf.Pow(obstacle.speed, 2f) / Mathf.Pow(73, 2f));
                float distFactor = Vector2.Distance(new Vector2(this.transform.position.x, this.transform.position.z), otherPos);
                // Obstacles are tested after cars against the already shrunk reach and may sit up
                // to 2 behind, so a closer obstacle replaces the chosen car.
                if (distFactor < deltaFactor * closestFactor && pos.z > -2f && Mathf.Abs(pos.x) < 5f && Mathf.Abs(pos.y) < 5f) {
                    previousCar = null;
                    previousObstacle = obstacle;
                    closestFactor = distFactor;
                }
            }
            if (previousCar != null) {
                // A leader in Obstacle status matches no case, so this car keeps its lane and
                // status.
                switch (previousCar.overtakeStatus) {
                    case OvertakeStatus.None:
                        ActivateOvertakeHelper(OvertakeStatus.Overtake);
                        this.overtakeStatus = OvertakeStatus.Overtake;
                        carPivot.currentStrafe = carPivot.secondStrafe;
                        break;
                    case OvertakeStatus.Overtake:
                        ActivateOvertakeHelper(OvertakeStatus.None);
                        this.overtakeStatus = OvertakeStatus.None;
                        carPivot.currentStrafe = carPivot.firstStrafe;
                        break;
                }
            } else if (previousObstacle != null) {
                // Lane dodges apply only when the two strafe lanes differ. A side obstacle stops
                // strafe from crossing 0 toward its side, with the side swapped when reverse is
                // set.
                if (carPivot.firstStrafe != carPivot.secondStrafe) {
                    switch (previousObstacle.lane) {
                        case CarObstacle.Lane.Center:
                            ActivateOvertakeHelper(OvertakeStatus.Obstacle);
                            carPivot.currentStrafe = carPivot.secondStrafe;
                            break;
                        case CarObstacle.Lane.Left:
                            ActivateOvertakeHelper(OvertakeStatus.Obstacle);
                            if (previousObstacle.reverse) {
                                if (carPivot.currentStrafe > 0f) {
                                    carPivot.currentStrafe = 0f;
                                }
                            } else {
                                if (carPivot.currentStrafe < 0f) {
                                    carPivot.currentStrafe = 0f;
                                }
                            }
                            break;
                        case CarObstacle.Lane.Right:
                            ActivateOvertakeHelper(OvertakeStatus.Obstacle);
                            if (previousObstacle.reverse) {
                                if (carPivot.currentStrafe < 0f) {
                                    carPivot.currentStrafe = 0f;
                                }
                            } else {
                                if (carPivot.currentStrafe > 0f) {
                                    carPivot.currentStrafe = 0f;
                                }
                            }
                            break;
                    }
                }
            } else {
                overtakeStatus = OvertakeStatus.None;
                carPivot.currentStrafe = carPivot.firstStrafe;
            }
        }
        if (!recorderAI) {
            RaycastHit hitinfo;
            // If the move since the last check crossed rayMask geometry, the car is put back and
            // its velocity divided by 1.5, which stops tunnelling through thin walls.
            if (Physics.Linecast(prevPosition + Vector3.up, this.transform.position + Vector3.up, out hitinfo, rayMask)) {
                this.transform.position = prevPosition;
                myRigidbody.velocity = myRigidbody.velocity / 1.5f;
            }
            prevPosition = this.transform.position;
        }
        if (impactTimer > 0) {
            impactTimer--;
        }
        if (!AI && cam && !goToFinishTarget) {
            // Point ahead along horizontal velocity by max(1, speed/4), in screen pixels relative
            // to the screen center.
            Vector3 refPoint = transform.position + new Vector3(myRigidbody.velocity.x, 0, myRigidbody.velocity.z).normalized * Mathf.Clamp((float)speed / 4f, 1f, Mathf.Infinity);
            screenRefPoint = cameraComponent.WorldToScreenPoint(refPoint);
            screenRefPoint = new Vector3(screenRefPoint.x - Screen.width / 2, screenRefPoint.y - Screen.height / 2, 0);
        }
        // Ghost recording stops once race time minus currentPauseTime passes 300 seconds.
        if (totalTime - currentPauseTime > 300f) {
            canRecordGhost = false;
        }
    }

    /// <summary>
    /// Shows totalTime minus currentPauseTime on the HUD and freezes the display while paused.
    /// </summary>
    private void UpdateTimer() {
        if (!GameManager.Instance.isRacePaused) {
            GameManager.Instance.guiElements.inGameView.raceTime_min.text = GameManager.Instance.GetMinutesFromTime((totalTime - currentPauseTime));
            GameManager.Instance.guiElements.inGameView.raceTime_sec.text = GameManager.Instance.GetSecondsFromTime((totalTime - currentPauseTime));
            GameManager.Instance.guiElements.inGameView.raceTime_dec.text = GameManager.Instance.GetMillisecondsFromTime((totalTime - currentPauseTime));
        }
    }

    private void EvaluateDopplerEffect() {
        prevDopplerDistance = dopplerDistance;
        // Measured to a point 50 units below the listener.
        newDistance = Vector3.Distance(this.transform.position, wwiseListener.transform.position - Vector3.up * 50f);
        dopplerDistance = newDistance - prevDopplerDistance;
        AkSoundEngine.SetRTPCValue("doppler", dopplerDistance, this.gameObject);
    }

    /// <summary>
    /// Gives the pivot a short strafe boost of 12 for obstacles and 8 otherwise, cleared after 0.3
    /// s. It does not store newStatus, so callers that need it set overtakeStatus themselves.
    /// </summary>
    private void ActivateOvertakeHelper(OvertakeStatus newStatus) {
        if (overtakeStatus == newStatus || carPivot.firstStrafe == carPivot.secondStrafe) {
            return;
        }
        if (newStatus == OvertakeStatus.Obstacle) {
            carPivot.overtakeHelper = 12f;
            Invoke("StopOvertakeHelper", 0.3f);
        } else {
            carPivot.overtakeHelper = 8f;
            Invoke("StopOvertakeHelper", 0.3f);
        }
    }

    private void StopOvertakeHelper() {
        carPivot.overtakeHelper = 0f;
        // Also cancels any other pending call, so overlapping boosts end together.
        CancelInvoke("StopOvertakeHelper");
    }

    /// <summary>
    /// Each call restarts the 0.2 s brake window.
    /// </summary>
    private void DoForcedBrake() {
        forcedBrake = true;
        CancelInvoke("UnforceBrake");
        Invoke("UnforceBrake", 0.2f);
    }

    /// <summary>
    /// Slows the car on hits against the handled layers: 13 and 22 both divide velocity by 1.05 and
    /// accel by 1.5, 22 adding sparks and throttled sound. Layer 9 (cars) costs less accel and
    /// shoves the other body away.
    /// </summary>
    private void OnCollisionEnter(Collision coll) {
        if (coll.gameObject.layer == 13) {
            additiveDrag = 0f;
            myRigidbody.velocity = myRigidbody.velocity / 1.05f;
            tempAccel = (float)tempAccel / 1.5f;
        } else if (coll.gameObject.layer == 22) {
            if (impactTimer == 0) {
                AkSoundEngine.PostEvent("impact_environment", this.gameObject);
                impactTimer = impactWait;
            }
            particleSpark.gameObject.transform.position = coll.contacts[0].point;
            particleSpark.Emit(1);
            additiveDrag = 0f;
            myRigidbody.velocity = myRigidbody.velocity / 1.05f;
            tempAccel = (float)tempAccel / 1.5f;
        } else if (coll.gameObject.layer == 9) {
            additiveDrag = 0f;
            tempAccel = (float)tempAccel / 1.1f;
            if (impactTimer == 0) {
                AkSoundEngine.PostEvent("impact_car", this.gameObject);
                impactTimer = impactWait;
            }
            particleSpark.gameObject.transform.position = coll.contacts[0].point;
            particleSpark.Emit(1);
            // Horizontal push of 200 away from this car. This assumes the other collider has a
            // Rigidbody.
            Vector3 sumForce = coll.rigidbody.position - myRigidbody.position;
            sumForce.y = 0;
            coll.rigidbody.AddForce(sumForce.normalized * 200f);
            // Before the first waypoint, bumping a car whose name contains human moves this car to
            // the center lanes.
            if (justStarted) {
                if (coll.gameObject.name.ToLower().Contains("human")) {
                    ActivateOvertakeHelper(OvertakeStatus.Overtake);
                    carPivot.DoStrafe(CarPivot.LaneType.Center, CarPivot.LaneType.Center);
                }
            }
        }
    }

    /// <summary>
    /// Layer 12 lines count laps and end the race. Other layers drive lane strafes, AI braking
    /// zones, camera angles, wood sound and water state.
    /// </summary>
    private void OnTriggerEnter(Collider coll) {
        if (coll.gameObject.layer == 12) {
            float timeMeasure = Time.unscaledTime;
            if (isDemoAI) {
                // Demo AI never counts laps. At EndLine it jumps back to Position_0 at rest and
                // re-searches the whole spline.
                if (coll.gameObject.name == "EndLine") {
                    Transform to = GameObject.Find("Position_0").transform;
                    this.transform.position = to.position;
                    this.transform.rotation = to.rotation;
                    prevPosition = to.position;
                    myRigidbody.velocity = Vector3.zero;
                    myRigidbody.angularVelocity = Vector3.zero;
                    oldPercent = -1f;
                    percent = trackSpline.GetClosestPointParam(carCollider.transform.position, 3, 0, 1f, 0.001f);
                }
                return;
            }
            if (halfTrackDone) {
                halfTrackDone = false;
                // On the first crossing currentLap is 0, so no time is stored. Example with 3
                // laps: crossings 1 to 3 set laps 1 to 3, and crossing 4 stores lap 3 and
                // finishes, leaving three lap times.
                lapTime = timeMeasure - lapStartTime - totalPauseTime;
                if ((int)currentLap > 0) {
                    lapStartTime = timeMeasure;
                    totalPauseTime = 0f;
                    lapTimes.Add(lapTime);
                }
                if ((int)currentLap < (int)GameManager.Instance.selectedTrack.trackLaps) {
                    currentLap = (int)currentLap + 1;
                    if (!AI) {
                        if ((int)GameManager.Instance.selectedTrack.trackLaps == 1) {
                            GameManager.Instance.guiElements.inGameView.UpdateLaps(1, 1, true);
                        } else {
                            GameManager.Instance.guiElements.inGameView.UpdateLaps((int)currentLap, (int)GameManager.Instance.selectedTrack.trackLaps, false);
                        }
                        if ((int)currentLap == (int)GameManager.Instance.selectedTrack.trackLaps && (int)GameManager.Instance.selectedTrack.trackLaps > 1) {
                            // The final lap sound plays only on races with more than one lap.
                            AkSoundEngine.PostEvent("final_lap", this.gameObject);
                        }
                    }
                } else {
                    if (recorderAI) {
                        if (coll.gameObject.name == "EndLine") {
                            Transform to = GameObject.Find("Position_0").transform;
                            this.transform.position = to.position;
                            this.transform.rotation = to.rotation;
                            prevPosition = to.position;
                            myRigidbody.velocity = Vector3.zero;
                            myRigidbody.angularVelocity = Vector3.zero;
                            oldPercent = -1f;
                            percent = trackSpline.GetClosestPointParam(carCollider.transform.position, 3, 0, 1f, 0.001f);
                        }
                        return;
                    }
                    canDrive = false;

                    GameManager.Instance.finishGrid.Add(this);
                    // 1-based, from the order of arrival in the shared finishGrid.
                    arrivePosition = GameManager.Instance.finishGrid.Count;

                    if (GameObject.Find("FinishStage")) {
                        // Places 5 and later all share EndPosition_4.
                        finishTarget = GameObject.Find("EndPosition_" + Mathf.Clamp((int)arrivePosition, 0, 4)).transform;
                        // Glide speed is kept between 5 and 80 in the direction of travel.
                        finishDelta = myRigidbody.velocity.normalized * Mathf.Clamp(myRigidbody.velocity.magnitude, 5f, 80f);
                        finishRotation = transform.rotation;
                        distanceToFinishTarget = Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(finishTarget.position.x, finishTarget.position.z));
                        goToFinishTarget = true;
                        // The layer change and disabled MeshCollider keep the gliding car out of
                        // further collisions.
                        this.gameObject.layer = 21;
                        carCollider.GetComponent<MeshCollider>().enabled = false;
                    }

                    // Once any human car is in the grid, every finished car shrinks its lights.
                    // Later finishers repeat this, and cars already shrinking ignore it.
                    foreach (CarBehavior c in GameManager.Instance.finishGrid) {
                        if (!c.AI) {
                            foreach (CarBehavior cb in GameManager.Instance.finishGrid) {
                                cb.ShrinkHeadlights();
                            }
                            break;
                        }
                    }

                    // Delays order the wrap-up: kilometres at 1.8 s, ConsumeValues at 2 s,
                    // FinishRace at 2.4 s, engine stop at 2.5 s.
                    Invoke("StopEngine", 2.5f);
                    if (AI && GameManager.Instance.currentGameMode == GameManager.GameMode.Simulation) {
                        SimulationSystem.Instance.Arrived(totalTime);
                    }
                    if (AI && GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRaceV2) {
                        float debTotalTime = (float)System.Math.Round((decimal)totalTime, 3);
                        GameManager.Instance.Log("Cpu total time: " + debTotalTime);
                    } else if (!AI) {
                        // End of the race
                        GameManager.Instance.pauseManager.canPause = false;
                        GameManager.Instance.pauseManager.isPaused = false;
                        AkSoundEngine.PostEvent("race_end", GameManager.Instance.gameObject);
                        GameManager.Instance.guiElements.inGameView.animCount_finish.DoFadeIn();

                        if (GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial) {
                            GameManager.Instance.guiElements.inGameView.pauseButtonAnimator.DoFadeOut();
                        }
                        if (GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial) {
                            Invoke("SaveKMs", 1.8f);
                        }
                        if (GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial) {
                            GetComponent<CarPerformance>().Invoke("ConsumeValues", 2f);
                        }
                        raceManager.StopObstacles();
                        Invoke("FinishRace", 2.4f);
                        cam.cameraMode = ChaseCamera.CameraMode.Finish;

                        if (GameObject.Find("StartGrid")) {
                            PlayerCamera plc = GameObject.Find("StartGrid").GetComponent<RaceManager>().playerCamera;
                            if (plc != null) {
                                plc.playerCameraMode = PlayerCamera.PlayerCameraMode.Finished;
                            }
                        }
                    }
                }
                return;
            }
        } else {
            // Waypoints set the pivot's lanes only while driving, and the first one ends
            // justStarted.
            if (coll.gameObject.layer == 8 && canDrive) {
                justStarted = false;
                TrackWaypoint tw = coll.gameObject.GetComponent<TrackWaypoint>();
                carPivot.DoStrafe(tw.firstLane, tw.secondLane);
                return;
            } else if (coll.gameObject.layer == 20 && AI && (float)speed > 25f) {
                // AI cars faster than 25 lose gas briefly in these zones.
                DoForcedBrake();
                return;
            } else if (coll.gameObject.layer == 14 && !AI) {
                cam.StartRotationTowards(coll.GetComponent<TrackCamera>().camAngle);
                return;
            } else if (coll.gameObject.layer == 23) {
                // Names containing ON switch the state on. Any other name switches it off.
                if (coll.name.Contains("ON")) {
                    AkSoundEngine.PostEvent("wood_on", this.gameObject);
                } else {
                    AkSoundEngine.PostEvent("wood_off", this.gameObject);
                }
            } else if (coll.gameObject.layer == 4) {
                if (coll.name.Contains("ON")) {
                    inWater = true;
                } else {
                    inWater = false;
                }
            }
        }
    }

    private void ChangeToChaseCamera() {
        if (playerCamera && playerCamera.playerCameraMode == PlayerCamera.PlayerCameraMode.ThirdPerson) {
            playerCamera.DeactivateCamera();
        }
    }

    public void SaveKMs() {
        // Adds this race's raceProgress to the stored total and keeps it as the last value.
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetFloat("user_kms", CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetFloat("user_kms") + (float)raceProgress);
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetFloat("user_lastKms", (float)raceProgress);
    }

    /// <summary>
    /// Reports total time, compressed ghost samples and place to the RaceManager. Recording stops
    /// first so no more samples are added.
    /// </summary>
    private void FinishRace() {
        canRecordGhost = false;
        GameObject.Find("StartGrid").GetComponent<RaceManager>().PlayerFinished(totalTime, GameManager.Instance.CompressString(ghostData), arrivePosition);
        GameManager.Instance.Log("Total time: " + totalTime);
    }

    private void StopEngine() {
        AkSoundEngine.PostEvent("engine_panda_stop", this.gameObject);
    }

    private void OnDrawGizmos() {
        Gizmos.color = Color.green;
        Gizmos.DrawRay(ray);
        // The ray is drawn even before Init. The spline spheres need trackSpline.
        if (!trackSpline) {
            return;
        }
        if (AI && AIpivotPosition) {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(AIpivotPosition.transform.position, 0.4f);
            Gizmos.DrawWireSphere(AIpivotPositionFar, 0.4f);
        } else {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(trackSpline.GetPositionOnSpline((float)percent), 0.4f);
        }
    }

    /// <summary>
    /// Removes the objects created for this car outside its hierarchy (pivot, AI target, trail
    /// group) and stops its looping sounds.
    /// </summary>
    private void OnDestroy() {
        Destroy(carPivot.carPivot);
        Destroy(AIpivotPosition.gameObject);
        Destroy(skidmarkGroup);
        AkSoundEngine.PostEvent("engine_panda_stop", this.gameObject);
        AkSoundEngine.PostEvent("dirt_off", this.gameObject);
        AkSoundEngine.PostEvent("skid_stop", this.gameObject);
    }
}
