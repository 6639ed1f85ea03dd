/*
 * Edit-mode data holder: two lane types, Right then Left by default, and three flags, with no
 * logic of its own.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TrackWaypoint: MonoBehaviour {
	
	public CarPivot.LaneType firstLane = CarPivot.LaneType.Right;
	public CarPivot.LaneType secondLane = CarPivot.LaneType.Left;
	public bool flip = false;
	public bool rotateLeft = false;
	public bool rotateRight = false;
}
