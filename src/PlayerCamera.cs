/*
 * Switches between a player camera held by this rig and the scene's ChaseCamera. Start looks up
 * scene objects and resources by name, applies the chase quality settings, and reopens the player
 * view if the saved preference asks for it. Each switch changes which camera is enabled, along
 * with shadow quality, fog, the car light texture, the mark's camera and the button sprite.
 * FixedUpdate makes the rig follow the human car. In Finished mode it instead flies the camera to
 * a finish target, and LateUpdate keeps a snow emitter ahead of the view.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PlayerCamera : MonoBehaviour
{
	public enum PlayerCameraMode { FirstPerson, ThirdPerson, Deactive, Finished};

    public int yToLook = 2; 	//Altura del punto que se mira desde la cámara de control (Cámara blanca de Car_Human)
    public int farClipPlane1 = 600;
    public int depthToReach1 = 0;
    /// <summary>
    /// Extra look height that grows by 0.04 per step during the finish shot.
    /// </summary>
    float pointYToLook = 0;

	public PlayerCameraMode playerCameraMode = PlayerCameraMode.Deactive;
	public Camera playerCamera;
	Camera playerCamera2;
    Camera chaseCamera;
    MeshRenderer humanCar;
    Transform humanCarTransform;
    Light sunLight;
	Vector3 prevRotation;
    float i = 0;
    float localYToReach;

    public Transform target;

    [HideInInspector]
	public GameObject finishTarget;
	float initTime;
	/// <summary>
	/// Progress of the finish fly-in. It starts above zero, so the first Slerp already moves the
	/// camera.
	/// </summary>
	float finishTime = 0.01f;
	float finishRotationTime;
	Transform finishStage;
			
	Vector3 startCameraPosition = new Vector3 (0.0f, 3.5f, -6.6f);
	bool changed = false;
	public PlayerMark playerMark;
	public GameObject renderMark;
	public bool init;

	float oldFogDensity;

	public CarBehavior[] cars;
	Material carLightMaterial;
	MeshRenderer[] meshCars;
	Texture carLights;
	Texture carLightsThirdPerson;

	ParticleSystem snowEmitter;
	GameObject snowEmitterObject;
	/// <summary>
	/// Toggled on each snow call, so the emitter is moved only every other call.
	/// </summary>
	bool canMoveSnowEmitter;
	CarBehavior carScript;

	void Start()
    {
		// This must run before QualitySettingChaseCamera, which sets shadow casting on these
		// renderers.
		FillCarsMeshRenderer ();
        // The rig's first child must hold the player camera.
        playerCamera = transform.GetChild(0).GetComponent<Camera>();
        playerCamera.farClipPlane = farClipPlane1;
        playerCamera.clearFlags = CameraClearFlags.Skybox;
		playerCamera.enabled = false;
		chaseCamera = GameObject.Find ("ChaseCamera").GetComponent<Camera> ();
        chaseCamera.enabled = true;
        finishTarget = GameObject.Find("CameraFinish");
        humanCarTransform = GameObject.Find("Car_HUMAN").transform;
        humanCar = humanCarTransform.Find("Car_Collider").transform.Find("Car_Model").GetComponent<MeshRenderer>();
        carScript = humanCarTransform.GetComponent<CarBehavior> ();
		carLightMaterial = Resources.Load<Material> ("Materials/MAT_CarLights");
		carLights = Resources.Load<Texture> ("Images/CarLights");
		carLightsThirdPerson = Resources.Load<Texture> ("Images/CarLightsThirdPerson");
        target = humanCarTransform;
        localYToReach = transform.position.y;
        finishStage = GameObject.Find("FinishStage").transform;
		oldFogDensity = RenderSettings.fogDensity;

		QualitySettingChaseCamera ();

		// A saved value of 1 reopens the player view. This check comes after every lookup that
		// SwitchMode needs.
		if (PlayerPrefs.GetInt ("player_camera_enable") == 1) {
			SwitchMode ();
		}

		snowEmitterObject = GameObject.Find ("SnowEmitter");
		if (snowEmitterObject) {
			snowEmitter = snowEmitterObject.GetComponent<ParticleSystem> ();
		}
	}

	void FillCarsMeshRenderer() {
		// Each car must have Car_Collider/Car_Model with a MeshRenderer.
		meshCars = new MeshRenderer[cars.Length];
		for (int i = 0; i < cars.Length; i++) {
			meshCars [i] = cars[i].transform.Find ("Car_Collider").transform.Find ("Car_Model").GetComponent<MeshRenderer> ();
		}
	}

	void DeactivateCarsShadow() {
		foreach (MeshRenderer m in meshCars) {
			m.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;		
		}
	}

	void ActivateCarShadow() {
		foreach (MeshRenderer m in meshCars) {
			m.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;		
		}
	}

	//Método al hacer click en el botón de cámara del SingleRace
	public void SwitchModeButtonPressed() {
		AkSoundEngine.PostEvent ("click_play", GameManager.Instance.gameObject);
		SwitchMode();
	}
		
	//Método encargado del cambio de cámaras entre primera persona y tercera persona
	public void SwitchMode() {
		// Deactive and ThirdPerson alternate, and FirstPerson moves to ThirdPerson. Finished
		// matches no case, so nothing changes.
		switch (playerCameraMode) {
			case PlayerCameraMode.Deactive:
				playerCameraMode = PlayerCameraMode.ThirdPerson;
				playerCamera.enabled = true;
				playerCamera.depth = depthToReach1;
				playerCamera.transform.localPosition = startCameraPosition;
                playerCamera.transform.localRotation = Quaternion.Euler(new Vector3(19.5f, 0, 0));
                chaseCamera.enabled = false;
				QualitySettingPlayerCamera ();
			if(playerMark != null) {
				playerMark.GetPlayerCam ();
			}
			RenderSettings.fogDensity = 0.004f;
			PlayerPrefs.SetInt ("player_camera_enable", 1);
			// carLightMaterial is a loaded material asset, so the texture swap reaches every
			// renderer that shares it.
			carLightMaterial.SetTexture ("_MainTex", carLightsThirdPerson);
			GameManager.Instance.guiElements.singleRaceView.buttonThirPersonImage.GetComponent<Image> ().sprite = Resources.Load<Sprite> ("Images/button_player_camera_start");
                break;

			case PlayerCameraMode.FirstPerson:
				playerCameraMode = PlayerCameraMode.ThirdPerson;
				playerCamera.enabled = true;
                playerCamera.depth = depthToReach1;
				// This placement is closer and lower than startCameraPosition. Fog, the saved
				// preference and the button are left as they are.
				playerCamera.transform.localPosition = new Vector3 (0, 2.66f, -5.42f);
                playerCamera.transform.localRotation = Quaternion.Euler(new Vector3(16.74f, 0, 0));
                chaseCamera.enabled = false;
				QualitySettingPlayerCamera ();
				break;

			case PlayerCameraMode.ThirdPerson:
				playerCameraMode = PlayerCameraMode.Deactive;
                playerCamera.enabled = false;
				playerCamera.depth = -2;
				chaseCamera.enabled = true;
				QualitySettingChaseCamera ();

                if (sunLight != null)
                {
                    sunLight.shadowStrength = 0.3f;
                }
					
			if(playerMark != null) {
				playerMark.GetChaseCam ();
			}

			carLightMaterial.SetTexture ("_MainTex", carLights);

                // Restores the fog density read in Start.
                RenderSettings.fogDensity = oldFogDensity;
			PlayerPrefs.SetInt ("player_camera_enable", 0);
			GameManager.Instance.guiElements.singleRaceView.buttonThirPersonImage.GetComponent<Image> ().sprite = Resources.Load<Sprite> ("Images/button_chase_camera_start");
                break;

		}
    }

	/// <summary>
	/// Does the same reset as the ThirdPerson branch of SwitchMode, but keeps the saved preference
	/// and the button sprite.
	/// </summary>
	public void DeactivateCamera() {
		playerCameraMode = PlayerCameraMode.Deactive;
		playerCamera.enabled = false;
		playerCamera.depth = -2;
		chaseCamera.enabled = true;
		QualitySettingChaseCamera ();

		if (sunLight != null) {
			sunLight.shadowStrength = 0.3f;
		}

		if(playerMark != null) {
			playerMark.GetChaseCam ();
		}
		carLightMaterial.SetTexture ("_MainTex", carLights);
		RenderSettings.fogDensity = oldFogDensity;
	}

	void QualitySettingChaseCamera() {
		
		// These are global quality settings. Distance 180 stays for levels above 4, which also
		// keep their current resolution.
		QualitySettings.shadowCascades = 0;
		QualitySettings.shadowProjection = ShadowProjection.CloseFit;
		QualitySettings.shadowDistance = 180;
		QualitySettings.vSyncCount = 1;

		ActivateCarShadow ();

		switch (QualitySettings.GetQualityLevel ()) {

		// Levels 0 and 1 turn shadows off with a zero distance.
		case 0:
			QualitySettings.shadowResolution = ShadowResolution.Low;
			QualitySettings.shadowDistance = 0;
			break;
		case 1:
			QualitySettings.shadowResolution = ShadowResolution.Low;
			QualitySettings.shadowDistance = 0;
			break;
		case 2:
			QualitySettings.shadowResolution = ShadowResolution.Low;
			QualitySettings.shadowDistance = 180;
			break;
		case 3:
			QualitySettings.shadowResolution = ShadowResolution.Low;
			QualitySettings.shadowDistance = 190;
			break;
		case 4:
                print("case 4");
			QualitySettings.shadowResolution = ShadowResolution.Medium;
			QualitySettings.shadowDistance = 200;
			break;
		}
	}

	void QualitySettingPlayerCamera() {

        // Car shadows are turned off in this view. Levels 0 and 1 keep the resolution and distance
        // left by the last chase setup.
        QualitySettings.shadowProjection = ShadowProjection.StableFit;
        DeactivateCarsShadow ();

		switch (QualitySettings.GetQualityLevel ()) {
		case 0:
			break;
		case 1:
			break;
		case 2:
			// The close camera uses shorter distances with High resolution: 80, 100 or 120 units
			// for levels 2 to 4.
			QualitySettings.shadowResolution = ShadowResolution.High;
			QualitySettings.shadowDistance = 80;
			break;
		case 3:
			QualitySettings.shadowResolution = ShadowResolution.High;
			QualitySettings.shadowDistance = 100;
			break;
		case 4:
                print("case 4");
			QualitySettings.shadowResolution = ShadowResolution.High;
			QualitySettings.shadowDistance = 120;
			break;
		}
	}

	void FixedUpdate() {
		if (playerCameraMode == PlayerCameraMode.Finished) {
			UpdateFinishMode ();
			return;
		}

        //Here's the solution to camera shaking
        Vector3 finalPosition = new Vector3((float)Math.Truncate(100 * Mathf.SmoothStep(transform.position.x, humanCarTransform.position.x, 0.7f)) / 100f, humanCarTransform.position.y, (float)Math.Truncate(100 * Mathf.SmoothStep(transform.position.z, humanCarTransform.position.z, 0.7f)) / 100f);

        // Pitch and yaw follow the car; roll is dropped.
        Vector3 rotationToApply = humanCarTransform.eulerAngles;
        rotationToApply.z = 0;
        // finalPosition moves x and z 78.4% of the way to the car, since SmoothStep at 0.7 gives
        // 3·0.49 − 2·0.343. Both are then truncated to two decimals, so 12.3456 becomes 12.34. The
        // y value copies the car's exactly.
        transform.position = finalPosition;
        transform.rotation = Quaternion.Euler(rotationToApply);

        Vector3 pointToLook = humanCarTransform.position + new Vector3(0, yToLook, 0);
        // The child camera keeps its local offset and aims yToLook units above the car.
        playerCamera.transform.LookAt (pointToLook);
	}

	void LateUpdate() {
		// Snow follows the camera only while a player camera mode is in use and an emitter exists.
		if (playerCameraMode != PlayerCameraMode.Deactive &&
			playerCameraMode != PlayerCameraMode.Finished &&
			snowEmitterObject) {
			PlaceSnowOnTarget ();
		}
	}

	void PlaceSnowOnTarget() {
		canMoveSnowEmitter = !canMoveSnowEmitter;
		if (snowEmitterObject && canMoveSnowEmitter) {
			// The emitter is placed 30 units up and 60 ahead of the camera. It emits 6 particles
			// above speed 20, 2 above speed 10, and none at 10 or below.
			snowEmitterObject.transform.position = playerCamera.transform.position + Vector3.up * 30f + playerCamera.transform.forward * 60f;
			if (carScript.speed > 20) {
				snowEmitter.Emit (6);
			} else if (carScript.speed > 10) {
				snowEmitter.Emit (2);
			}
		}
	}

	void UpdateFinishMode() {
		if (!finishTarget) {
			return;
		}

		// The camera is detached so the rig's car-following no longer carries it.
		if (playerCamera.transform.parent != null) {
			playerCamera.transform.parent = null;
		}

		// finishTime rises 0.001 per step, and the Slerp factor is finishTime / 1.3, which is
		// about 0.0077 on the first step.
		finishTime += 0.001f;
		playerCamera.transform.position = Vector3.Slerp (playerCamera.transform.position, finishTarget.transform.position, finishTime / 1.3f);

        playerCamera.fieldOfView = Mathf.SmoothStep(playerCamera.fieldOfView, 30, 0.2f);
		playerCamera.nearClipPlane = Mathf.SmoothStep (playerCamera.nearClipPlane, 1, 0.1f);
		playerCamera.farClipPlane = 1500;
		RenderSettings.fogDensity = Mathf.SmoothStep (RenderSettings.fogDensity, 0.003f, 0.1f);

		// For about 77 steps, from 0.01 to 0.087, the camera tilts up over the car as the look
		// height rises to about 6 units. After that it turns toward finishTarget's rotation with a
		// Lerp factor that grows 0.001 per step.
		if (finishTime <= 0.087f) {
			pointYToLook += 0.04f;
			Vector3 pointToLook = humanCarTransform.position + new Vector3 (0, 3 + pointYToLook, 0);
			playerCamera.transform.LookAt (pointToLook);
			finishRotationTime = 0.001f;
		} else {
			finishRotationTime += 0.001f;
			playerCamera.transform.rotation = Quaternion.Lerp (playerCamera.transform.rotation, finishTarget.transform.rotation, finishRotationTime);
		}

		canMoveSnowEmitter = !canMoveSnowEmitter;
		if (snowEmitterObject && canMoveSnowEmitter) {
			// Snow is held 22 units above the finish stage and moved every other step.
			snowEmitterObject.transform.position = finishStage.transform.position + new Vector3(0, 22, 0);
		}

	}
}
