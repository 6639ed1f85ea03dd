/*
 * Replays a recorded run as a ghost car along the track spline. The recording is a comma-separated
 * list of track fractions. InitGhost picks the colour and label and decompresses and parses that
 * list into posList. StartGhost checks that there is data to play and starts playback. FixedUpdate
 * then takes one sample every third physics step, steers the body toward it, and fades the
 * material and the PlayerMark created in Awake. The call order is Awake, then InitGhost, then
 * StartGhost; StopGhost ends playback.
 */
using UnityEngine;
using System;

public class GhostBehavior : MonoBehaviour {

	public Material ghostMaterial;
	public GameObject effects;

    [HideInInspector] public bool active;
    [HideInInspector] public Color mainColor;
    [HideInInspector] public GhostMode ghostMode;

    [HideInInspector] public float[] posList;
	[HideInInspector] public bool initialized;

	private int posCount;
	private int timer;
	private float alpha;
	private bool ghostFixedUpdate;

	Spline spline;
	Quaternion targetRotation;
	PlayerMark playerMark;
	Vector3 nextPoint, targetPosition, VY;
	/// <summary>
	/// spaceGain is a look-ahead in spline length units. stepGain is the sample index where
	/// playback starts.
	/// </summary>
	float spaceGain = 1; int stepGain = 3;
	string ghostData = string.Empty;

	[HideInInspector]
	public enum GhostMode {
        LocalBest,
        LocalPrize,
        LocalTour,
        WorldBest,
        Next,
        Rival,
        Off
        }
	
	void Awake() {
		// Without a manager, or in a mode with no ghosts, the object is removed. Destroy is
		// deferred, so the return is what stops the setup.
		if (!GameManager.Instance) {
			Destroy (gameObject);
		} else {
			if (GameManager.Instance.currentGameMode == GameManager.GameMode.Off ||
                GameManager.Instance.currentGameMode == GameManager.GameMode.Simulation) {
				Destroy (gameObject);
				return;
			}

			AddPlayerMark ();
			// The ghost is detached so it moves in world space, while the mark created just before
			// stays its child.
			transform.SetParent (null);
            spline = GameObject.Find("TrackSpline").GetComponent<Spline>();
        }
	}

	public void InitGhost(GhostMode mode, Texture2D avatar, string data) {
		// Off matches no case, so the colour and label stay as they were.
		switch (mode) {

        case GhostMode.LocalBest :
			mainColor = new Color (1f, 0.66f, 0f, 1f);
			playerMark.SetText (LanguageManager.Instance.GetLocalizedString("pr_race_ghost_local").ToUpper());
			break;

        case GhostMode.LocalPrize:
                mainColor = new Color(0.1f, 0.5f, 0.0f, 1f);
                playerMark.SetText(LanguageManager.Instance.GetLocalizedString("pr_race_ghost_local").ToUpper());
            break;

        case GhostMode.LocalTour:
                mainColor = new Color(1f, 0.66f, 0f, 1f);
                playerMark.SetText(LanguageManager.Instance.GetLocalizedString("pr_race_ghost_tour").ToUpper());
            break;

        case GhostMode.WorldBest:
            mainColor = new Color(1f, 0, 0, 1f);
            playerMark.SetText (LanguageManager.Instance.GetLocalizedString("pr_race_ghost_best").ToUpper());
			break;

        case GhostMode.Next :
			mainColor = new Color(0, 0.2f, 1f, 1f);
			playerMark.SetText (LanguageManager.Instance.GetLocalizedString("pr_race_ghost_next").ToUpper());
			break;

        case GhostMode.Rival:
            mainColor = new Color(1f, 0, 0, 1f);
            playerMark.SetText(LanguageManager.Instance.GetLocalizedString("pr_race_ghost_rival").ToUpper());
            break;
        }

		if (string.IsNullOrEmpty (data)) {
			ghostData = string.Empty;
		} else {
			ghostData = GameManager.Instance.DecompressString(data.Replace(' ', '+'));
        }

        GameManager.Instance.Log (ghostData);

		playerMark.ReceiveAvatar (avatar);
		playerMark.SetColor (mainColor);
		ghostMaterial.color = new Color (mainColor.r, mainColor.g, mainColor.b, 0.7f);

		posList = new float[0];

		if (!string.IsNullOrEmpty (data)) {
			string[] points = ghostData.Split (new char[]{ ',' });
			posList = new float[points.Length];
			for (int i = 0; i < points.Length; i++) {
				// Invariant culture keeps '.' as the decimal mark. An entry that cannot be parsed
				// throws before initialized is set, so StartGhost will then destroy the ghost.
				posList [i] = float.Parse (points [i], System.Globalization.CultureInfo.InvariantCulture);
			}
		}

		initialized = true;

		if (!string.IsNullOrEmpty (ghostData)) {
			GameManager.Instance.Log ("Ghost correctly initialized with " + posList.Length.ToString () + " total steps. " + "[Click for decompressed ghost data]\n\n" + ghostData);
		} else {
			GameManager.Instance.Log ("No ghost or rival data for this racetrack.");
		}
	}

	void AddPlayerMark() {
		GameObject temp = (GameObject)Instantiate (Resources.Load ("Prefabs/Cars/PlayerMark"));
		playerMark = temp.GetComponent<PlayerMark>();
		playerMark.heightFromCar = 2.5f;
		temp.transform.SetParent (transform);
		temp.transform.localPosition = new Vector3 (-4.3f, 2.5f, 0);
	}

	public void StartGhost() {
		if (!initialized) {
			GameManager.Instance.Log ("Cannot start non initialized ghost.");
			Destroy (gameObject);
			return;
		}

        // This tests the ghostMode field, which InitGhost does not set from its mode argument.
        if (ghostMode == GhostMode.Off) {
            Destroy(gameObject);
            return;
        }

		if (string.IsNullOrEmpty (ghostData)) {
			Destroy (gameObject);
			return;
		}

		// The body is placed on sample 0, but the per-step reading starts at index 3.
		posCount = stepGain;
		SetGhostToFirstPosition ();
		active = true;
		ghostFixedUpdate = true;
	}

	public void StopGhost() {
		if (playerMark) {
			playerMark.FadeOut ();
		}
		ghostFixedUpdate = false;
		ghostMaterial.color = new Color (0, 0, 0, 0);
		active = false;
	}

	void SetGhostToFirstPosition() {
		targetPosition = spline.GetPositionOnSpline(posList [0]);
		transform.position = targetPosition;
	}

	void FixedUpdate() {
		if (ghostFixedUpdate) {

			// One sample is used every third physics step, for example every 0.06 s at a 0.02 s
			// fixed step.
			timer = (int)Mathf.Repeat (timer, 3);
			if (timer == 0) {
				float pos = posList [posCount];
				// The target is one length unit ahead of the sample and the look point is two
				// ahead. With a length of 2000 and pos 0.9998, the target is 0.9998 + 0.0005 =
				// 1.0003, which Repeat wraps to 0.0003.
				float posToUse = Mathf.Repeat (pos + spaceGain / spline.Length, 1);
				float nextPosToUse = Mathf.Repeat (posList [posCount] + spaceGain * 2 / spline.Length, 1);
				targetPosition = spline.GetPositionOnSpline(posToUse);
				nextPoint = spline.GetPositionOnSpline(nextPosToUse);
				posCount++;

				// StopGhost blocks further steps, but the rest of this step still runs.
				if (posCount >= posList.Length) {
					StopGhost ();
				}

				// Over the last 30 samples, alpha drops 0.2 per sample and reaches 0 in five.
				// Elsewhere, once the sample is past the track start, alpha rises 0.1 per sample.
				if (posCount > posList.Length - 30) {
					if (alpha == 1 && playerMark) {
						playerMark.FadeOut ();
					}
					alpha -= 0.2f;
				} else {
					if (pos > 0.0001f) {
						if (alpha == 0 && playerMark) {
							playerMark.FadeIn ();
							playerMark.Invoke ("FadeOut", 5);
						}
						alpha += 0.1f;
					}
				}

				// Clamping pins alpha at exactly 0 or 1, which the equality checks above depend
				// on.
				alpha = Mathf.Clamp01 (alpha);
				Color c = ghostMaterial.color;
				ghostMaterial.color = new Color (c.r, c.g, c.b, alpha);

				// The mark reappears 100 samples before the end.
				if (posCount == posList.Length - 100) {
					playerMark.FadeIn ();
				}
			}
			timer++;
		}

		if (active) {
			effects.SetActive (true);
			// This runs every physics step. It eases the rotation toward the look point and keeps
			// only the yaw. It then smooth-damps toward the target, with VY carrying the velocity
			// from one call to the next.
			transform.rotation = Quaternion.Slerp (transform.rotation, Quaternion.LookRotation (nextPoint - transform.position), 0.35f);
			transform.localEulerAngles = new Vector3 (0, transform.localEulerAngles.y, 0);
			transform.position = Vector3.SmoothDamp (transform.position, targetPosition, ref VY, 0.12f);
		} else {
			effects.SetActive (false);
		}
	}
}
