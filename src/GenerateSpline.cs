/*
 * Edit-mode component exposing a text asset, three toggles, a test percent and a spline field.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GenerateSpline : MonoBehaviour {
    public TextAsset text;
    public bool execute;
    public bool clean;
    public bool reverse;
    public float testPercent;
    private Spline spline;

}
