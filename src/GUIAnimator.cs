/*
 * Moves a UI panel between three poses held on its RectTransform and CanvasGroup: a start pose,
 * the target pose it had when Awake ran, and an end pose. Each channel (position, rotation, scale,
 * alpha) is switched on by its own flag. DoFadeIn snaps to the start pose and lets Update ease
 * toward the target. DoFadeOut snaps to the target and eases toward the end pose. Update advances
 * elapsedTime in unscaled time from -delay up to time, then hands over to SetTarget or SetOut,
 * which snap to the final pose and set an idle status that makes Update return at once.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class GUIAnimator : MonoBehaviour {

    [HideInInspector]
    public enum AnimStatus { FadeIn, FadeOut, IdleIn, IdleTarget, IdleOut };

    [Header("Setup")]
    public float time;
    public float delay;

    [Header("Position")]
    public bool usePosition;
    public Vector3 startPosition;
    public Vector3 endPosition;

    [Header("Rotation")]
    public bool useRotation;
    public Vector3 startRotation;
    public Vector3 endRotation;

    [Header("Scale")]
    public bool useScale;
    /// <summary>
    /// Defaults of one mean that enabling useScale without editing these starts and ends the panel
    /// at normal size.
    /// </summary>
    public Vector3 startScale = Vector3.one;
    public Vector3 endScale = Vector3.one;

    [Header("Alpha")]
    public bool useAlpha;
    public float startAlpha;
    public float endAlpha;

    /// <summary>
    /// Filled once in Awake from the panel's layout at load time; both fades pass through this
    /// pose.
    /// </summary>
    private Vector3 targetPosition;
    private Vector3 targetScale;
    private Vector3 targetRotation;
    private float targetAlpha;
    private Vector3 tempRotation = new Vector3(360, 360, 360);

    private float percent;
    /// <summary>
    /// Runs from -delay up to time; while it is negative the panel is in its delay before visible
    /// motion.
    /// </summary>
    private float elapsedTime;

    private CanvasGroup panel;
    private RectTransform rTransform;

    [HideInInspector]
    public AnimStatus animStatus = AnimStatus.IdleOut;

    private void Awake(){

        // This call must come first: it fills panel and rTransform, which the following lines
        // read.
        SetPanel(false);

        targetPosition = rTransform.anchoredPosition3D;
        // localEulerAngles reads back in 0..360. The same +360 offset is applied here and to
        // startRotation and endRotation, so every pair Update lerps between is shifted equally and
        // the turning path is unchanged. Example: an inspector start z of -90 becomes 270 and a
        // target read as 0 becomes 360, so the lerp still turns 90 degrees.
        targetRotation = new Vector3(rTransform.localEulerAngles.x + 360.0f, 
            rTransform.localEulerAngles.y + 360.0f,
            rTransform.localEulerAngles.z + 360.0f);
        targetScale = rTransform.localScale;
        targetAlpha = panel.alpha;

        // Awake overwrites the inspector values, so after it runs these fields hold the offset
        // angles.
        startRotation = new Vector3(startRotation.x + 360.0f, startRotation.y + 360.0f, startRotation.z + 360.0f);
        endRotation = new Vector3(endRotation.x + 360.0f, endRotation.y + 360.0f, endRotation.z + 360.0f);

        // Only enabled channels are moved to the start pose; a disabled channel keeps its layout
        // value throughout.
        if (usePosition){
            rTransform.anchoredPosition3D = startPosition;
        }

        if (useRotation){
            tempRotation = startRotation;
            rTransform.localEulerAngles = startRotation;
        }

        if (useScale){
            rTransform.localScale = startScale;
        }

        if (useAlpha){
            panel.alpha = startAlpha;
        }

        // Starting in IdleOut means the first DoFadeIn is accepted and a DoFadeOut is ignored.
        animStatus = AnimStatus.IdleOut;
    }

    /// <summary>
    /// Caches the two components on first use, then sets interaction and raycast blocking together:
    /// true from SetTarget, false from Awake, SetIn and SetOut.
    /// </summary>
    private void SetPanel(bool enabled){

        if (!panel){
            panel = GetComponent<CanvasGroup>();
        }

        if (!rTransform){
            rTransform = GetComponent<RectTransform>();
        }

        panel.interactable = enabled;
        panel.blocksRaycasts = enabled;

    }

    private void Update() {

        if (animStatus == AnimStatus.IdleIn || animStatus == AnimStatus.IdleOut || animStatus == AnimStatus.IdleTarget)
            return;

        // While moving, the panel blocks raycasts but its controls cannot be used, so clicks
        // neither reach what lies behind it nor trigger its own controls.
        panel.interactable = false;
        panel.blocksRaycasts = true;

        // During the delay elapsedTime is negative, and the ease of a negative t is tiny (t = -0.5
        // gives 0.5 * 2^-20, about 0.0000005), so the panel holds its start pose. At t = 0.5 the
        // result is exactly 0.5.
        percent = EaseExpoInOut((elapsedTime / time), 0, 1, 1);

        // FadeIn runs from the start pose to the target pose; FadeOut runs from the target pose to
        // the end pose.
        if (animStatus == AnimStatus.FadeIn) {

            if (usePosition){
                Vector3 tempPos = rTransform.anchoredPosition3D;
                tempPos.x = Mathf.Lerp(startPosition.x, targetPosition.x, percent);
                tempPos.y = Mathf.Lerp(startPosition.y, targetPosition.y, percent);
                tempPos.z = Mathf.Lerp(startPosition.z, targetPosition.z, percent);
                rTransform.anchoredPosition3D = tempPos;
            }

            if (useRotation){               
                tempRotation.x = Mathf.Lerp(startRotation.x, targetRotation.x, percent);
                tempRotation.y = Mathf.Lerp(startRotation.y, targetRotation.y, percent);
                tempRotation.z = Mathf.Lerp(startRotation.z, targetRotation.z, percent);
                rTransform.localEulerAngles = tempRotation;
            }

            if (useScale){
                Vector3 tempScale = rTransform.localScale;
                tempScale.x = Mathf.Lerp(startScale.x, targetScale.x, percent);
                tempScale.y = Mathf.Lerp(startScale.y, targetScale.y, percent);
                tempScale.z = Mathf.Lerp(startScale.z, targetScale.z, percent);
                rTransform.localScale = tempScale;
            }

            if (useAlpha){
                panel.alpha = Mathf.Lerp(startAlpha, targetAlpha, percent);
            }

        } else if (animStatus == AnimStatus.FadeOut){

            if (usePosition){
                Vector3 tempPos = rTransform.anchoredPosition3D;
                tempPos.x = Mathf.Lerp(targetPosition.x, endPosition.x, percent);
                tempPos.y = Mathf.Lerp(targetPosition.y, endPosition.y, percent);
                tempPos.z = Mathf.Lerp(targetPosition.z, endPosition.z, percent);
                rTransform.anchoredPosition3D = tempPos;
            }

            if (useRotation){
                tempRotation.x = Mathf.Lerp(targetRotation.x, endRotation.x, percent);
                tempRotation.y = Mathf.Lerp(targetRotation.y, endRotation.y, percent);
                tempRotation.z = Mathf.Lerp(targetRotation.z, endRotation.z, percent);
                rTransform.localEulerAngles = tempRotation;
            }

            if (useScale){
                Vector3 tempScale = rTransform.localScale;
                tempScale.x = Mathf.Lerp(targetScale.x, endScale.x, percent);
                tempScale.y = Mathf.Lerp(targetScale.y, endScale.y, percent);
                tempScale.z = Mathf.Lerp(targetScale.z, endScale.z, percent);
                rTransform.localScale = tempScale;
            }

            if (useAlpha){
                panel.alpha = Mathf.Lerp(targetAlpha, endAlpha, percent);
            }
        }

        // Time advances after posing, so each frame shows the previous progress. Unscaled time
        // keeps fades running while Time.timeScale is zero.
        elapsedTime += Time.unscaledDeltaTime;

        // The clamp stops a long frame from overshooting time; the completion check below then
        // catches it.
        elapsedTime = Mathf.Clamp(elapsedTime, -delay, time);

        // The last eased frame may fall short of 1, so SetTarget or SetOut snaps exactly to the
        // final pose.
        if (elapsedTime >= time) {

            if (animStatus == AnimStatus.FadeOut) {
                SetOut();
            } else {
                SetTarget();
            }
        }
    }

    public void DoFadeIn() {

        // Ignored while already fading in or resting at the target.
        if (animStatus == AnimStatus.FadeIn || animStatus == AnimStatus.IdleTarget)
            return;

        // SetIn snaps to the start pose and deactivates the object, so SetActive(true) must follow
        // it. The IdleIn status and elapsedTime it sets are overwritten next.
        SetIn ();
        gameObject.SetActive(true);
        animStatus = AnimStatus.FadeIn;
        // Starting at -delay makes Update hold the start pose for delay seconds of real time.
        elapsedTime = -delay;
    }

    public void DoFadeOut() {

        // From IdleIn the panel first jumps to the target and then fades out.
        if (animStatus == AnimStatus.FadeOut || animStatus == AnimStatus.IdleOut)
            return;

        // SetTarget makes the panel interactable; Update turns interaction off again on its next
        // run.
        SetTarget ();
        gameObject.SetActive(true);        
        animStatus = AnimStatus.FadeOut;
        elapsedTime = -delay;
    }

    public void SetIn() {

        elapsedTime = time;
        SetPanel(false);
        animStatus = AnimStatus.IdleIn;

        if (usePosition){
            rTransform.anchoredPosition3D = startPosition;
        }

        if (useRotation){
            tempRotation = startRotation;
            rTransform.localEulerAngles = startRotation;
        }

        if (useScale){
            rTransform.localScale = startScale;
        }

        if (useAlpha){
            panel.alpha = startAlpha;
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Activates the object before posing, whereas SetIn and SetOut deactivate it as their last
    /// step.
    /// </summary>
    public void SetTarget() {

        gameObject.SetActive(true);
        elapsedTime = time;

        SetPanel(true);

        animStatus = AnimStatus.IdleTarget;

        if (usePosition){
            rTransform.anchoredPosition3D = targetPosition;
        }

        if (useRotation){
            tempRotation = targetRotation;
            rTransform.localEulerAngles = targetRotation;
        }

        if (useScale){
            rTransform.localScale = targetScale;
        }

        if (useAlpha){
            panel.alpha = targetAlpha;
        }
    }

    public void SetOut() {

        elapsedTime = time;
        SetPanel(false);
        animStatus = AnimStatus.IdleOut;

        if (usePosition){
            rTransform.anchoredPosition3D = endPosition;
        }

        if (useRotation){
            tempRotation = endRotation;
            rTransform.localEulerAngles = endRotation;
        }

        if (useScale){
            rTransform.localScale = endScale;
        }

        if (useAlpha){
            panel.alpha = endAlpha;
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Exponential ease-in-out, with t the time, b the start value, c the change and d the
    /// duration. The curve is slow near both ends and steepest at d/2. The exact checks at 0 and d
    /// return b and b + c, because the formulas only approach those values. Example with b=0, c=1,
    /// d=1: t=0.25 gives 0.5 * 2^-5 = 0.015625, and t=0.75 gives 0.5 * (2 - 2^-5) = 0.984375.
    /// </summary>
    private float EaseExpoInOut(float t, float b, float c, float d) {
        if (t == 0)
            return b;
        if (t == d)
            return b + c;
        // t is divided in place, so both halves of the curve see t on a 0..2 scale; the second
        // branch then decrements it to 0..1.
        if ((t /= d / 2) < 1)
            return (c / 2) * Mathf.Pow(2, 10 * (t - 1)) + b;
        return (c / 2) * (-Mathf.Pow(2, -10 * --t) + 2) + b;
    }
}
