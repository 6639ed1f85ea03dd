/*
 * Drives the race camera around an anchor transform (virtualPoint) that follows the target car or,
 * in simulation, the average of all cars. Awake and Start return at once outside play mode;
 * otherwise they find the splines, target car, listener and, for the Christmas event, a snow
 * emitter. FixedUpdate runs the simulation mode or, for AI targets, the fixed mode, while
 * ManualUpdate dispatches on cameraMode when called from elsewhere. In normal play without the
 * third-person camera, a coroutine endlessly toggles scenery elements by whether they fall inside
 * a screen rectangle offset by the sun direction. StartRotationTowards sets the yaw turn that the
 * Fixed and Ahead modes ease through as the car moves.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class ChaseCamera : MonoBehaviour
{
    [Header("Setup")]
    public float gain;
    public CameraMode cameraMode;
    [Header("Debug")]
    public float testPercent;    
    public bool forceAllObjects;
    float rotationTarget;
    float rotationStart;
    float rotationSpeed;
    /// <summary>
    /// Progress of the current yaw turn; starting at 1 means no turn runs until
    /// StartRotationTowards resets it to 0.
    /// </summary>
    float t = 1;
    float yAngle;
    float finishTime;    
    Transform virtualPoint;
    Vector3 velocityVP;
    Vector3 velocityCS;
    Vector3 velocityL;
    private CarBehavior carScript;
    [HideInInspector]
    public GameObject finishTarget;
    Transform listener;
    Spline trackSpline;    
    Spline cameraSpline;
    public enum CameraMode {Fixed, Ahead, Dynamic, Finish };
    Transform target;
    Camera cameraScript;
    GameObject finishStage;
    ParticleSystem snowEmitter;
    GameObject snowEmitterObject;
    bool canMoveSnowEmitter;
    /// <summary>
    /// Anchor goal; Ahead mode smooths it across calls, so it must persist between them.
    /// </summary>
    Vector3 targetPos;

    ArrayList simCars = new ArrayList();

    /// <summary>
    /// Margins added on each side of checkArea, as fractions of the screen size; e.g. a 1920-pixel
    /// width gives about 835. Start scales both up at sunset and at night.
    /// </summary>
    float wGain = (float)Screen.width / 2.3f;
    float hGain = (float)Screen.height / 1.9f;
    /// <summary>
    /// Pixel distance checkArea is shifted along the sun-relative angle; raised to 330 at sunset.
    /// </summary>
    float extendShadow = 190;
    Rect checkArea;        
    Transform sunLight;
    float angleGain;
    float angleSin;
    float angleCos;

    void Awake()
    {
        // Check scene status
        if (!Application.isPlaying)
            return;

        // Modify pivot
        virtualPoint = new GameObject().GetComponent<Transform>();
        virtualPoint.name = "CameraVirtualPoint";
        trackSpline = GameObject.Find("TrackSpline").GetComponent<Spline>();
        try {
            // GameObject.Find returns null when nothing matches, so the access throws and is
            // swallowed, leaving cameraSpline null; Ahead and Dynamic modes then switch away.
            cameraSpline = GameObject.Find("CameraSpline").GetComponent<Spline>();            
        } catch {}


        // Set refs
        listener = transform.Find("AudioListener");
        cameraScript = GetComponent<Camera>();
        cameraScript.nearClipPlane = 10;
        sunLight = GameObject.Find("Sunlight").transform;
        
        // Instantiate snow emiter
        if (GameManager.Instance.gameEvent == GameManager.GameEvent.Christmas && QualitySettings.GetQualityLevel() > 1)
        {
            // finishStage is looked up only here, alongside the emitter, and UpdateFinishMode
            // reads it only when the emitter exists.
            finishStage = GameObject.Find("FinishStage");            
            snowEmitterObject = (GameObject)Instantiate(Resources.Load("Prefabs/Racetrack/SnowEmitter"));
            snowEmitterObject.name = "SnowEmitter";
            snowEmitter = snowEmitterObject.GetComponent<ParticleSystem>();                        
        }
    }

    void Start()
    {
        if (!Application.isPlaying)
            return;

        // Clean action
        this.transform.parent = null;

        // Set finish target
        finishTarget = GameObject.Find("CameraFinish");

        // Set target
        if (GameObject.Find("Car_HUMAN")) { target = GameObject.Find("Car_HUMAN").transform; }
        else { target = GameObject.Find("Car_CPU_0").transform; }
        carScript = target.GetComponent<CarBehavior>();

        // angle
        yAngle = rotationTarget;

        // Start type of update
        if (GameManager.Instance.currentGameMode != GameManager.GameMode.Simulation)
        {            
            // Scenery culling starts only outside simulation with the third-person camera off; in
            // the other cases element activity is left as it is.
            if (!GameManager.Instance.thirdPersonCameraEnabled)
            {                
                StartCoroutine("UpdateElements");
            }
        }
        else
        {
            // Get cars                 
            GameObject[] rootObjs = SceneManager.GetActiveScene().GetRootGameObjects();            
            foreach (GameObject obj in rootObjs)
            {
                // Simulation cars are the root objects on layer 9, collected once here and
                // averaged each physics step.
                if (obj.layer == 9)
                {
                    simCars.Add(obj);
                }
            }
        }
        
        // Adjust lights distance                        
        try
        {
            LightingManager lightManager = GameObject.Find("LightingManager").GetComponent<LightingManager>();
            // A missing LightingManager throws and is swallowed, keeping the default margins.
            // Sunset widens the margins by 1.6 and the shift to 330; night widens the margins by
            // 1.2 only.
            if (lightManager.dayTime == LightingManager.DayTime.Sunset)
            {
                extendShadow = 330;
                wGain = wGain * 1.6f;
                hGain = hGain * 1.6f;
            }
            else if (lightManager.dayTime == LightingManager.DayTime.Night)
            {
                wGain = wGain * 1.2f;
                hGain = hGain * 1.2f;
            }
        }
        catch
        {
        }
    }


    // Check valid objects
    IEnumerator UpdateElements()
    {        
        // Forcing activates every element once and ends the coroutine, so no culling happens
        // afterwards.
        if (forceAllObjects)
        {
            foreach (GameObject ele in GameManager.Instance.sceneryElements) { ele.SetActive(true); }
            yield break;
        }

        // Work with max 200 elements
        int maxCount = 200;
        // Yield stride is 200 elements, or count - 1 (at least 1) for smaller lists; e.g. 50
        // elements give 49, yielding at indices 0 and 49. With an empty list the loop never runs
        // and the coroutine ends.
        if (GameManager.Instance.sceneryElements.Count < maxCount)
            maxCount = Mathf.Max(1, GameManager.Instance.sceneryElements.Count - 1);            


        for (int i = 0; i < GameManager.Instance.sceneryElements.Count; i++)
        {            
            GameObject obj = (GameObject)(GameManager.Instance.sceneryElements[i]);
            if (obj)
            {
                Vector3 screenPos = cameraScript.WorldToScreenPoint(obj.transform.position);
                // An element is visible when its projected point lies inside checkArea (true also
                // accepts negative width or height), within 300 units of the camera, and in front
                // of it (z > 0). Null entries are skipped but still count toward the yield stride.
                if (checkArea.Contains(new Vector2(screenPos.x, screenPos.y), true)
                    && Vector3.Distance(transform.position, obj.transform.position) < 300 
                    && screenPos.z > 0)
                { obj.SetActive(true); }
                else
                { obj.SetActive(false); }
            }
            
            if (i % maxCount == 0)
                yield return new WaitForSecondsRealtime(1.0f / 60);
            // At the last index the area is recomputed and i is reset to -1, so after the
            // increment the scan restarts at 0 indefinitely.
            if (i >= GameManager.Instance.sceneryElements.Count - 1)
            {
                CalculateElementsViewArea();                
                i = -1;
            }            
        }
    }

    // Elements inside this area will be visible
    private void CalculateElementsViewArea()
    {
        // Angle from the camera's effective yaw (yAngle - 45, matching the camera's -45 local yaw
        // under the anchor) to the sun's yaw, kept in [0, 360); the added 360s keep the argument
        // positive before wrapping.
        angleGain = Mathf.Repeat(Mathf.Repeat(sunLight.localEulerAngles.y, 360) + 360 - (Mathf.Repeat(yAngle - 45, 360) + 360), 360);
        angleCos = Mathf.Cos(angleGain * Mathf.Deg2Rad);
        angleSin = Mathf.Sin(angleGain * Mathf.Deg2Rad);        
        // The rectangle is the screen grown by wGain and hGain on each side, placed from the car's
        // screen reference point and shifted extendShadow pixels by the angle's sine and cosine;
        // e.g. angleGain 90 moves it 190 left with no vertical shift.
        checkArea.x = -wGain + carScript.screenRefPoint.x - angleSin *  extendShadow;
        checkArea.y = -hGain + carScript.screenRefPoint.y - angleCos * extendShadow;
        checkArea.width = Screen.width + wGain * 2;
        checkArea.height = Screen.height + hGain * 2;
    }

    // Change current camera mode
    public void SwitchMode()
    {
        // Cycles Fixed, Ahead, Dynamic and back to Fixed; Finish is left unchanged, so once set it
        // stays.
        switch (cameraMode)
        {
            case CameraMode.Fixed:
                cameraMode = CameraMode.Ahead;                
                break;
            case CameraMode.Ahead:
                cameraMode = CameraMode.Dynamic;                
                break;
            case CameraMode.Dynamic:
                cameraMode = CameraMode.Fixed;
                break;
        }
    }
	void FixedUpdate ()
    {
        // Simulation and AI-target cameras update every physics step, the latter always in Fixed
        // mode whatever cameraMode holds; otherwise the camera moves only when ManualUpdate is
        // called.
        if (GameManager.Instance.currentGameMode == GameManager.GameMode.Simulation)
            UpdateSimulationMode();
        else if (carScript.AI)
            UpdateFixedMode();
    }

	public void ManualUpdate ()
    {	
		switch (cameraMode)
        {
            case CameraMode.Fixed:
                UpdateFixedMode();
                break;
            case CameraMode.Ahead:
                UpdateAheadMode();
                break;
            case CameraMode.Dynamic:
                UpdateDynamicMode();
                break;
            case CameraMode.Finish:
                UpdateFinishMode();
                break;
        }          
	}

    void UpdateSimulationMode()
    {
        // Simulation camera setup
        if (transform.parent != virtualPoint)
        {
            // Reparenting runs once per entry into this layout: listener 60 above the anchor,
            // camera at (45, 60, -45). A height of 60 over a horizontal distance of about 63.6
            // gives the 43° pitch, and -45° yaw faces the anchor, so the camera aims at it.
            listener.SetParent(virtualPoint);
            listener.localPosition = new Vector3(0, 60, 0);

            transform.SetParent(virtualPoint);
            transform.localPosition = new Vector3(45, 60, -45);
            transform.localEulerAngles = new Vector3(43, -45, 0);
        }

        // Calc average point
        Vector3 result = Vector3.zero;
        // With no cars the goal stays at the world origin.
        if (simCars.Count > 0)
        {
            foreach (GameObject ele in simCars)
            {
                result += ele.transform.position;
            }
            result = result / simCars.Count;
        }

        // Move the camera anchor
        virtualPoint.position = Vector3.SmoothDamp(virtualPoint.position, result, ref velocityVP, 0.010f);
        // A smooth time of 0.01 s makes the anchor follow almost immediately; its yaw is held at
        // yAngle.
        virtualPoint.localEulerAngles = new Vector3(0, yAngle, 0);
    }

    void UpdateFixedMode()
    {
        if (!target) { return; }

        if (transform.parent != virtualPoint)
        {
            listener.SetParent(virtualPoint);
            listener.localPosition = new Vector3(0, 60, 0);

            transform.SetParent(virtualPoint);
            transform.localPosition = new Vector3(45, 60, -45);
            transform.localEulerAngles = new Vector3(43, -45, 0);
        }

        // Orientation
        yAngle = Mathf.SmoothStep(rotationStart, rotationTarget, Mathf.Clamp01(t));
        // t advances by rotationSpeed times speed/80, so a turn progresses only while the car
        // moves and stalls at speed 0.
        t += rotationSpeed * ((float)carScript.speed / 80);
        


        // Move the camera anchor
        targetPos = target.transform.position + target.transform.forward * ((float)carScript.speed / 50);
        // The anchor leads the car by speed/50 units forward, at the car's own height.
        targetPos.y = target.transform.position.y;        
        virtualPoint.position = Vector3.SmoothDamp(virtualPoint.position, targetPos, ref velocityVP, 0.010f);        
        virtualPoint.localEulerAngles = new Vector3(0, yAngle, 0);
        PlaceSnowOnTarget();
    }

    void UpdateAheadMode()
    {
        if (!cameraSpline || !trackSpline || !target)
        {
            // Without both splines and a target this moves on to Dynamic, which switches again to
            // Fixed if the splines are still missing.
            SwitchMode();
            return;
        }

        if (transform.parent != virtualPoint)
        {
            listener.SetParent(virtualPoint);
            listener.localPosition = new Vector3(0, 60, 0);

            transform.SetParent(virtualPoint);
            transform.localPosition = new Vector3(45, 60, -45);
            transform.localEulerAngles = new Vector3(43, -45, 0);
        }
        
        // Orientation
        yAngle = Mathf.SmoothStep(rotationStart, rotationTarget, Mathf.Clamp01(t));
        t += rotationSpeed * ((float)carScript.speed / 80);

        // Move the camera anchor        
        gain = 6f + ((float)carScript.speed / 4);        
        // The goal lies 6 + speed/4 track units ahead, turned into a fraction by the spline length
        // and wrapped past the end; e.g. speed 40 on a 2000-unit spline gives 16 units, 0.008
        // ahead.
        targetPos = Vector3.SmoothDamp(targetPos, trackSpline.GetPositionOnSpline(Mathf.Repeat((float)carScript.percent + gain / trackSpline.Length, 1)), ref velocityCS, 0.100f);
        virtualPoint.position = Vector3.SmoothDamp(virtualPoint.position, targetPos, ref velocityVP, 0.010f);
        virtualPoint.localEulerAngles = new Vector3(0, yAngle, 0);

        // Snow control
        PlaceSnowOnTarget();

    }

    void UpdateDynamicMode()
    {
        if (!cameraSpline || !trackSpline || !carScript)
        {
            SwitchMode();
            return;
        }

        // The camera leaves the anchor to ride the camera spline, while the listener is moved
        // under the anchor.
        if (transform.parent != null)
        {
            transform.parent = null;
            listener.SetParent(virtualPoint);
        }

        // Move camera
        float percentCar = 0;
        percentCar = (float)carScript.percent;

        // Camera spline segments split track progress equally, with segment i covering [i/n,
        // (i+1)/n). E.g. 4 segments and car percent 0.6 select segment 2 with local fraction 0.4,
        // which is converted to a whole-spline parameter. If no segment matches, parameter 0 is
        // used.
        float segmentSizeCar = 1f / cameraSpline.SegmentCount;
        float controlPointPercentCar = 0;
        float cameraPosition = 0;
        for (int i = 0; i < cameraSpline.SegmentCount; i++)
        {
            if (percentCar < controlPointPercentCar + segmentSizeCar)
            {
                float percent = (percentCar - controlPointPercentCar) / segmentSizeCar;
                SplineSegment segment = cameraSpline.SplineSegments[i];
                cameraPosition = segment.ConvertSegmentToSplineParamter(percent);
                break;
            }
            controlPointPercentCar += segmentSizeCar;
        }        

        transform.position = Vector3.SmoothDamp(transform.position, cameraSpline.GetPositionOnSpline(cameraPosition), ref velocityCS, 0.200f);

        // Virtual point behaviour
        gain = 3f + ((float)carScript.speed / 1.5f);
        // The look-at point is 3 + speed/1.5 track units ahead of the car and is smoothed more
        // slowly (0.35 s) than the camera (0.2 s).
        virtualPoint.position = Vector3.SmoothDamp(virtualPoint.position, trackSpline.GetPositionOnSpline(Mathf.Repeat(percentCar + gain / trackSpline.Length, 1)), ref velocityVP, 0.350f);
        transform.LookAt(virtualPoint);

        // Audio listener
        listener.position = Vector3.SmoothDamp(listener.position, target.transform.position + target.transform.forward * ((float)carScript.speed / 50), ref velocityL, 0.100f);

        // Snow control
        PlaceSnowOnTarget();
    }

    void UpdateFinishMode()
    {
        if (!finishTarget) { return; }

        if (transform.parent != null)
        {
            transform.parent = null;
        }

        // finishTime grows 0.001 per call and is used as the fraction of the remaining gap
        // covered, so the approach speeds up. After 1000 calls it reaches 1 and the camera lands
        // on finishTarget; rotation uses finishTime / 1.6 and lags behind.
        finishTime += 0.001f;
        transform.position = Vector3.Slerp(transform.position, finishTarget.transform.position, finishTime);
        transform.rotation = Quaternion.Slerp(transform.rotation, finishTarget.transform.rotation, finishTime / 1.6f);

        // Tweak visuals
        cameraScript.nearClipPlane = Mathf.SmoothStep(cameraScript.nearClipPlane, 1, 0.1f);
        // SmoothStep with 0.1 moves each value 2.8% (3·0.1² − 2·0.1³) of the remaining gap per
        // call, toward a near clip plane of 1 and a fog density of 0.003.
        RenderSettings.fogDensity = Mathf.SmoothStep(RenderSettings.fogDensity, 0.003f, 0.1f);

        // The toggle is shared with PlaceSnowOnTarget, so the emitter moves every other call, to
        // 22 units above the finish stage.
        canMoveSnowEmitter = !canMoveSnowEmitter;

        if (snowEmitterObject && canMoveSnowEmitter)
        {
            Vector3 position = finishStage.transform.position + new Vector3(0, 22, 0);
            snowEmitterObject.transform.position = position;
        }
    }

    private void PlaceSnowOnTarget()
    {
        canMoveSnowEmitter = !canMoveSnowEmitter;

        if (snowEmitterObject && canMoveSnowEmitter)
        {
            // The emitter sits speed units ahead of the car and 10 up; it emits 2 particles above
            // speed 20, 1 above speed 10, and none otherwise.
            Vector3 position = target.transform.position + target.transform.forward * carScript.speed + new Vector3(0, 10, 0);
            snowEmitterObject.transform.position = position;

            if (carScript.speed > 20)
                snowEmitter.Emit(2);
            else if (carScript.speed > 10)
                snowEmitter.Emit(1);
        }
    }

    
    // Can Call from other scripts
    public void StartRotationTowards(float newRotation)
    {
        // Restarts the turn from the current yaw. rotationSpeed = 1/|difference| makes t reach 1
        // after |difference| units of accumulated speed/80; e.g. a 90° turn at speed 80 takes 90
        // calls.
        t = 0;
        rotationStart = yAngle;
        rotationTarget = newRotation;
        rotationSpeed = 1 / Mathf.Abs(yAngle - newRotation);
    }
}
