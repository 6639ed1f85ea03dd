using UnityEngine;

/// <summary>
/// After a one-second delay, outside Classic mode, finds the ChaseCamera. Every 0.2 s it keeps this
/// object active only while its renderer's centre lies within 300 units of the camera on the
/// horizontal XZ plane. In Classic mode cam stays unset and no checks run.
/// </summary>
public class EnvCheckCamera : MonoBehaviour {

	Transform cam;
	Renderer rend;

	// Use this for initialization
	void Start () {

		if (!GameManager.Instance.gameObject)
			return;

		Invoke ("BeginCheck", 1F);
	}
	
	void BeginCheck () {
	
		if(GameManager.Instance.currentGameMode != GameManager.GameMode.Classic){
			cam = GameObject.Find("ChaseCamera").transform;
		}
		if(cam){
			rend = GetComponent<Renderer>();
			InvokeRepeating("CheckVisibility", 0F, 0.2F);

		}
	}

	void CheckVisibility(){

		Vector2 camXZ = new Vector2(cam.position.x, cam.position.z);
		Vector2 pieceXZ = new Vector2(rend.bounds.center.x, rend.bounds.center.z);


		if(Vector2.Distance(camXZ, pieceXZ) < 300F){
			gameObject.SetActive(true);
		}else{
			gameObject.SetActive(false);
		}
		
	}
}
