/*
 * Turns this marker to match the chase camera. It polls every 0.1 s for an object named
 * ChaseCamera, stops polling once found, then copies its rotation each physics step; nothing
 * happens when the game mode is None.
 */
using UnityEngine;

public class TutorialMarker : MonoBehaviour {
	
	private GameObject cam;
	
	// Use this for initialization
	void Start() {
		if(GameManager.Instance.currentGameMode == GameManager.GameMode.None) {
			return;
		}
		this.InvokeRepeating("GetCam", 0f, 0.1f);
	}
	
	private void GetCam() {
		if(!this.cam) {
			this.cam = GameObject.Find("ChaseCamera");
		}
		else {
			this.CancelInvoke("GetCam");
		}
	}
	
	void FixedUpdate() {
		if(this.cam) {
			this.transform.rotation = this.cam.transform.rotation;
		}
	}
}
