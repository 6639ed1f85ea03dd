/*
 * Mailbox screen that localizes its title on start and, when closed, hands the display back to the
 * page that was open before it. Closing can come from a UI call or from the Android back button,
 * which is checked every frame. It fades the shared background out, restores the previous page and
 * its scroller position, then plays this screen's fade-out.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIScreenMailbox : MonoBehaviour
{
    [Header("Texts")]
    public Text textTitle;


    #region PRIVATE_VARIABLES
    private GameObject animationHandle;
    private GUIAnimator animator;
    #endregion


    #region PRIVATE_METHODS
    private void Awake()
    {
        // Cache components (this method is a MonoBehavior standard)
        animationHandle = transform.Find("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent<GUIAnimator>();
    }

    private void Start()
    {
        // Initialization code here
        Localize();
    }

    private void Localize()
    {
        textTitle.text = LanguageManager.Instance.GetLocalizedString("pr_comm_title").ToUpper();
    }

    #endregion


    #region PUBLIC_METHODS

    public void FadeIn()
    {
    }

    public void FadeOut()
    {
        GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
        GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeIn", SendMessageOptions.DontRequireReceiver);
        // DontRequireReceiver lets a page without SetScrollerPosition ignore the call. The stored
        // scroller position is cast to int before sending.
        GameManager.Instance.guiElements.lastOpenedPage.SendMessage("SetScrollerPosition", (int)GameManager.Instance.guiElements.lastScrollerPosition, SendMessageOptions.DontRequireReceiver);

        animator.DoFadeOut();
    }

    #endregion


    #region UPDATE
    private void Update()
    {
        GameManager.Instance.HandleAndroidBackButton(animator, new UnityEngine.Events.UnityAction(() =>
        {
            FadeOut();
        }));
    }
    #endregion
}
