/*
 * When set to Backward, reverses the sibling Spline's node list at Awake and rebuilds the spline,
 * so the path runs the other way.
 */
using UnityEngine;

public class SplineDirection : MonoBehaviour {
	
	public Direction direction = Direction.Forward;
	
	private Spline thisSpline;
	
	void Awake() {
		if(this.direction == Direction.Backward) {
			this.thisSpline = this.GetComponent<Spline>();
			this.thisSpline.splineNodesArray.Reverse();
			this.thisSpline.UpdateSpline();
		}
	}
	
	[HideInInspector]
	public enum Direction {
		Forward,
		Backward
	}
}
