using UnityEngine;

public class GetSplineLength : MonoBehaviour {
	
	#if UNITY_WP8
	// Use this for initialization
	void Start () {
		Spline spline = this.GetComponent<Spline>();
		Debug.Log(spline.Length);
	}
	#endif
}
