using UnityEngine;

public class GetSplineLength : MonoBehaviour {
	
	#if UNITY_WP8
	// Use this for initialization
	void Start () {
		Spline car = this.GetComponent<Spline>();
		Debug.Log(car.Length);
	}
	#endif
}
