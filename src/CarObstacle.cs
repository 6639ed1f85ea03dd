/*
 * Drives an obstacle car along the track spline. Start moves the model under the collider, hides
 * its lights, places the car at its spline percent and registers it with the race manager. From
 * then on, FixedUpdate moves a target point along the spline and steers the rigidbody toward it,
 * offset by the lane. A raycast repeated every three physics steps sets the ground state, which
 * chooses between steering under light gravity and falling under heavier gravity. Layer 9
 * collisions above speed 10 cut drag and throttle, and Dissolve fades the car out and deactivates
 * it.
 */
using UnityEngine;

public class CarObstacle : MonoBehaviour {

	public enum Lane { Left, Center, Right };
	public Lane lane = Lane.Center;

	bool waitPlayerNear = true;
	public bool canDrive = false;
	public bool reverse = false;
	public LayerMask rayMask;
	public Shader ghostShader;

	/// <summary>
	/// Starting scale the headlight cone shrinks from during a dissolve; it is never read from the
	/// cone, so it stays at one.
	/// </summary>
	private Vector3 lightConeScale = Vector3.one;

	[HideInInspector]
	public Spline spline;
	[HideInInspector]
	public float percent = 0.5f;
	[HideInInspector]
	public GameObject carServiceLights;
	[HideInInspector]
	public GameObject carHeadlightCone;
	[HideInInspector]
	public GameObject carModel;
	GameObject carBrakeLights;
	[HideInInspector]
	public float speed;

	GameObject playerCar;
	Material carMaterial;

	Rigidbody myRigidbody;
	float alpha = 1f;
	bool grounded;

	Vector3 splinePoint;
	RaycastHit hit;
	Ray ray;
	public float carSpeed = 500;
	float tempDrag;
	float tempSpeed;

	float minDrag = 0.5f;
	float maxDrag = 15f;
	float gravityGrounded = 40f;
	float gravityJumping = 120f;
	float minPercent = 0;
	float maxPercent = 0;
	int impactTimer;
	/// <summary>
	/// Number of physics steps the impact sound stays silent after it plays, counted down once per
	/// FixedUpdate.
	/// </summary>
	int impactWait = 75;

	void Start(){

		carModel.transform.SetParent(transform.Find("Car_Collider"));
		carModel.transform.localPosition = Vector3.zero;
		carModel.transform.localEulerAngles = Vector3.zero;

		carServiceLights = carModel.transform.Find("ServiceLights").gameObject;
		carBrakeLights = carModel.transform.Find("BrakeLights").gameObject;
		carHeadlightCone = carServiceLights.transform.Find("LightCone").gameObject;
		// Only the light source is destroyed; the cone mesh stays so DoDissolve can shrink it.
		Destroy(carServiceLights.transform.Find("LightCone/Lightsource").gameObject);
		carServiceLights.SetActive(false);
		carBrakeLights.SetActive(false);

		playerCar = GameObject.Find("Car_HUMAN");

		myRigidbody = GetComponent<Rigidbody>();
		// The body stays kinematic until FixedUpdate releases it, so the car holds its placed pose
		// until it may drive.
		myRigidbody.isKinematic = true;

		tempDrag = maxDrag;
		spline = GameObject.Find("TrackSpline").GetComponent<Spline>();
		SetCarTransform();

		// Ground contact is refreshed every third physics step, not every FixedUpdate.
		InvokeRepeating ("CheckGround", 0f, Time.fixedDeltaTime * 3);

		GameObject.Find("StartGrid").GetComponent<RaceManager>().carObstacles.Add(this);  
	}

	void SetCarTransform(){

		// The car sits 0.3 above the spline point, and only the yaw of the spline orientation is
		// kept so the car stays level.
		transform.position = spline.GetPositionOnSpline(percent) + (Vector3.up * 0.3f);
		transform.rotation = spline.GetOrientationOnSpline(percent);

		transform.localEulerAngles = new Vector3(0f, transform.localEulerAngles.y, 0f);

		if (reverse) 		
			transform.localEulerAngles += new Vector3(0f, 180f, 0f);
		
	}

	void FixedUpdate(){

		// si puede conducir

		if (canDrive) {	
			// si es carrera single lap es distancia menor que 130
			if ((int)GameManager.Instance.selectedTrack.trackLaps == 1) {
				// si el jugador esta a menos de 130 metros
				if (Vector3.Distance (playerCar.transform.position, transform.position) < 130f) {			
					// salida disponible
					waitPlayerNear = false;
					myRigidbody.isKinematic = false;
				}
			} else {			
				// salida disponible
				waitPlayerNear = false;
				myRigidbody.isKinematic = false;
			}
		} 

		// no puede conducir
		else {		
			// Clearing canDrive stops the thrust, but a body that was already released stays
			// non-kinematic.
			waitPlayerNear = true;
		}

		// update speed
		speed = myRigidbody.velocity.magnitude;
		// Drag recovers by 0.2 per step, so after an impact sets it to 0.5, it takes about 73
		// steps ((15 - 0.5) / 0.2) before steering and thrust resume.
		tempDrag += 0.2f;
		tempDrag = Mathf.Clamp (tempDrag, minDrag, maxDrag);
		float targetDistance = Vector3.Distance (transform.position, splinePoint);
		// The target advances one length unit per step only while the car is within 5.5 of it, so
		// it stays just ahead. A driving car more than 50 away is snapped back onto the spline and
		// stopped.
		if (targetDistance < 5.5f) {

			if (!reverse)
				percent += 1f / spline.Length;
			else
				percent -= 1f / spline.Length;
		}else if (targetDistance > 50 && canDrive) {
			SetCarTransform ();
			myRigidbody.velocity = new Vector3 (0, 0, 0);
		}
			
		//Check is in the limit
		bool outOfLimit = false;
		// On single-lap tracks, a percent past either end stops the car and is not wrapped.
		// Elsewhere Repeat wraps it, so 1.002 becomes 0.002.
		if ((int)GameManager.Instance.selectedTrack.trackLaps == 1) {
			// si esta encima de la meta
			if (percent < 0 || percent > 1) {
				canDrive = false;
				outOfLimit = true;
			}
		}

		if (!outOfLimit)
			percent = Mathf.Repeat (percent, 1f);

		splinePoint = spline.GetPositionOnSpline (percent);

		// In car-local space, x is how far left (negative) or right the target lies; each side
		// lane shifts it by 2.7.
		Vector3 sweepPoint = transform.InverseTransformPoint (splinePoint);
		// offset por defecto
		switch (lane) {
		case Lane.Left:
			sweepPoint.x += -2.7f;
			break;
		case Lane.Right:
			sweepPoint.x += 2.7f;
			break;
		}



		// con contacto en suelo podra ejecutarse nueva fisica
		if (grounded) {			
			myRigidbody.drag = tempDrag;
			if (tempDrag >= maxDrag) {
				// Yaw applied to both velocity and rotation is twice the lateral offset, clamped
				// to ±7 degrees and scaled by speed up to 8. For example, x 1.5 at speed 4 gives 3
				// × 0.5 = 1.5 degrees.
				Quaternion sweep = Quaternion.AngleAxis (Mathf.Clamp (sweepPoint.x * 2, -7, 7) * Mathf.Clamp01 (speed / 8), Vector3.up);
				myRigidbody.velocity = sweep * myRigidbody.velocity;
				myRigidbody.rotation = sweep * myRigidbody.rotation;


				// calcula velocidad y ejecuta aceleracion por fuerzas
				if (!waitPlayerNear) {
					// Throttle grows by carSpeed/200 per step and reaches carSpeed after 200
					// steps; an impact resets it to zero.
					tempSpeed += (carSpeed / 200);
					tempSpeed = Mathf.Clamp (tempSpeed, 0, carSpeed);
					myRigidbody.AddForce ((transform.forward * tempSpeed) + (transform.right * sweepPoint.x / 2), ForceMode.Acceleration);
				}
			}	

			myRigidbody.AddForce (-Vector3.up * gravityGrounded, ForceMode.Force);
		} else {  // sin contacto en suelo, sistema de fisica standard		
			myRigidbody.AddForce (-Vector3.up * gravityJumping, ForceMode.Force);
			myRigidbody.drag = minDrag;
		}

		// Brake lights show only while the throttle is zero, which happens before release and
		// after impacts.
		if (tempSpeed == 0)
			carBrakeLights.SetActive (true);
		else
			carBrakeLights.SetActive (false);
			

		if (impactTimer > 0)			
			impactTimer--;
	}

	void CheckGround(){
		// The ray starts half a unit up and behind the centre and is cast 0.9 down, so it reaches
		// about 0.4 below the pivot.
		ray = new Ray (transform.position + (transform.up / 2) - (transform.forward / 1.7f), -transform.up);

		if (Physics.Raycast (ray, 0.9f, rayMask)) {
			grounded = true;
		}else{
			grounded = false;
		}
	}

	void OnDrawGizmos(){
		Gizmos.DrawWireSphere (splinePoint, 1f);
	}

	public void Dissolve(){
		
		// Alpha is below 1 only once DoDissolve has run, so a fade already in progress is not
		// restarted.
		if (alpha < 1) 
			return;

		carMaterial = carModel.GetComponent<Renderer> ().material;
		carMaterial.shader = ghostShader;
		carMaterial.SetFloat ("_Alpha", 1f);
		alpha = 1f;
		InvokeRepeating ("DoDissolve", 0, 1f / 60f);
	}

	void DoDissolve(){
		// Alpha drops 0.01 per call at 60 calls a second, so the fade takes about 100 calls,
		// roughly 1.7 seconds.
		alpha -= 0.01f;
		carMaterial.SetFloat ("_Alpha", alpha);

		// light cone
		carHeadlightCone.transform.localScale = Vector3.Slerp (lightConeScale, Vector3.zero, Mathf.Clamp01(1f - alpha));
		if (alpha <= 0) {
			CancelInvoke ("DoDissolve");
			canDrive = false;
			gameObject.SetActive (false);
		}

	}

	void OnCollisionEnter(Collision coll){
		int layer = coll.gameObject.layer;

		if (layer == 9 && speed > 10) {			
			tempDrag = minDrag;
			tempSpeed = 0;
			if (impactTimer == 0) {
				AkSoundEngine.PostEvent ("impact_car", gameObject);						
				impactTimer = impactWait;
			}
		}
	}
}
