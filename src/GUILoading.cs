/*
 * Controls the loading overlay. Four GUIAnimators, the main one found on the AnimationHandle child
 * in Awake plus the background, spinner and vignette ones, are faded or set together, and each
 * object in bars is sent a message with the same name as the calling method. Fading in from either
 * side also fades out the checkboard and vignette effects, which the fade-outs leave untouched.
 * SetTop and SetBottom reparent the whole overlay under the SortTop or SortBottom transform.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Events;

public class GUILoading : MonoBehaviour 
{
    GUIAnimator         animator;
    public GUIAnimator  animatorBG;
    public GUIAnimator  animatorSpinner;
    public GUIAnimator  animatorVignette;

    GameObject      animationHandle;
    /// <summary>
    /// Reached through SendMessage by method name rather than a typed call, so any component with
    /// matching method names on these objects reacts.
    /// </summary>
    public GameObject[] bars;

    //Anchor tops and bottoms
    public Transform SortBottom;
    public Transform SortTop;

    //UI loading circles etc
    public Image    loadingCircle;
    public Image    logoLoadingCircle;

    void Awake()
    {
        animationHandle = transform.Find("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent<GUIAnimator>();
    }

    public void FadeInFromLeft()
    {
        GameManager.Instance.guiElements.effectsCheckboard.FadeOut();
        GameManager.Instance.guiElements.effectsVignette.FadeOut();

        animator.DoFadeIn();
        animatorBG.DoFadeIn();
        animatorSpinner.DoFadeIn();
        animatorVignette.DoFadeIn();
        
        foreach (GameObject bar in bars)
        {
            // With DontRequireReceiver, a bar that has no matching method is skipped silently
            // instead of logging an error.
            bar.SendMessage("FadeInFromLeft", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void FadeInFromRight()
    {
        GameManager.Instance.guiElements.effectsCheckboard.FadeOut();
        GameManager.Instance.guiElements.effectsVignette.FadeOut();

        animator.DoFadeIn();
        animatorBG.DoFadeIn();
        animatorSpinner.DoFadeIn();
        animatorVignette.DoFadeIn();
        
        foreach (GameObject bar in bars)
        {
            bar.SendMessage("FadeInFromRight", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void FadeOutLeft()
    {
        animator.DoFadeOut();
        animatorBG.DoFadeOut();
        animatorSpinner.DoFadeOut();
        animatorVignette.DoFadeOut();
        
        foreach (GameObject bar in bars)
        {
            bar.SendMessage("FadeOutLeft", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void FadeOutRight()
    {
        animator.DoFadeOut();
        animatorBG.DoFadeOut();
        animatorSpinner.DoFadeOut();
        animatorVignette.DoFadeOut();
        
        foreach (GameObject bar in bars)
        {
            bar.SendMessage("FadeOutRight", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Calls SetTarget on all four animators instead of fading, and sends ForceOpen to the bars.
    /// </summary>
    public void ForceOpen()
    {
        animator.SetTarget();
        animatorBG.SetTarget();
        animatorSpinner.SetTarget();
        animatorVignette.SetTarget();
        
        foreach (GameObject bar in bars)
        {
            bar.SendMessage("ForceOpen", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void SetTop()
    {
        // SetParent keeps world position by default, so re-anchoring does not move the overlay on
        // screen.
        transform.SetParent(SortTop);
    }

    public void SetBottom()
    {
        transform.SetParent(SortBottom);
    }
}
