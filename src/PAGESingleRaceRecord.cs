/*
 * Turns two ray images in opposite directions each physics step, by 0.3 and 0.2 degrees.
 */
using UnityEngine;
using UnityEngine.UI;

public class PAGESingleRaceRecord : MonoBehaviour {

	[Header("Rays")]
	public Image rays1;
	public Image rays2;
	
	void FixedUpdate () {
		rays1.transform.localEulerAngles += new Vector3(0,0,-0.3f);
		rays2.transform.localEulerAngles += new Vector3(0,0,0.2f);
	}
}
