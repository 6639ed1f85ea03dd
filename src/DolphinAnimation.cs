/*
 * Moves the object along a spline and animates a swimming motion on five joints. Each physics step
 * advances a 0–1 spline position, places and orients the object there, and samples a point a
 * little further ahead. That point's sideways offset bends the front and back joints. A running
 * angle drives phase-shifted sine waves for the body, the tips and the hip.
 */
using UnityEngine;

public class DolphinAnimation : MonoBehaviour {

	public float speed = 0.2F;

	public Spline spline;
	private float angle;
	private float percent;

	private float nextPercent;

	private Vector3 nextPosition;

	#region joints
	[Header("Joints")]
	public GameObject joint_hip;
	public GameObject joint_front_tip;
	public GameObject joint_front;
	public GameObject joint_back;
	public GameObject joint_back_tip;
	#endregion

	// Use this for initialization
	void Start () {
		percent = Random.Range(0F, 100F);
	}

	void FixedUpdate () {

		if (!spline) {
			return;
		}

		// The parameter step is speed divided by spline.Length, so a longer spline advances in
		// smaller parameter steps; the random start from 0 to 100 is wrapped into 0–1 on the first
		// step.
		percent += speed / spline.Length ;		
		percent = Mathf.Repeat(percent, 1f);	

		nextPercent = Mathf.Repeat(percent + 10 / spline.Length , 1F); 	
		transform.position = spline.GetPositionOnSpline(percent);		

		nextPosition = spline.GetPositionOnSpline(nextPercent);
		transform.rotation = spline.GetOrientationOnSpline(percent);

		// In local space, x is how far the look-ahead point lies to the side; e.g. x = 0.5 gives
		// tiltMul 5 degrees of yaw on each joint pair.
		nextPosition = transform.InverseTransformPoint(nextPosition);

		angle += speed * 20F;

		float sinus = Mathf.Sin(angle * Mathf.Deg2Rad);
		// The tips lag the body wave by 140 degrees and the hip by 120, so the motion ripples
		// along the joints.
		float tipSinus = Mathf.Sin((angle - 140F) * Mathf.Deg2Rad);
		float halfSinus = Mathf.Sin((angle - 120F) * Mathf.Deg2Rad);

		float tiltMul = nextPosition.x * 10F;

		joint_back.transform.localEulerAngles = new Vector3(0F, 180F - tiltMul, sinus * 10F);
		joint_back_tip.transform.localEulerAngles = new Vector3(0F, 180F - tiltMul, -tipSinus * 40F);

		joint_front.transform.localEulerAngles = new Vector3(0F, 0F + tiltMul, sinus * 10F);
		joint_front_tip.transform.localEulerAngles = new Vector3(0F, 0F + tiltMul, -tipSinus * 20F);
		joint_hip.transform.localPosition = new Vector3(0F, -halfSinus / 2F, 0F);
		joint_hip.transform.localEulerAngles = new Vector3(0F, 90F, halfSinus * 5);
	}
}
