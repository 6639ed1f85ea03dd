/*
 * Keeps an AspectRatioFitter set to envelope its parent and, every frame, matched to the
 * RawImage's texture, so the image covers the parent undistorted.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof (AspectRatioFitter))]
[RequireComponent (typeof (RawImage))]
public class GUIRawTextureAspectRatio : MonoBehaviour {

    AspectRatioFitter ARF;
    RawImage RI;

    private void Awake () {
        ARF = GetComponent<AspectRatioFitter> ();
        RI = GetComponent<RawImage> ();
        ARF.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
    }

    private void Update () {
        // Recomputed every frame so a swapped texture is picked up; a 1920x1080 texture gives
        // 1.78.
        ARF.aspectRatio = (float) RI.mainTexture.width / (float) RI.mainTexture.height;
    }
}
