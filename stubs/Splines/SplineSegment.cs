// Stand-in for the SuperSplines spline library: the stretch of a Spline between two nodes.
public class SplineSegment
{
	// Where the segment begins and ends, as parameters 0..1 along the whole spline's length.
	readonly float start, end;

	internal SplineSegment(float start, float end)
	{
		this.start = start;
		this.end = end;
	}

	// 0..1 along this segment's length to 0..1 along the spline's length.
	public float ConvertSegmentToSplineParamter(float param)
	{
		return start + param * (end - start);
	}
}
