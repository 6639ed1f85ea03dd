using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A skid trail behind a wheel. While it emits it drops a point every minVertexDistance (filling
/// gaps longer than maxVertexDistance) and each point lives lifeTime seconds; drawing the points is
/// the renderer's part. A trail that stopped emitting is destroyed once its last point is gone.
/// </summary>
public class CarSkidmark : MonoBehaviour
{
	[HideInInspector] public Transform trailParent;
	public bool emit = true;
	public float lifeTime = 2f;
	public float minVertexDistance = 2f;
	public float maxVertexDistance = 3f;

	List<Vector3> points = new List<Vector3>();
	List<float> times = new List<float>();
	bool emitted;

	void LateUpdate()
	{
		// Points older than lifeTime fade away first.
		while (times.Count > 0 && Time.time - times[0] > lifeTime)
		{
			points.RemoveAt(0);
			times.RemoveAt(0);
		}

		if (emit)
		{
			Vector3 position = transform.position;
			if (points.Count == 0)
			{
				AddPoint(position);
				return;
			}
			Vector3 last = points[points.Count - 1];
			float distance = Vector3.Distance(last, position);
			if (distance < minVertexDistance)
				return;
			// A long step is split so that no gap is longer than maxVertexDistance.
			int steps = Mathf.CeilToInt(distance / Mathf.Max(maxVertexDistance, 0.01f));
			for (int i = 1; i <= steps; i++)
				AddPoint(Vector3.Lerp(last, position, (float)i / steps));
		}
		else if (emitted && points.Count == 0)
		{
			Destroy(gameObject);
		}
	}

	void AddPoint(Vector3 point)
	{
		points.Add(point);
		times.Add(Time.time);
		emitted = true;
	}
}
