/*
 * Spins the object about the axes weighted by axisDir, from a random start angle on each weighted
 * axis, adding speed times each component in degrees every physics step.
 */
using UnityEngine;

public class AxisSpin : MonoBehaviour {

	public Vector3 axisDir;

	public float speed = 1F;

	// Use this for initialization
	void Awake () {
		transform.localEulerAngles += new Vector3(axisDir.x * Random.Range(0F, 360F), axisDir.y * Random.Range(0F, 360F), axisDir.z * Random.Range(0F, 360F));
	}
	
	void FixedUpdate () {
		transform.localEulerAngles += new Vector3(speed * axisDir.x, speed * axisDir.y, speed * axisDir.z);
	}
}
