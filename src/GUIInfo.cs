/*
 * Builds and shows a paged info screen. Callers first add pages instantiated from prefabs, then
 * call Init with a character and an optional action. Init hides the button on every text-image
 * page except the last, picks the character sprite (a Japanese variant when GameManager reports
 * Japanese), fades in and scrolls back to the first page. While the screen is visible, FixedUpdate
 * lights the indicator dot that matches the scroll position. Close schedules the action and the
 * destruction of all pages and dots 0.5 seconds later, while the fade-out runs.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;

public class GUIInfo : MonoBehaviour
{
    //Dot objects
    [Header("Dot elements")]
    public Transform    dotGroup;
    public GameObject   dotObject;
    public Sprite       dotOn;
    public Sprite       dotOff;

    //Scroller objects
    [Header("Scroll elements")]
    public Transform    scroller;
    public ScrollRect   scrollRect;
    public RectTransform pageGroup;

    //Character UI image components
    [Header("Character UI elements")]
    public Sprite       charGirl;
    public Sprite       charManager;
    public Sprite       charMechanic;
    public Sprite       charGirlJap;
    public Sprite       charManagerJap;
    public Sprite       charMechanicJap;
    public Image        charImage;
    public Image        charImageShadow;

    //Page prefabs
    [Header("Page objects")]
    public GameObject   pageTextImage;
    public GameObject   pageLevelUp;
    public GameObject   pageInstantOffer;
    public GameObject   pageRemoveAds;

    public enum Character
    {
        Girl,
        Manager,
        Mechanic
    }

    //Private vars
    UnityAction         actionToDo;
    GameObject          animationHandle;

    [HideInInspector]
    public GUIAnimator  animator;

    void Awake()
    {
        animationHandle = transform.Find("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent<GUIAnimator>();
    }

    public void AddPageTextImage(string upperText, string lowerText, Sprite image, string button)
    {
        GameObject page = Instantiate(pageTextImage);
        // SetParent keeps world scale by default, so localScale is reset to one afterwards to undo
        // the canvas scaling.
        page.transform.SetParent(scroller);
        // Pages appear in the order they are added.
        page.transform.SetAsLastSibling();
        page.transform.localScale = Vector3.one;
        page.GetComponent<INFO_TextImage>().Init(upperText, lowerText, image, button);

        // Only text-image pages add a dot; the other Add methods create none.
        GameObject dot = Instantiate(dotObject);
        dot.transform.SetParent(dotGroup);
        dot.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Unlike AddPageTextImage this adds no indicator dot, so the dot count can be lower than the
    /// page count.
    /// </summary>
    public void AddPageLevelUp()
    {
        GameObject page = Instantiate(pageLevelUp);
        page.transform.SetParent(scroller);
        page.transform.SetAsLastSibling();
        page.transform.localScale = Vector3.one;
        page.GetComponent<INFO_LevelUp>().Init();
    }

    public void AddPageInstantOffer()
    {
        GameObject page = Instantiate(pageInstantOffer);
        page.transform.SetParent(scroller);
        page.transform.SetAsLastSibling();
        page.transform.localScale = Vector3.one;
        page.GetComponent<INFO_InstantOffer>().Init();
    }

    public void AddPageRemoveAds()
    {
        GameObject page = Instantiate(pageRemoveAds);
        page.transform.SetParent(scroller);
        page.transform.SetAsLastSibling();
        page.transform.localScale = Vector3.one;
        page.GetComponent<INFO_RemoveAds>().Init();
    }

    public void Init(Character character, UnityAction action)
    {
        // With no pages added, Init only logs and returns: the action is not stored and nothing is
        // shown.
        if(scroller.childCount == 0)
        {
            GameManager.Instance.Log("Can't init Info screen without adding pages first.");
            return;
        }

        int childIndex = 0;
        foreach(Transform child in scroller) 
        { 
            // Only the last child keeps its button; with four pages, indexes 0 to 2 lose theirs
            // and index 3 keeps it. Pages without INFO_TextImage are left alone.
            if(childIndex < scroller.childCount-1 && child.GetComponent<INFO_TextImage>())
            {
                child.GetComponent<INFO_TextImage>().buttonObject.SetActive(false);
            }
            childIndex++;
        }

        actionToDo  = action;

        SetCharacter(character);

        FadeIn();

        // Started by name, so it only works while the method keeps exactly this name.
        StartCoroutine("SetScrollerAtBegin");
    }

    /// <summary>
    /// Sets the position now and again at the end of the frame, after the preferred widths set in
    /// FadeIn have been laid out.
    /// </summary>
    IEnumerator SetScrollerAtBegin()
    {
        scrollRect.horizontalNormalizedPosition = 0;

        yield return new WaitForEndOfFrame();

        scrollRect.horizontalNormalizedPosition = 0;
    }

    void SetCharacter(Character character)
    {
        // The image and its shadow always get the same sprite.
        if (GameManager.Instance.IsJapanese())
        {
            switch (character)
            {
                case Character.Girl:
                    charImage.sprite = charGirlJap;
                    charImageShadow.sprite = charGirlJap;
                    break;
                case Character.Manager:
                    charImage.sprite = charManagerJap;
                    charImageShadow.sprite = charManagerJap;
                    break;
                case Character.Mechanic:
                    charImage.sprite = charMechanicJap;
                    charImageShadow.sprite = charMechanicJap;
                    break;
            }
        }
        else
        {
            switch (character)
            {
                case Character.Girl:
                    charImage.sprite = charGirl;
                    charImageShadow.sprite = charGirl;
                    break;
                case Character.Manager:
                    charImage.sprite = charManager;
                    charImageShadow.sprite = charManager;
                    break;
                case Character.Mechanic:
                    charImage.sprite = charMechanic;
                    charImageShadow.sprite = charMechanic;
                    break;
            }
        }
    }

    void FixedUpdate()
    {
        // Skips all dot work while the screen is hidden.
        if (!animationHandle.activeInHierarchy) return;

        if (scroller.childCount > 1)
        {
            // Maps the scroll x (0 to 1) to a page index: with 4 pages and x = 0.6, floor(2.4)
            // gives 2; x = 1 gives 4, which is clamped to 3.
            int position = Mathf.Clamp(Mathf.FloorToInt(scroller.childCount * scrollRect.normalizedPosition.x), 0, scroller.childCount - 1);
            int childIndex = 0;
            foreach(Transform child in dotGroup) 
            {
                if (childIndex == position)
                {
                    child.GetComponent<Image>().sprite = dotOn;
                }
                else
                {
                    child.GetComponent<Image>().sprite = dotOff;
                }
                childIndex++;
            }
        }
    }

    void FadeIn()
    {
        //Animate in
        animationHandle.gameObject.SetActive(true);
        animator.DoFadeIn();

        // Each page is 550 units narrower than the page group; a 1600-wide group gives 1050. Every
        // page must carry a LayoutElement or GetComponent returns null and this throws.
        int pageWidth = Mathf.RoundToInt(pageGroup.rect.width - 550);
        foreach (Transform child in scroller)
        {
            child.GetComponent<LayoutElement>().preferredWidth = pageWidth;
        }

        // The dots are shown only when there is more than one page.
        if (scroller.childCount > 1)
        {
            dotGroup.gameObject.SetActive(true);
        }
        else
        {
            dotGroup.gameObject.SetActive(false);
        }

        GameManager.Instance.Disable3DUICameras();
    }

    public void Close()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        // Both calls wait 0.5 seconds, so the fade-out runs before the action and the page
        // cleanup; DoAction checks for null again when it runs.
        if (actionToDo != null) Invoke("DoAction", 0.5f);
        Invoke("DeletePages", 0.5f);
        FadeOut();
    }

    void DoAction()
    {
        if (actionToDo != null) actionToDo();
    }

    public void FadeOut()
    {
        //Animate out
        animator.DoFadeOut();

        GameManager.Instance.Invoke("Enable3DUICameras", 0.5f);
    }

    void DeletePages()
    {
        // Destroy takes effect at the end of the frame, so removing children while iterating over
        // them does not disturb the loop.
        foreach (Transform child in scroller)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in dotGroup)
        {
            Destroy(child.gameObject);
        }
    }
}
