/*
 * Rocks the object back and forth about one of its own axes. Start records the starting rotation
 * and a random phase, then HalfUpdate runs every 0.033 s (about 30 times a second). Each run
 * restores that rotation and turns it by offset plus a sine swing of size range; flag mode also
 * varies the speed and the amplitude slowly.
 */
using UnityEngine;

public class AxisBounce : MonoBehaviour {

	public float offset;

	public float speed = 0.5F;

	public float range = 1F;

	public enum Axis {
		forward,
		right,
		up
	};

	public Axis axis = Axis.right;
	public bool isFlag;
	private Vector3 rotAxis;
	private Quaternion startRot;

	private float angle;
	private float randomSpeedAngle;

	private float multiplier;

	private float tempRange;

	void Start () {
		startRot = transform.rotation;
		angle = Random.Range(0F, 360F);
		InvokeRepeating ("HalfUpdate", 0F, 0.033333335F);
	}

	void HalfUpdate(){

		angle += speed * 2F;

		if(isFlag){
			randomSpeedAngle += speed / 10F;
			// The extra step (2·sin)² lies between 0 and 4 degrees, and tempRange below moves
			// between two thirds and four thirds of range.
			float randomSinus = Mathf.Pow(Mathf.Sin(randomSpeedAngle * Mathf.Deg2Rad) * 2F, 2F);
			angle += randomSinus;
			tempRange = range  * (1F + Mathf.Sin(randomSpeedAngle * Mathf.Deg2Rad) / 3F);
		}else{
			tempRange = range;
		}

		// Restoring startRot first keeps the swing absolute, so rotations never pile up from call
		// to call.
		transform.rotation = startRot;
		multiplier = (Mathf.Sin(angle * Mathf.Deg2Rad)) * tempRange;

		if (axis == Axis.forward) {
			transform.RotateAround (transform.position, transform.forward, offset + multiplier);

		} else if(axis == Axis.right) {
			transform.RotateAround (transform.position, transform.right, offset + multiplier);
		} else if(axis == Axis.up) {
			transform.RotateAround (transform.position, transform.up, offset + multiplier);
		}



	}
}
