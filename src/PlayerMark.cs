/*
 * Floats a name label and avatar above a car, turned to match the current camera and shown or
 * hidden by a smooth fade. Start clones the label and avatar materials and schedules two repeating
 * calls: a camera lookup and HalfUpdate. HalfUpdate applies the fade to scale and alpha, while
 * FadeIn and FadeOut only set the target and restart the ease.
 */
using UnityEngine;

public class PlayerMark : MonoBehaviour {

	public GameObject label;
	public GameObject avatarObject;
	public TextMesh text;
	public TextMesh shadowText;
	Material labelMaterial;
	Material avatarMaterial;
	float fadeValue;
	float fadeTarget;
	float fadeTime;
	
	public float size = 5;
	public float heightFromCar = 4.5f;

	GameObject cam;
	public GameObject camPlayer, camChase;

	void Start() {;
		labelMaterial = label.GetComponent<Renderer> ().material;
		avatarMaterial = avatarObject.GetComponent<Renderer> ().material;

		if (GameManager.Instance.currentGameMode != GameManager.GameMode.Off) {
			InvokeRepeating ("GetCam", 0, 0.1f);
		}

		InvokeRepeating ("HalfUpdate", 0, Time.fixedDeltaTime * 2f);
	}

	void GetCam() {
		// The lookup repeats every 0.1 s until ChaseCamera is found, and the next call then
		// cancels it.
		if (!cam) {
			cam = GameObject.Find ("ChaseCamera");
			camChase = cam;
		} else {
			CancelInvoke ("GetCam");
		}
	}

	public void GetPlayerCam() {
		print ("GETCAMMMMMPLAYERRRRRRRRRR");
		if(camPlayer != null) {
			cam = camPlayer;
			print ("CAM PLAYERRRRR NOT NULL");
		} else {
			cam = camChase;
			print ("CAM PLAYERRRRR  NULL");
		}

	}

	public void GetChaseCam() {
		cam = GameObject.Find ("ChaseCamera");
	}

	void HalfUpdate() {
		if (!gameObject.activeInHierarchy)
			return;

		if (cam) {
			transform.rotation = cam.transform.rotation;
		}
		
		// Scaling uses the previous fadeValue. A fully faded mark collapses to zero height and
		// zero label width.
		label.transform.localScale = new Vector3 (0.69f * fadeValue, 1, 1);
		transform.localScale = new Vector3 (size, size * fadeValue, size);
		transform.localPosition = new Vector3 (transform.localPosition.x, heightFromCar, transform.localPosition.z);

		// fadeTime climbs 0.06 per call, so after about 17 calls SmoothStep lands exactly on
		// fadeTarget.
		fadeValue = Mathf.SmoothStep (fadeValue, fadeTarget, fadeTime);
		fadeTime += 0.06f;
		fadeTime = Mathf.Clamp01 (fadeTime);
        
		if (fadeValue <= 0) {
			label.SetActive(false);
		} else {
			label.SetActive(true);
		}
			
		avatarMaterial.color = new Color (1, 1, 1, fadeValue);
		labelMaterial.color = new Color (labelMaterial.color.r, labelMaterial.color.g, labelMaterial.color.b, fadeValue);

	}

	public void ReceiveAvatar(Texture2D avatar) {
		// Needs Start to have already cached avatarMaterial.
		avatarMaterial.mainTexture = avatar;
	}

	public void SetColor(Color color) {
		// Alpha is kept as it is, because HalfUpdate drives it from fadeValue.
		labelMaterial.color = new Color (color.r, color.g, color.b, labelMaterial.color.a);
	}

	public void SetText(string txt) {
		text.text = txt;
		shadowText.text = txt;
	}

	public void FadeIn() {
		// The object is reactivated because HalfUpdate does nothing while it is inactive.
		gameObject.SetActive (true);
		fadeTarget = 1;
		fadeTime = 0;
	}

	public void FadeOut() {
		fadeTarget = 0;
		fadeTime = 0;
	}

}
