using UnityEngine;

public class AnimalMovement : MonoBehaviour {

	public Spline spline;
    private float percent;
    public float speed = 0.2f;

	// Use this for initialization
	void Start () 
	{
		// Values up to 100 still work because the first FixedUpdate wraps the percentage into
		// 0..1.
		percent = Random.Range (0.0f, 100.0f);
	}
	
	// Update is called once per frame
	void FixedUpdate () 
	{
        // speed is in world units per physics step, turned into a fraction of the spline length;
        // e.g. 0.2 on a 200-unit spline is 0.001.
        percent += speed / spline.Length;
        percent = Mathf.Repeat(percent, 1);
        transform.position = spline.GetPositionOnSpline(percent);
        transform.rotation = spline.GetOrientationOnSpline(percent);
	}
}
