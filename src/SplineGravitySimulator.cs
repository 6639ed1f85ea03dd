using UnityEngine;

/// <summary>
/// Enables an object to follow a spline as if it where a track using the closest point algorithm.
/// </summary>
[AddComponentMenu("SuperSplines/Animation/Gravity Animator")]
public class SplineGravitySimulator : MonoBehaviour {

    /// <summary>
    /// The spline to follow.
    /// </summary>
    public Spline spline;
    public float gravityConstant = 9.81f;
    public int iterations = 5;

    void Start()
    {
        // Built-in gravity is turned off so that only the pull toward the spline acts on the body.
        GetComponent<Rigidbody>().useGravity = false;
    }

	void FixedUpdate () {
        if(GetComponent<Rigidbody>() == null || spline == null)
            return;

        //Calculate closest point
        Vector3 closestPoint = spline.GetPositionOnSpline(spline.GetClosestPointParam(GetComponent<Rigidbody>().position, iterations));
        Vector3 direction = (closestPoint - GetComponent<Rigidbody>().position);
        // Scaling the direction by its length to the power of -3 gives a force of gravityConstant
        // times mass divided by distance squared. At a distance of 2 with mass 1, the force is
        // about 2.45.
        Vector3 newGrav = (direction * Mathf.Pow(direction.magnitude, -3) * gravityConstant * GetComponent<Rigidbody>().mass);
        GetComponent<Rigidbody>().AddForce(newGrav);
	}
}
