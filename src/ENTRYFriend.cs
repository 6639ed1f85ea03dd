/*
 * Shows one friend as a row in a Unity friend list and handles the buttons on that row. Refresh
 * fills the row from `friend` and computes `priority`, and the friendship status chooses between
 * the challenge chips and a friend-request panel. The button handlers set the open flags, start
 * `BackendManager` coroutines and show popups through `customPopup`, and the success callbacks
 * update the row or remove it. `FixedUpdate` turns the flags `openChallenge`, `openRemove` and
 * `openEntry` into eased animations on each physics step, and destroys the row once a close has
 * faded it out. Before a row opens a panel it cancels the open panels on every sibling row under
 * the same parent.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using CodeStage.AntiCheat.ObscuredTypes;

public class ENTRYFriend : MonoBehaviour
{
    [Header("Main container")]
    public RectTransform friendContainer;
    public GameObject graphicContainer;
    /// <summary>
    /// Refresh sets this to 0, then UpdateFriendStatus may overwrite it, then Refresh adds 1 for an
    /// unlinked friend and the challenge count. Example: a Sent friend who is unlinked and has 2
    /// challenges gives -1 + 1 + 2 = 2.
    /// </summary>
    public float priority;

    [Header("Friend UI data")]
    public Text usernameText;
    public Text levelText;
    public RawImage userAvatar;
    public RawImage flag;
    public GameObject linkedIcon;
    public GameObject facebookIcon;

    [Header("Canvas groups")]
    public CanvasGroup fichesCanvasGroup;
    public CanvasGroup scrollerCanvasGroup;
    public CanvasGroup challengeCanvasGroup;

    [Header("Function groups")]
    public GameObject fichesGroup;
    public GameObject friendRequestGroup;
    public GameObject buttonAccept;
    public GameObject buttonRefuse;

    [Header("Remove circular button")]
    public GameObject removeButton;
    public Image removeImageRed;

    [Header("Remove red arrow")]
    public Text removeArrowText;
    public Image removeArrowImage;
    public RectTransform removeArrowContainer;
    public GameObject removeArrowButton;

    [Header("Other interface elements")]
    public RectTransform scroller;
    public RectTransform fichePivot;
    public LayoutElement playerDataGroup;
    public Image backBlack;
    public SecondScrollRect secondScrollRect;

    [Header("Texts")]
    public Text textChallenge;
    public Text textRemove;
    public Text textRequests;
    public Text textFriendStatus;

    /// <summary>
    /// Each timer moves between 0 and 1 by `animSpeed` per `FixedUpdate`, and the matching value is
    /// its SmoothStep easing.
    /// </summary>
    private float animFadeTimer;
    private float animFadeValue;
    private float animRemoveTimer;
    private float animRemoveValue;
    private float animChallengeTimer;
    private float animChallengeValue;
    private LayoutElement layout;
    private CanvasGroup canvas;
    /// <summary>
    /// Taken in Awake, before the fade animation starts scaling `preferredHeight` down from it.
    /// </summary>
    private float maxLayoutHeight;

    private int selectedChallengeType;
    /// <summary>
    /// Set when the challenge is confirmed, so ChallengeSuccess deducts the cost of the type that
    /// was actually sent.
    /// </summary>
    private ObscuredInt selectedChallengeCost;

    /// <summary>
    /// Becomes true only when the remove arrow is fully open, which lets the second press of
    /// PressDelete go on to the deletion.
    /// </summary>
    private bool canDelete;
    /// <summary>
    /// Once set, `FixedUpdate` destroys the GameObject as soon as the fade value reaches 0.
    /// </summary>
    private bool isClosing;

    [HideInInspector]
    public Friend friend;
    [HideInInspector]
    public int requestsForThisFriend;
    [HideInInspector]
    public bool openEntry;
    [HideInInspector]
    public bool openRemove;
    [HideInInspector]
    public bool openChallenge;

    /// <summary>
    /// At 0.06 per step a timer needs 17 fixed steps to go from 0 to 1, since 1 / 0.06 is about
    /// 16.7.
    /// </summary>
    private float animSpeed = 0.06f;

    private bool canSendRequest = true;

    void Awake()
    {
        // The fade timer starts at 0, so a new row grows in from zero height.
        openEntry = true;
        canvas = GetComponent<CanvasGroup>();
        layout = GetComponent<LayoutElement>();
        maxLayoutHeight = layout.preferredHeight;
    }

    void Start()
    {
        secondScrollRect.OtherScrollRect = GameManager.Instance.guiElements.friendListView.friendsScrollrect;
        Localize();
    }

    public void Refresh()
    {
        // The reset comes first because UpdateFriendStatus may replace it with its own base value,
        // and the additions below stack on whatever base is left.
        priority = 0;
        UpdateFriendStatus();

        usernameText.text = GameManager.Instance.GetUsername(friend._fbName, friend._fbSurname, friend._userId);
        levelText.text = friend._level.ToString();
        flag.texture = BackendManager.Instance.GetFlag(friend._country);

        // `ReceiveAvatar` below is the public method that sets the avatar texture.
        AvatarManager.Instance.GetAvatarByID(friend._fbId, friend._userId, this);


        // Only linked friends get the circular remove button, and unlinked ones add 1 to priority.
        if (friend._linked)
        {
            linkedIcon.SetActive(true);
            facebookIcon.SetActive(false);
            removeButton.SetActive(true);
        }
        else
        {
            priority++;
            linkedIcon.SetActive(false);
            facebookIcon.SetActive(true);
            removeButton.SetActive(false);
        }

        priority += GameManager.Instance.guiElements.friendListView.GetChallengeCountWithUser(friend._userId);
    }

    public void Localize()
    {
        textRemove.text = LanguageManager.Instance.GetLocalizedString("pr_chal_remove").ToUpper();
        textChallenge.text = LanguageManager.Instance.GetLocalizedString("pr_friend_ask_challenge").ToUpper();
    }

    /// <summary>
    /// Deletion takes two presses. The first opens the red arrow and schedules CancelDeletion after
    /// 2 seconds. `canDelete` only becomes true once `FixedUpdate` has fully opened the arrow, and
    /// a press after that sends the delete request.
    /// </summary>
    public void PressDelete()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
        // GetComponent assumes every sibling under the parent carries ENTRYFriend, otherwise
        // calling methods on the result throws.
        foreach (Transform child in transform.parent)
        {
            if (child != transform)
            {
                ENTRYFriend sibling = child.GetComponent<ENTRYFriend>();
                sibling.CancelConfirm();
                sibling.CancelDeletion();
            }
        }

        if (!canDelete)
        {
            openRemove = true;
            Invoke("CancelDeletion", 2f);
        }
        else
        {
            CancelInvoke("CancelDeletion");
            PressDeleteFriend();
        }
    }

    /// <summary>
    /// Starts the fade-out by clearing `openEntry`, clears the matching slot in the backend friend
    /// list, and removes the challenges with this user. The popup is closed only when a server
    /// reply led here.
    /// </summary>
    void CloseAndDeleteFriend(bool closePopup)
    {
        if(closePopup)
        {
            GameManager.Instance.guiElements.customPopup.FadeOut();
        }
        isClosing = true;
        openEntry = false;
        CancelInvoke("CancelDeletion");

        for (int i = 0; i < BackendManager.Instance.friendList.Length; i++)
        {
            Friend listedFriend = BackendManager.Instance.friendList[i];

            // Slots that are already null throw when `_userId` is read, and the empty catch skips
            // them. The loop stops at the first match.
            try
            {
                if (listedFriend._userId == friend._userId)
                {
                    BackendManager.Instance.friendList[i] = null;
                    break;
                }
            }
            catch{}
        }

        GameManager.Instance.guiElements.friendListView.DeleteChallengesWithuser(friend._userId);
    }

    /// <summary>
    /// `type` is 1-based: type 2 clones the second child of `scroller`. The press is ignored while
    /// a challenge panel is open or after 3 pending requests, and too few coins opens the coin
    /// selection instead.
    /// </summary>
    public void PressChallenge(int type)
    {
        if (openChallenge || !canSendRequest)
            return;

        if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("user_coins") < BackendManager.Instance.GetChallengeValue(type))
        {
            GameManager.Instance.guiElements.friendListView.SelectCoins();
            return;
        }

        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
        selectedChallengeType = type;


        foreach (Transform child in transform.parent)
        {
            if (child != transform)
            {
                ENTRYFriend sibling = child.GetComponent<ENTRYFriend>();
                sibling.CancelConfirm();
                sibling.CancelDeletion();
            }
        }

        // Removes the chip cloned by an earlier press, so the pivot holds at most one.
        if (fichePivot.childCount > 0)
        {
            Destroy(fichePivot.GetChild(0).gameObject);
        }

        openChallenge = true;
        // Cancelling first restarts the 2-second auto-close instead of adding a second timer.
        CancelInvoke("CancelConfirm"); Invoke("CancelConfirm", 2f);
        GameObject cloned = Instantiate(scroller.GetChild(type - 1).gameObject);
        cloned.transform.SetParent(fichePivot);
        cloned.transform.localPosition = Vector3.zero;
        cloned.transform.localScale = Vector3.one;
        cloned.name = "CurrentFiche";
        cloned.layer = 3;
    }

    /// <summary>
    /// Registers this row as the one in a challenge on the friend list view, which ChallengeSuccess
    /// clears again, and fixes the cost before the request goes out.
    /// </summary>
    public void PressConfirmChallenge()
    {
        CancelDeletion();
        CancelConfirm();
        GameManager.Instance.guiElements.friendListView.entryInChallenge = this;
        selectedChallengeCost = BackendManager.Instance.GetChallengeValue(selectedChallengeType);
        GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_friend_startchal"), false);
        BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_DirectChallenge(friend._userId, selectedChallengeType, string.Empty, friend._level));
    }

    public void PressAcceptFriendship()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
        GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_label_pleasewait"), false);
        // On success the row switches to accepted, and on failure an error popup is shown.
        BackendManager.Instance.StartCoroutine(
            BackendManager.Instance.NET_UpdateFriendship(friend._userId, "accept",
            delegate { AcceptSuccess(); },
            delegate { ReplyFailed(); }));
    }

    public void PressRefuseFriendship()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
        GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_label_pleasewait"), false);
        // A successful decline removes the row the same way a deletion does.
        BackendManager.Instance.StartCoroutine(
            BackendManager.Instance.NET_UpdateFriendship(friend._userId, "decline",
            delegate { CloseAndDeleteFriend(true); },
            delegate { ReplyFailed(); }));
    }

    public void PressDeleteFriend()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
        GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_label_pleasewait"), false);
        BackendManager.Instance.StartCoroutine(
            BackendManager.Instance.NET_UpdateFriendship(friend._userId, "delete",
            delegate { CloseAndDeleteFriend(true); },
            delegate { DeleteFailed(); }));
    }

    /// <summary>
    /// Marks the friend accepted locally, rebuilds the row, then fetches the friend list from the
    /// server again.
    /// </summary>
    void AcceptSuccess()
    {
        GameManager.Instance.guiElements.customPopup.FadeOut();
        friend._friendshipStatus = Friend.FriendshipStatus.Accepted;
        UpdateFriendStatus();
        BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetFriends());
    }

    /// <summary>
    /// Raises the per-friend count and disables further challenges at 3, for example going from 2
    /// to 3. It also subtracts the stored cost from `user_coins` and adds it to
    /// `log_challengeBetAbs`.
    /// </summary>
    public void ChallengeSuccess()
    {
        BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_RefreshChallenges());
        GameManager.Instance.guiElements.friendListView.entryInChallenge = null;
        requestsForThisFriend++;
        canSendRequest = requestsForThisFriend < 3;
        UpdateRequestsText();
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("user_coins", CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("user_coins") - selectedChallengeCost);
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("log_challengeBetAbs", CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("log_challengeBetAbs") + selectedChallengeCost);

        GameManager.Instance.guiElements.friendListView.IncreaseChallengeWithUser(friend._userId);

        GameManager.Instance.guiElements.customPopup.Init(delegate { CloseRematchPopup(); }, LanguageManager.Instance.GetLocalizedString("ok"), LanguageManager.Instance.GetLocalizedString("pr_friend_challenge_sent"), false);
    }

    void CloseRematchPopup()
    {
        GameManager.Instance.guiElements.customPopup.FadeOut();
        // After a 0.3-second delay `GameManager` runs `RefreshCoins`.
        GameManager.Instance.Invoke("RefreshCoins", 0.3f);
    }

    void ReplyFailed()
    {
        GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_friend_reply_fail"), true);
    }

    /// <summary>
    /// Closes the remove arrow, so the next delete has to start with the first press again.
    /// </summary>
    void DeleteFailed()
    {
        GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_friend_delete_fail"), true);
        CancelDeletion();
    }

    /// <summary>
    /// A Refused status removes the row without a popup. Any other status leaves the panels
    /// unchanged.
    /// </summary>
    void UpdateFriendStatus()
    {
        switch (friend._friendshipStatus)
        {
            case Friend.FriendshipStatus.Accepted:
                UpdateAccepted();
                break;
            case Friend.FriendshipStatus.Pending:
                UpdatePending();
                break;
            case Friend.FriendshipStatus.Sent:
                UpdateSent();
                break;
            case Friend.FriendshipStatus.Refused:
                CloseAndDeleteFriend(false);
                break;
        }
    }

    /// <summary>
    /// Recounts waiting requests from the challenge view by comparing user ids as strings. The
    /// catch skips children without an ENTRYChallenge or with missing challenge data.
    /// </summary>
    void UpdateAccepted()
    {
        fichesGroup.SetActive(true);
        friendRequestGroup.SetActive(false);

        requestsForThisFriend = 0;
        foreach (Transform t in GameManager.Instance.guiElements.challengeView.challengeList.transform)
        {
            try
            {
                ENTRYChallenge entry = t.GetComponent<ENTRYChallenge>();
                if (friend._userId.ToString() == entry.challenge.opponent.id.ToString())
                {
                    if (entry.challengeStatus == ENTRYChallenge.ChallengeStatus.RequestWait)
                        requestsForThisFriend++;
                }
            }
            catch { }
        }

        if (requestsForThisFriend >= 3)
            canSendRequest = false;
        else
            canSendRequest = true;

        UpdateRequestsText();
    }

    void UpdateRequestsText()
    {
        // The localized format receives the current count and the fixed limit of 3.
        textRequests.text = string.Format(LanguageManager.Instance.GetLocalizedString("pr_friend_requests_2p"), requestsForThisFriend, 3);
    }

    void UpdatePending()
    {
        fichesGroup.SetActive(false);
        friendRequestGroup.SetActive(true);

        buttonAccept.SetActive(true);
        buttonRefuse.SetActive(true);
        textFriendStatus.text = GameManager.Instance.GetUsername(friend._fbName, friend._fbSurname, friend._userId) + " sent you a friend request! Accept?";
        textFriendStatus.text = string.Format(LanguageManager.Instance.GetLocalizedString("pr_friend_pending_1p"), GameManager.Instance.GetUsername(friend._fbName, friend._fbSurname, friend._userId));
        // One billion, far above anything Refresh can add.
        priority = 1f * 1000 * 1000 * 1000;
    }

    void UpdateSent()
    {
        fichesGroup.SetActive(false);
        friendRequestGroup.SetActive(true);

        buttonAccept.SetActive(false);
        buttonRefuse.SetActive(false);
        textFriendStatus.text = LanguageManager.Instance.GetLocalizedString("pr_chal_waitanswer");
        priority = -1;
    }

    void FixedUpdate()
    {
		// Nothing animates while the friend list's animation handle is inactive.
		if (GameManager.Instance.guiElements.friendListView.animationHandle.activeInHierarchy == false)
			return;

        // Rows outside the world-y band from 3400 to 4400 hide their graphics and close their
        // panels. A row at exactly 3400 or 4400 toggles nothing and keeps animating. Either toggle
        // ends the step early.
        if (transform.position.y < 3400f || transform.position.y > 4400f)
        {
            if (graphicContainer.activeInHierarchy)
            {graphicContainer.SetActive(false);openChallenge = false;openRemove = false;return;}
        }
        if (transform.position.y > 3400f && transform.position.y < 4400f && !graphicContainer.activeInHierarchy)
        {graphicContainer.SetActive(true);return;}


        #region challenge animation
        if(openChallenge)
            animChallengeTimer += animSpeed;
        else
            animChallengeTimer -= animSpeed; 

        
        animChallengeTimer = Mathf.Clamp01(animChallengeTimer);
        animChallengeValue = Mathf.SmoothStep(0.0f, 1.0f, animChallengeTimer);
        fichesCanvasGroup.alpha = (1 - animChallengeValue);

        // The scroller moves by 0.05 per step toward full alpha when challenges are allowed, and
        // toward 0.3 when they are not.
        if (canSendRequest)
        {
            if (scrollerCanvasGroup.alpha < 1)
            {
                scrollerCanvasGroup.alpha += 0.05f;
            }
        }
        else
        {
            if (scrollerCanvasGroup.alpha > 0.3f)
            {
                scrollerCanvasGroup.alpha -= 0.05f;
            }
        } 

        // The player data width grows from 1 to 11 as the challenge panel opens, while the panel
        // itself scales along x from 0 to 1.
        playerDataGroup.flexibleWidth = 1 + (animChallengeValue * 10);
        challengeCanvasGroup.alpha = animChallengeValue;
        challengeCanvasGroup.transform.localScale = new Vector3(animChallengeValue, 1, 1);

        // The chips are clickable only when the panel is fully closed, and the challenge group
        // only when it is fully open.
        if (animChallengeTimer <= 0f)
        {if(!fichesCanvasGroup.interactable)fichesCanvasGroup.interactable = true;}
        if (animChallengeTimer > 0f)
        {if(fichesCanvasGroup.interactable)fichesCanvasGroup.interactable = false;}

        if (animChallengeTimer >= 1f)
        {if(!challengeCanvasGroup.interactable)challengeCanvasGroup.interactable = true;}
        if (animChallengeTimer < 1f)
        {if(challengeCanvasGroup.interactable)challengeCanvasGroup.interactable = false;}
        #endregion

        #region remove animation
        if (openRemove)
            animRemoveTimer += animSpeed;
        else
            animRemoveTimer -= animSpeed;

        animRemoveTimer = Mathf.Clamp01(animRemoveTimer);
        animRemoveValue = Mathf.SmoothStep(0.0f, 1.0f, animRemoveTimer);
        // An alpha of 2v - 1 stays at or below 0 until v reaches 0.5, so the text appears only in
        // the second half. For example, v = 0.75 gives 0.5.
        removeArrowText.color = new Color(1, 1, 1, (animRemoveValue*2) - 1);
        removeArrowImage.color = new Color(1, 1, 1, (animRemoveValue));
        removeImageRed.color = new Color(1, 1, 1, (animRemoveValue));
        backBlack.color = new Color(0, 0, 0, (animRemoveValue * 0.5f));
        // The arrow widens to 73% of the container width, scaled by the eased value.
        removeArrowContainer.sizeDelta = new Vector2(friendContainer.rect.width * 0.73f * animRemoveValue, friendContainer.rect.height);

        // Reset on every step and then cleared by the checks below. The row stays interactable
        // only when the remove animation is at rest, fully closed or fully open, and the fade is
        // complete.
        canvas.interactable = true;

        if (animRemoveValue < 1)
        {
            if(animRemoveValue > 0f)
                if(canvas.interactable)
                    canvas.interactable = false;

            if(removeArrowButton.activeInHierarchy)
                removeArrowButton.SetActive(false);
        }
        else
        {
            if (!removeArrowButton.activeInHierarchy)
                removeArrowButton.SetActive(true);

            // Nothing in this method sets it back to false. Only CancelDeletion does.
            canDelete = true;
        }
        #endregion

        #region fade animation
        if(openEntry)
            animFadeTimer += animSpeed;
        else
            animFadeTimer -= animSpeed;

        animFadeTimer = Mathf.Clamp01(animFadeTimer);
        animFadeValue =  Mathf.SmoothStep(0.0f, 1.0f, animFadeTimer);

        canvas.alpha = animFadeValue;
        // Scaling y and `preferredHeight` together collapses the row's slot in the layout during
        // the fade.
        transform.localScale = new Vector3(1, animFadeValue, 1);
        layout.preferredHeight = maxLayoutHeight * animFadeValue;

        if(animFadeValue < 1)
            if(canvas.interactable)
                canvas.interactable = false;

        if (isClosing && animFadeValue <= 0)
        {Destroy(gameObject);}
        #endregion
    }

    /// <summary>
    /// Public so that sibling rows and the 2-second timer can close the arrow. Clearing `canDelete`
    /// makes the next delete start with the first press again.
    /// </summary>
    public void CancelDeletion()
    {
        CancelInvoke("CancelDeletion");
        openRemove = false;
        canDelete = false;
    }

    public void CancelConfirm()
    {
        CancelInvoke("CancelConfirm");
        openChallenge = false;
    }

    public void ReceiveAvatar(Texture2D avatar)
    {
        userAvatar.texture = avatar;
    }

    /// <summary>
    /// Reapplies the localized labels each time the row is enabled again.
    /// </summary>
    void OnEnable()
    {Localize();}
}
