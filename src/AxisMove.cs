/*
 * Slides the object along its forward, left or up direction by half of speed each physics step,
 * and snaps it back to startPos once the distance counted in progress passes limit. Awake first
 * pushes it ahead by offset and counts that toward progress.
 */
using UnityEngine;

public class AxisMove : MonoBehaviour {

	public float offset;

	public float speed = 1F;

	public float limit = 100F;

	public enum Axis {
		forward,
		left,
		up
	};

	public Axis axis;
	public Transform startPos;
	public float progress;

	void Awake(){

		switch(axis) {
		case Axis.forward:
			transform.position += transform.forward * offset * Mathf.Sign(speed);
			break;
			
		case Axis.left:
			transform.position += -transform.right * offset * Mathf.Sign(speed);
			break;
			
		case Axis.up:
			transform.position += transform.up * offset * Mathf.Sign(speed);
			break;
		}

		progress = offset;
	}

	void FixedUpdate () {
	

		switch(axis) {
		case Axis.forward:
			transform.position += transform.forward * (speed / 2);
			break;
			
		case Axis.left:
			transform.position += -transform.right * (speed / 2);
			break;
			
		case Axis.up:
			transform.position += transform.up * (speed / 2);
			break;
		}

		// Progress grows by the step size whichever way the object moves; e.g. speed 1 and offset
		// 0 reach 100.5 after 201 steps and reset to startPos.
		progress += Mathf.Abs(speed / 2);


		if (Mathf.Abs(progress) > limit){
			progress = 0F;
			transform.position = startPos.transform.position;
		}
	}
}
