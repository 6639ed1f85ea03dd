/*
 * Once at start, lifts this object by the AudioListener object's local height.
 */
using UnityEngine;

public class ReverbZonePosition : MonoBehaviour {
	
	void Start() {
		this.transform.position += new Vector3(0f, GameObject.Find("AudioListener").transform.localPosition.y, 0f);
	}
}
