// Stand-in for the SuperSplines spline library: a closed Catmull-Rom curve through the node
// positions, parametrized by arc length (0..1 along Length, the last node joining the first: the
// game's tracks and paths are loops).
using System;
using System.Collections.Generic;
using UnityEngine;

public class Spline : MonoBehaviour
{
	// The nodes in curve order. Left empty (no scene wired it), it is filled with the child objects
	// holding a SplineNode when the spline wakes.
	public List<SplineNode> splineNodesArray = new List<SplineNode>();

	[NonSerialized] Curve curve;

	void Awake()
	{
		UpdateSpline();
	}

	public SplineNode[] SplineNodes { get { return Built.nodes; } }
	public SplineSegment[] SplineSegments { get { return Built.segments; } }
	public int SegmentCount { get { return Built.segments.Length; } }
	public float Length { get { return Built.length; } }

	// Built on first use; a spline with no nodes yet looks for them again.
	Curve Built { get { if (curve == null || curve.nodes.Length == 0) UpdateSpline(); return curve; } }

	// Recomputes the curve from the node list (call it after the list or the nodes change).
	public void UpdateSpline()
	{
		if (splineNodesArray == null)
			splineNodesArray = new List<SplineNode>();
		if (splineNodesArray.Count == 0)
			splineNodesArray.AddRange(GetComponentsInChildren<SplineNode>(true));
		curve = new Curve(splineNodesArray.ToArray());
	}

	public Vector3 GetPositionOnSpline(float param)
	{
		Curve c = Built;
		if (c.segments.Length == 0)
			return c.nodes.Length > 0 ? c.points[0] : transform.position;
		int seg; float u;
		c.Locate(param, out seg, out u);
		return c.Point(seg, u, false);
	}

	// Faces along the curve.
	public Quaternion GetOrientationOnSpline(float param)
	{
		Curve c = Built;
		if (c.segments.Length == 0)
			return Quaternion.identity;
		int seg; float u;
		c.Locate(param, out seg, out u);
		Vector3 tangent = c.Point(seg, u, true);
		return tangent == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(tangent);
	}

	public float GetCustomValueOnSpline(float param)
	{
		Curve c = Built;
		if (c.segments.Length == 0)
			return c.nodes.Length > 0 ? c.values[0] : 0f;
		int seg; float u;
		c.Locate(param, out seg, out u);
		int n = c.values.Length;
		return Curve.Blend(c.values[(seg + n - 1) % n], c.values[seg], c.values[(seg + 1) % n], c.values[(seg + 2) % n], u, false);
	}

	// Samples [start, end] every step for the point nearest to point, then refines around the best
	// one `iterations` times, each time with a tenth of the step.
	public float GetClosestPointParam(Vector3 point, int iterations, float start = 0f, float end = 1f, float step = 0.01f)
	{
		float best = Nearest(point, start, end, step);
		for (int i = 0; i < iterations; i++)
		{
			best = Nearest(point, Math.Max(start, best - step), Math.Min(end, best + step), step / 10f);
			step /= 10f;
		}
		return best;
	}

	float Nearest(Vector3 point, float start, float end, float step)
	{
		int count = step > 0f ? Math.Max(1, (int)Math.Ceiling((end - start) / step)) : 1;
		float best = start, bestDistance = float.MaxValue;
		for (int i = 0; i <= count; i++)
		{
			float p = Math.Min(start + i * step, end);
			float d = Vector3.Distance(GetPositionOnSpline(p), point);
			if (d < bestDistance)
			{
				bestDistance = d;
				best = p;
			}
		}
		return best;
	}

	// The computed curve: node positions and values, and a table of the length run at each sample.
	class Curve
	{
		const int Steps = 32; // samples per segment

		public readonly SplineNode[] nodes;
		public readonly Vector3[] points;
		public readonly float[] values;
		public readonly SplineSegment[] segments;
		public readonly float length;
		readonly float[] run;

		public Curve(SplineNode[] nodes)
		{
			this.nodes = nodes;
			int n = nodes.Length;
			points = new Vector3[n];
			values = new float[n];
			for (int i = 0; i < n; i++)
			{
				points[i] = nodes[i].transform.position;
				values[i] = nodes[i].customValue;
			}

			// A loop through two or more nodes has one segment per node.
			int count = n < 2 ? 0 : n;
			run = new float[count * Steps + 1];
			Vector3 last = count > 0 ? points[0] : Vector3.zero;
			for (int k = 1; k < run.Length; k++)
			{
				Vector3 p = Point((k - 1) / Steps, (float)((k - 1) % Steps + 1) / Steps, false);
				run[k] = run[k - 1] + Vector3.Distance(last, p);
				last = p;
			}
			length = run[run.Length - 1];

			segments = new SplineSegment[count];
			for (int i = 0; i < count; i++)
				segments[i] = new SplineSegment(Fraction(run[i * Steps]), Fraction(run[(i + 1) * Steps]));
		}

		float Fraction(float distance)
		{
			return length > 0f ? distance / length : 0f;
		}

		// Parameter along the length (wrapped into 0..1) to a segment and the curve parameter u in it.
		public void Locate(float param, out int seg, out float u)
		{
			if (param < 0f || param > 1f)
				param -= (float)Math.Floor(param);
			float distance = param * length;
			int lo = 0, hi = run.Length - 1;
			while (hi - lo > 1)
			{
				int mid = (lo + hi) / 2;
				if (run[mid] <= distance) lo = mid; else hi = mid;
			}
			float piece = run[hi] - run[lo];
			float s = (lo + (piece > 0f ? Math.Min(1f, (distance - run[lo]) / piece) : 0f)) / Steps;
			seg = Math.Min((int)s, segments.Length - 1);
			u = s - seg;
		}

		// Position (or tangent) at u of segment seg, from its node to the next.
		public Vector3 Point(int seg, float u, bool tangent)
		{
			int n = points.Length;
			Vector3 a = points[(seg + n - 1) % n], b = points[seg], c = points[(seg + 1) % n], d = points[(seg + 2) % n];
			return new Vector3(Blend(a.x, b.x, c.x, d.x, u, tangent), Blend(a.y, b.y, c.y, d.y, u, tangent), Blend(a.z, b.z, c.z, d.z, u, tangent));
		}

		// Uniform Catmull-Rom between b and c (or its derivative).
		public static float Blend(float a, float b, float c, float d, float u, bool tangent)
		{
			float c1 = c - a, c2 = 2f * a - 5f * b + 4f * c - d, c3 = 3f * (b - c) + d - a;
			return tangent ? 0.5f * (c1 + 2f * c2 * u + 3f * c3 * u * u) : 0.5f * (2f * b + c1 * u + c2 * u * u + c3 * u * u * u);
		}
	}
}
