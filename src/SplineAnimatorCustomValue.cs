/*
 * Moves this object along the spline over time and tints its material from red to blue according
 * to the spline's custom value at the current point.
 */
using UnityEngine;

/// <summary>
/// Animates an object over a spline and tints it by the spline's custom value.
/// </summary>
[AddComponentMenu("")]
[RequireComponent(typeof(MeshRenderer))]
public class SplineAnimatorCustomValue : MonoBehaviour {

    public Spline spline;
    public float offSet;
    public float passedTime;
    public WrapMode wrapMode = WrapMode.Once;
    public float speed = 1f;

    void Update()
    {
        // With speed 1 the parameter covers 0 to 1 in one second of scaled time. Under the default
        // Once mode it then stays clamped at the end, so the object stops there.
        passedTime += Time.deltaTime * speed;
        float param = WrapValue(passedTime + offSet, 0, 1, wrapMode);
        float custom = spline.GetCustomValueOnSpline(param);

        transform.position = spline.GetPositionOnSpline(param);
        transform.rotation = spline.GetOrientationOnSpline(param);
        // Blend example: custom 0 is red, 1 is blue, and 0.25 gives (0.75, 0, 0.25) with alpha 1.
        // Reading .material gives this renderer its own material instance.
        GetComponent<Renderer>().material.color = Color.red * (1 - custom) + Color.blue * custom;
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
