/*
 * Runs an unattended camera tour: the camera drifts sideways every frame and jumps to the next
 * preset transform every panTime seconds. While it runs, a coroutine keeps switching GameManager's
 * scenery elements on or off by screen area, distance and facing, a few at a time. Each jump also
 * switches them at once by distance alone. During the Christmas event on quality levels above 1, a
 * snow emitter is placed near the camera after each jump.
 */
using UnityEngine;
using System.Collections;

public class DemoCamera : MonoBehaviour
{
    public Transform[] camPositions;
    public float camSpeed = 0.06f;
    public float panTime = 6f;

    [HideInInspector] public Camera cam;

    Rect checkArea;
    int currentPosition;
    GameObject snowEmitterObject;
    ParticleSystem snowEmitter;

    void Start() {
        cam = GetComponent<Camera>();

        if (camPositions.Length == 0) {
            // Destroy takes effect after this frame, so the rest of Start still runs.
            Destroy(this);
        }

        var w = (Screen.width / 2f);
        var h = (Screen.height / 2f);

        // A rect half a screen wider than the screen on each side; at 1920 by 1080, x spans -960
        // to 2880 and y spans -540 to 1620. yMin is set above yMax, which is why Contains below
        // passes true to accept an inverted rect.
        checkArea.yMin = Screen.height + h;
        checkArea.yMax = -h;
        checkArea.xMin = -w;
        checkArea.xMax = Screen.width + w;

        AttachSnowEmitter();
        StartUpdateElements();

        // ChangePosition advances before jumping, so this first call moves to index 1; with a
        // single position the camera stays put until the first repeat wraps it to index 0.
        if (camPositions.Length > 1) {
            ChangePosition();
        }

        InvokeRepeating("FadeOut", panTime, panTime);
    }

    public void AttachSnowEmitter () {
        if (
            GameManager.Instance.gameEvent ==
                GameManager.GameEvent.Christmas &&
            QualitySettings.GetQualityLevel() > 1) {
                snowEmitterObject = (GameObject)Instantiate(
                    Resources.Load("Prefabs/Racetrack/SnowEmitter"));
                snowEmitterObject.name = "SnowEmitter";
                snowEmitter = snowEmitterObject.GetComponent<ParticleSystem>();
                // Local simulation makes the flakes move with the emitter when it is repositioned.
                snowEmitter.simulationSpace =
                    ParticleSystemSimulationSpace.Local;
        }
    }

    void Update() {
        // Scales the step to a 60 fps frame: at 30 fps each frame moves twice camSpeed.
        var tranformeDelta = Time.deltaTime * 60f;
        transform.position += (transform.right * camSpeed) * tranformeDelta;
    }

    void FadeOut() {
        ChangePosition();
    }

    public void StartUpdateElements() {
        // Stopping by name first keeps only one copy of the coroutine running.
        StopCoroutine("UpdateElements");
        StartCoroutine("UpdateElements");
    }

    public void StopUpdateElements() {
        StopCoroutine("UpdateElements");
    }

    IEnumerator UpdateElements() {
        // Elements checked between pauses. With fewer than 100 elements, it drops to Count - 1 (at
        // least 1), so 40 elements give batches of 39.
        var maxCount = 100;
        if (GameManager.Instance.sceneryElements.Count < maxCount) {
            maxCount = Mathf.Max(1, GameManager.Instance.sceneryElements.Count - 1);
        }

        // Levels 0 to 4 set 380 to 500; any other level keeps 500.
        var maxDistance = 500;
        switch (QualitySettings.GetQualityLevel()) {
            case(0):
                maxDistance = 380;
                break;

            case(1):
                maxDistance = 410;
                break;

            case(2):
                maxDistance = 440;
                break;

            case(3):
                maxDistance = 470;
                break;

            case(4):
                maxDistance = 500;
                break;
        }

        for (var i = 0; i < GameManager.Instance.sceneryElements.Count; i++) {
            GameObject obj = (GameObject)
                GameManager.Instance.sceneryElements[i];

            if (obj) {
				Vector3 pos = cam.WorldToScreenPoint(obj.transform.position);

                // pos.z above 0 keeps only objects in front of the camera, since points behind it
                // still map to screen coordinates.
                if (
                    checkArea.Contains (new Vector2 (pos.x, pos.y), true) &&
                    Vector3.Distance(
                        transform.position, obj.transform.position)
                            < maxDistance
                    && pos.z > 0
                ) {
                    obj.SetActive(true);
				} else {
                    obj.SetActive(false);
                }
            }

            // Pauses at i 0 and at every maxCount-th element after it; 250 elements at maxCount
            // 100 pause at 0, 100 and 200.
            if (i % maxCount == 0) {
                yield return new WaitForSecondsRealtime(0.05f);
            }

            if (i >= GameManager.Instance.sceneryElements.Count - 1) {
                // Restarts at 0 after the loop's increment, so the scan never ends; an empty list
                // ends the loop at once.
                i = -1;
            }
        }
    }

    void ChangePosition () {
        currentPosition++;

        if (currentPosition >= camPositions.Length) {
            currentPosition = 0;
        }

        var pos = camPositions[currentPosition];
        transform.position = pos.position;
        transform.rotation = pos.rotation;

        // Uses a fixed 500 radius with no screen test, so scenery near the new spot is already on
        // before the coroutine reaches it.
        foreach (GameObject obj in GameManager.Instance.sceneryElements) {
            if (obj) {
                if (Vector3.Distance(
                    transform.position, obj.transform.position) < 500
                ) {
                    obj.SetActive(true);
                } else {
                    obj.SetActive(false);
                }
            }
        }

        if (snowEmitter) {
            snowEmitter.transform.position =
                transform.position +
                (transform.forward * 50f) +
                (transform.right * 20) +
                new Vector3 (0, 20f, 0);
        }
    }
}
