// Stand-in for the SuperSplines spline library: one control point of a Spline (a child object of it).
using UnityEngine;

public class SplineNode : MonoBehaviour
{
	// Source of Spline.GetCustomValueOnSpline, blended along the curve like the positions.
	public float customValue;
}
