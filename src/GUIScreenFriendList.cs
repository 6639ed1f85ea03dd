/*
 * Drives the friends screen: it shows either a connect button or a friend list depending on the
 * stored login type, builds one entry per backend friend ordered by descending priority, and
 * switches scrolling on or off by entry count each physics step. It also keeps a per-friend
 * challenge counter as a JSON object in ObscuredPrefs under "user_challengesPerFriends", which is
 * read, incremented and pruned by id. FadeIn hides the bars, fades out the previous page and shows
 * a one-time tutorial; Close and the Android back button reverse this. Awake must run before
 * FadeIn, FadeOut or FixedUpdate, since they use the animator it looks up.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

public class GUIScreenFriendList : MonoBehaviour
{
    [Header("Interface")]
    
    public GameObject FBConnectButton;
    public GameObject FBInviteButton;
    public GameObject friendsGroup;
    public ScrollRect friendsScrollrect;
    public RectTransform scroller;
    public GameObject scrollbar;

    [Header("Entries")]
    public GameObject friendEntry;

    [Header("Texts")]
    public Text textTitle;
    public Text textInvite;
    public Text textLogin;
    public Text textLoginPrize;
    [Header("Tutorial Sprites")]
    public Sprite tutorialLogin;
    public Sprite tutorialInvite;
    public Sprite tutorialAddRival;
    public Sprite tutorialChallenge;

    /// <summary>
    /// Set in Awake from the AnimationHandle child and null until then.
    /// </summary>
    private GUIAnimator animator;
    [HideInInspector]
    public GameObject animationHandle;
    [HideInInspector]
    public ENTRYFriend entryInChallenge;

    private void Awake()
    {
        // Needs a direct child named AnimationHandle; Find returns null otherwise and reading
        // gameObject from it throws.
        animationHandle = transform.Find("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent<GUIAnimator>();
    }

    private void Start()
    {
        Localize();
    }

    void Localize()
    {
        textTitle.text = LanguageManager.Instance.GetLocalizedString("friends").ToUpper();
        textInvite.text = LanguageManager.Instance.GetLocalizedString("invite_friends").ToUpper();
        textLogin.text = LanguageManager.Instance.GetLocalizedString("connect");
        // The prize is formatted with group separators and no decimals, so 1500 shows as 1,500 in
        // a culture that groups with commas.
        textLoginPrize.text = LanguageManager.Instance.GetLocalizedString("prize") + ": " +  GameManager.Instance.socialLoginCoinPrize.ToString("N0");
    }

    private void FixedUpdate()
    {
        // Skips the layout check while the screen's animated content is hidden.
        if (!animator.gameObject.activeInHierarchy) return;

        // Six or more entries get vertical scrolling with an elastic bounce, while five or fewer
        // are clamped and cannot scroll.
        if (scroller.childCount > 5)
        {
            scrollbar.SetActive(true);
            friendsScrollrect.movementType = ScrollRect.MovementType.Elastic;
            friendsScrollrect.vertical = true;
            scrollbar.SetActive(true);
        }
        else
        {
            scrollbar.SetActive(false);
            friendsScrollrect.movementType = ScrollRect.MovementType.Clamped;
            friendsScrollrect.vertical = false;
            scrollbar.SetActive(false);

        }
    }

    public void DoLogin()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        FacebookManager.Instance.Login();
    }

    public void GenerateFriendList()
    {
        // Only the login type "30" counts as connected here; any other stored value, including an
        // empty one, shows the connect button and leaves the list as it was.
        if (ObscuredPrefs.GetString("user_loginType") != "30")
        {
            FBInviteButton.SetActive(false);
            FBConnectButton.SetActive(true);
            friendsGroup.SetActive(false);
            return;
        }
        else
        {
            FBInviteButton.SetActive(true);
            friendsGroup.SetActive(true);
            FBConnectButton.SetActive(false);
        }

        // Clears the previous entries; Destroy is deferred to the end of the frame, so the old
        // children are still under scroller when RefreshFriends runs below.
        foreach (Transform child in scroller)
        {
            Destroy(child.gameObject);
        }

        List<GameObject> friendList = new List<GameObject>();

        // A friend whose entry throws while being built is skipped by the empty catch, so the list
        // can hold fewer entries than the backend list.
        foreach (Friend friend in BackendManager.Instance.friendList)
        {
            try
            {
                GameObject entryObject = Instantiate(friendEntry);
                entryObject.name = "EntryFriend";

                ENTRYFriend entry = entryObject.GetComponent<ENTRYFriend>();
                entry.friend = friend;
                friendList.Add(entryObject);
            }
            catch
            {

            }
        }

        // An ascending sort followed by Reverse gives descending priority: priorities 1, 3, 2
        // become 1, 2, 3, then 3, 2, 1. List.Sort is unstable, so entries with equal priority have
        // no fixed order.
        friendList.Sort(delegate(GameObject a, GameObject b)
        {
            return a.GetComponent<ENTRYFriend>().priority.CompareTo(b.GetComponent<ENTRYFriend>().priority);
        });
        friendList.Reverse();

        foreach (GameObject entryObject in friendList)
        {
            // Reparenting can change the entry's scale, so it is reset to one.
            entryObject.transform.SetParent(scroller);
            entryObject.transform.localScale = Vector3.one;
        }

        RefreshFriends();
    }

    public void PressInvite()
    {
        FacebookManager.Instance.OpenInvitePopup();
    }

    public void RefreshFriends()
    {
        foreach (Transform child in scroller)
        {
            child.GetComponent<ENTRYFriend>().Refresh();
        }
    }

    public void SelectCoins()
    {
        FadeOut();

        // Invoke finds the method by its name string, so renaming OpenCoins breaks this without a
        // compile error; the delay lets the fade-out start first.
        Invoke("OpenCoins", .1f);
    }

    public int GetChallengeCountWithUser(string id)
    {
        if (string.IsNullOrEmpty(ObscuredPrefs.GetString("user_challengesPerFriends"))) return 0;

        // The stored JSON maps friend ids to counts, and its numbers come back as double, hence
        // the double-then-int cast below.
        Hashtable users = ((Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("user_challengesPerFriends")));

        if (users.ContainsKey(id))
        {
            return (int)((double)users[id]);
        }
        else
        {
            return 0;
        }
    }

    public void IncreaseChallengeWithUser(string id)
    {
        Hashtable users;

        // Starts from an empty table when nothing is stored yet.
        if (string.IsNullOrEmpty(ObscuredPrefs.GetString("user_challengesPerFriends")))
        {
            users = new Hashtable();
        }
        else
        {
            users = ((Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("user_challengesPerFriends")));
        }

        // Example: a stored count of 2 decodes as 2.0, becomes 3 and is written back, while an
        // unknown id starts at 1.
        if (users.ContainsKey(id))
        {
            int counter = (int)((double)users[id]);
            users[id] = ++counter;
        }
        else
        {
            users.Add(id, 1);
        }

        ObscuredPrefs.SetString("user_challengesPerFriends", JSON.JsonEncode(users));
    }

    public void DeleteChallengesWithuser(string id)
    {
        if (string.IsNullOrEmpty(ObscuredPrefs.GetString("user_challengesPerFriends"))) return;

        Hashtable users = ((Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("user_challengesPerFriends")));

        if (users.ContainsKey(id))
        {
            users.Remove(id);
            // Writes back only when an entry was actually removed.
            ObscuredPrefs.SetString("user_challengesPerFriends", JSON.JsonEncode(users));
        }
    }

    void OpenCoins()
    {
        GameManager.Instance.guiElements.shopView.gameObject.SetActive(true);
        GameManager.Instance.guiElements.shopView.FadeIn(gameObject);
        GameManager.Instance.guiElements.shopView.SelectCoinsShop();
    }

    void OpenTutorial()
    {
        // Lifts the input blocker that FadeIn set, then queues four tutorial pages; only the last
        // page gets an ok label, and Init shows them.
        GameManager.Instance.guiElements.inputBlocker.SetActive(false);

        GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_friends_1"), LanguageManager.Instance.GetLocalizedString("pr_tut_friends_2"), tutorialLogin, string.Empty);
        GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_friends_3"), string.Empty, tutorialInvite, string.Empty);
        GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_friends_4"), string.Empty, tutorialAddRival, string.Empty);
        GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_friends_6"), string.Empty, tutorialChallenge, LanguageManager.Instance.GetLocalizedString("ok"));
        GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Girl, null);
    }

    public void FadeIn()
    {
        GameManager.Instance.guiElements.topBar.FadeOut();
        GameManager.Instance.guiElements.bottomBar.FadeOut();
        GameManager.Instance.guiElements.effectsBGWindow.FadeIn();
        GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeOut", SendMessageOptions.DontRequireReceiver);
        GameManager.Instance.DisableShadows();

        animationHandle.SetActive(true);
        animator.DoFadeIn();

        RefreshFriends();

        // The flag is set at once, so the tutorial is scheduled only on the first FadeIn; input
        // stays blocked for the half second until OpenTutorial runs.
        if (ObscuredPrefs.GetInt("tutorial_friends") == 0)
        {
            GameManager.Instance.guiElements.inputBlocker.SetActive(true);
            Invoke("OpenTutorial", .5f);
            ObscuredPrefs.SetInt("tutorial_friends", 1);
        }
    }

    public void Close()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
        GameManager.Instance.EnableShadows();
        GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
        GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeIn", SendMessageOptions.DontRequireReceiver);
        // Restores the previous page's scroll position, truncated to int.
        GameManager.Instance.guiElements.lastOpenedPage.SendMessage("SetScrollerPosition", (int)GameManager.Instance.guiElements.lastScrollerPosition, SendMessageOptions.DontRequireReceiver);

        FadeOut();
    }

    public void FadeOut()
    {
        animator.DoFadeOut();
    }

    private void Update()
    {
        // Passes the animator and Close to the shared Android back-button handler each frame.
        GameManager.Instance.HandleAndroidBackButton(animator, delegate
        {
            Close();
        });
    }
}
