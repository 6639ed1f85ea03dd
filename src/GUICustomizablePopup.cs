/*
 * Shows a modal popup with a message, zero to three labelled action buttons and an optional close
 * button. Each Init overload shows or hides the button containers, wires the caller's actions
 * followed by a click sound, sets the texts and then calls FadeIn. FadeIn pauses the game through
 * PauseManager, activates the animation handle and disables the 3D UI cameras. FadeOut and
 * ForceClosePopup clear waitingForUserResponse and the action buttons' listeners, and only FadeOut
 * schedules the cameras to come back. Awake must have run before any Init, because it looks up the
 * animation handle and its GUIAnimator.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Events;

public class GUICustomizablePopup : MonoBehaviour
{
    //Button objects
    public Button leftButton;
    public Text leftTextObject;
    public Button centerButton;
    public Text centerTextObject;
    public Button rightButton;
    public Text rightTextObject;
    public Button closeButton;
    public Text mainText;

    public enum popupStyle
    {
        NO_BUTTONS,
        ONE_BUTTON,
        TWO_BUTTONS,
        THREE_BUTTONS
    }

    /// <summary>
    /// Set to true by every overload that shows buttons, copied from closeButtonEnabled by the
    /// text-only Init, and cleared by FadeOut and ForceClosePopup.
    /// </summary>
    public bool    waitingForUserResponse;

    //Animator
    private GameObject animationHandle;
    [HideInInspector]
    public GUIAnimator animator;

    void Awake()
    {
        // Needs a child named AnimationHandle; if Find returns null, reading gameObject throws.
        animationHandle = transform.Find("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent<GUIAnimator>();
    }

    void Localize()
    {

    }

    /// <summary>
    /// In this text-only variant all three action buttons are hidden and their listeners emptied,
    /// so no action from an earlier popup can remain attached.
    /// </summary>
    public void Init(string popupText, bool closeButtonEnabled)
    {
        waitingForUserResponse = closeButtonEnabled;

        // Buttons are toggled through their parent object, so each whole button container shows or
        // hides together.
        leftButton.gameObject.transform.parent.gameObject.SetActive(false);
        centerButton.gameObject.transform.parent.gameObject.SetActive(false);
        rightButton.gameObject.transform.parent.gameObject.SetActive(false);

        centerButton.onClick.RemoveAllListeners();
        leftButton.onClick.RemoveAllListeners();
        rightButton.onClick.RemoveAllListeners();

        mainText.text           = popupText;

        closeButton.gameObject.transform.parent.gameObject.SetActive(closeButtonEnabled);
        // The input blocker is turned off only when the close button is shown; otherwise it is
        // left in whatever state it had.
        if (closeButtonEnabled) GameManager.Instance.guiElements.inputBlocker.SetActive(false);

        FadeIn();
    }

    public void Init(UnityAction centerAction, string centerText, string popupText, bool closeButtonEnabled)
    {
        waitingForUserResponse  = true;

        leftButton.gameObject.transform.parent.gameObject.SetActive(false);
        centerButton.gameObject.transform.parent.gameObject.SetActive(true);
        rightButton.gameObject.transform.parent.gameObject.SetActive(false);

        // Listeners are added on top of any the center button already holds; FadeOut and
        // ForceClosePopup are the calls that empty it.
        centerButton.onClick.AddListener(centerAction);
        centerButton.onClick.AddListener(ClickSound);
        // ToUpper throws if centerText is null, and the same holds for every label in the other
        // overloads.
        centerTextObject.text = centerText.ToUpper();
        leftButton.onClick.RemoveAllListeners();
        rightButton.onClick.RemoveAllListeners();

        mainText.text           = popupText;

        closeButton.gameObject.transform.parent.gameObject.SetActive(closeButtonEnabled);
        GameManager.Instance.guiElements.inputBlocker.SetActive(false);

        FadeIn();
    }

    public void Init(UnityAction leftAction, string leftText, UnityAction rightAction, string rightText, string popupText, bool closeButtonEnabled)
    {
        waitingForUserResponse  = true;

        leftButton.gameObject.transform.parent.gameObject.SetActive(true);
        centerButton.gameObject.transform.parent.gameObject.SetActive(false);
        rightButton.gameObject.transform.parent.gameObject.SetActive(true);

        leftButton.onClick.AddListener(leftAction);
        leftButton.onClick.AddListener(ClickSound);
        leftTextObject.text     = leftText.ToUpper();
        rightButton.onClick.AddListener(rightAction);
        rightButton.onClick.AddListener(ClickSound);
        rightTextObject.text    = rightText.ToUpper();
        centerButton.onClick.RemoveAllListeners();

        mainText.text           = popupText;

        closeButton.gameObject.transform.parent.gameObject.SetActive(closeButtonEnabled);
        GameManager.Instance.guiElements.inputBlocker.SetActive(false);

        FadeIn();
    }

    public void Init(UnityAction leftAction, string leftText, UnityAction centerAction, string centerText, UnityAction rightAction, string rightText, string popupText, bool closeButtonEnabled)
    {
        waitingForUserResponse  = true;

        leftButton.gameObject.transform.parent.gameObject.SetActive(true);
        centerButton.gameObject.transform.parent.gameObject.SetActive(true);
        rightButton.gameObject.transform.parent.gameObject.SetActive(true);

        leftButton.onClick.AddListener(leftAction);
        leftButton.onClick.AddListener(ClickSound);
        leftTextObject.text     = leftText.ToUpper();

        centerButton.onClick.AddListener(centerAction);
        centerButton.onClick.AddListener(ClickSound);
        centerTextObject.text     = centerText.ToUpper();

        rightButton.onClick.AddListener(rightAction);
        rightButton.onClick.AddListener(ClickSound);
        rightTextObject.text    = rightText.ToUpper();

        mainText.text           = popupText;

        closeButton.gameObject.transform.parent.gameObject.SetActive(closeButtonEnabled);
        GameManager.Instance.guiElements.inputBlocker.SetActive(false);

        FadeIn();
    }

    /// <summary>
    /// Does nothing when the animation handle is inactive. It uses animator.SetOut instead of
    /// DoFadeOut and schedules no Enable3DUICameras call.
    /// </summary>
    public void ForceClosePopup()
    {
        if (!animationHandle.activeSelf) return;

        waitingForUserResponse = false;

        leftButton.onClick.RemoveAllListeners();
        centerButton.onClick.RemoveAllListeners();
        rightButton.onClick.RemoveAllListeners();

        animator.SetOut();
    }

    public void FadeIn()
    {
        GameManager.Instance.GetComponent<PauseManager>().EnterPause(true);

        animationHandle.gameObject.SetActive(true);
        animator.DoFadeIn();

        GameManager.Instance.Disable3DUICameras();
    }

    public void FadeOut()
    {
        waitingForUserResponse = false;

        leftButton.onClick.RemoveAllListeners();
        centerButton.onClick.RemoveAllListeners();
        rightButton.onClick.RemoveAllListeners();

        animator.DoFadeOut();

        // Invoke calls GameManager's Enable3DUICameras by name 0.5 seconds later, so renaming that
        // method breaks this call at runtime rather than at compile time.
        GameManager.Instance.Invoke("Enable3DUICameras", 0.5f);
    }

    /// <summary>
    /// Posts the click sound itself, whereas the action buttons get theirs from the ClickSound
    /// listener that each Init adds.
    /// </summary>
    public void Close()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        FadeOut();
    }

    /// <summary>
    /// Added after each caller action, so the sound is posted after that action's listener runs.
    /// </summary>
    void ClickSound()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
    }
}
