/*
 * Each frame, places and rotates this object at the spline point closest to a target, shifted
 * along the spline by offset.
 */
using UnityEngine;

/// <summary>
/// Animates an object over a spline by using position only.
/// </summary>
[AddComponentMenu("SuperSplines/Animation/Closest Point Animator")]
public class SplineAnimatorClosestPoint : MonoBehaviour {

    public Spline spline;
    public Transform target;
    public float offset;
    public WrapMode wMode = WrapMode.Clamp;
    public int iterations = 5;
    public float diff = 0.5f;

    void Update()
    {
        if(target == null || spline == null)
            return;

        // The closest-point parameter plus offset is wrapped into 0..1. With offset 0.2 and a
        // closest point of 0.9: Clamp (the default, which shares its value with Once) gives 1,
        // Loop gives 0.1, and PingPong gives 0.9.
        float param = WrapValue(spline.GetClosestPointParam(target.position, iterations) + offset, 0, 1, wMode);

        transform.position = spline.GetPositionOnSpline(param);
        transform.rotation = spline.GetOrientationOnSpline(param);
    }

    float WrapValue(float v, float start, float end, WrapMode wMode)
    {
        switch (wMode)
        {
            case WrapMode.Once:
            case WrapMode.ClampForever:
                return Mathf.Clamp(v, start, end);
            case WrapMode.Default:
            case WrapMode.Loop:
                return Mathf.Repeat(v, end - start) + start;
            case WrapMode.PingPong:
                return Mathf.PingPong(v, end - start) + start;
            default:
                return v;
        }
    }
}
