/*
 * Sways this object about the world forward axis by up to one degree each way, updated about
 * thirty times a second from Awake onward.
 */
using UnityEngine;

public class TreeWaving : MonoBehaviour 
{
	private Vector3 startingAngles;

	// Use this for initialization
	void Awake ()
	{
		startingAngles = transform.localEulerAngles;

		InvokeRepeating("Move", 0.0f, 0.033333335f);
	}
	
	private void Move()
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		// The position term adds a phase offset, so neighbouring objects sway out of step;
		// unscaled time keeps the motion going when timeScale is 0.
		float sinValue = Mathf.Sin (Mathf.Repeat (Time.unscaledTime * 2 + (transform.position.x + transform.position.z) / 40, 360));

		// Resetting to the starting angles first keeps the rotations from accumulating.
		transform.localEulerAngles = startingAngles;

		transform.RotateAround (transform.position, Vector3.forward, sinValue);
	}
}
