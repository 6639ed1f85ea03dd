/*
 * Spins the object about Y, easing any speed above 1 back down.
 */
using UnityEngine;

public class GUICarTurntable : MonoBehaviour {

	public float speed = 1.0f;

	void FixedUpdate () {
		if(speed > 1.0f) speed -= 0.01f;
		transform.localEulerAngles += new Vector3(0, speed, 0);
	}
}
