/*
 * Shows a weekly tournament ladder of twenty ranks: three fixed podium entries plus a scrolled
 * list that is built once from prefabs. FadeIn reads the seconds left in the current tournament
 * and schedules a backend results poll and a 30-second tick. The tick switches between the
 * "current" and "result/next" info groups, and while the tournament runs it refills the ladder
 * from the cached results hashtable. FillLeaderboardData writes each rank, marks the logged-in
 * player, and can show a separator plus an extra row for a player ranked below twenty.
 * playerIndex, set while filling, tells CenterLeaderboardOnPlayer where the scroll view should
 * land.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;

public class GUIScreenTournamentLadder : MonoBehaviour
{
    [Header("Ladder entries")]
    public GUITournamentEntry[] entriesPodium;
    public ScrollRect scrollRect;
    public Transform entriesList;
    public GameObject threeDots;
    public GameObject ladderEntry;

    [Header("Info groups")]
    public GameObject tournamentCurrentGroup;
    public GameObject tournamentResultGroup;
    public GameObject tournamentNextGroup;

    [Header("Info texts")]
    public Text currentTour;
    public Text currentTime;
    public Text resultTour;
    public Text resultTime;

    private GameObject animationHandle;
    private GUIAnimator animator;

    private int secondsLeft;
    private Tournament currentTournament;

    /// <summary>
    /// Three ranks go to the podium. The list gets ladderLength - 2 rows: 17 for ranks 4–20 and one
    /// more reused as the out-of-ladder player row.
    /// </summary>
    private int ladderLength = 20;

    /// <summary>
    /// -2 is the starting value and scrolls to the top, -1 scrolls to the bottom where the
    /// out-of-ladder row sits, and 0 or more is the player's offset within the list.
    /// </summary>
    private int playerIndex = -2;

    private GameObject threeDotsEntry;
    private GameObject outLadderPlayerEntry;

    void Awake()
    {
        // FadeIn, FadeOut and the back button all rely on the animator found here under the
        // "AnimationHandle" child.
        animationHandle = transform.Find("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent<GUIAnimator>();
    }

    void Localize()
    {
        
    }

    public void FillLeaderboardData (Hashtable data)
    {
        GameManager.Instance.Log("Fill leaderboardData called");
        // Rows are created only while the list is empty. Later calls reuse the existing rows and
        // only rewrite their contents.
        if (entriesList.childCount == 0) {
            for (int i = 0; i < (ladderLength - 2); i++) {
                GameObject row = Instantiate(ladderEntry);
                row.transform.SetParent(entriesList);
                row.transform.localScale = Vector3.one;

                // The last row created (i == 17) is not a rank row; it is kept aside for the
                // player when they rank below twenty.
                if (i == (ladderLength - 3)) {
                    outLadderPlayerEntry = row;
                }
            }

            threeDotsEntry = Instantiate(threeDots);
            threeDotsEntry.transform.SetParent(entriesList);
            threeDotsEntry.transform.localScale = Vector3.one;
            threeDotsEntry.transform.SetAsLastSibling();

            // The separator is moved last first and the player row after it, so the final order is
            // 17 rank rows, the dots, then the player row.
            outLadderPlayerEntry.transform.SetAsLastSibling();

            threeDotsEntry.SetActive(false);
            outLadderPlayerEntry.SetActive(false);
        }

        // If the key is missing the list is null, and indexing it below throws. That exception is
        // caught, so every rank keeps its placeholder values.
        ArrayList leaderboard = (ArrayList)data["week_leaderboard"];

        bool playerInLeaderboard = false;
        int playerInternalWeekPosition = 0;
        try {
            // Unboxing requires a boxed double. A missing key or any other type throws and leaves
            // the position at 0, which never passes the > ladderLength check below.
            playerInternalWeekPosition = (int)((double)data["week_position"]);
            GameManager.Instance.Log("-------Player week position" + playerInternalWeekPosition);
        }catch {
            GameManager.Instance.Log("Player week position not setted");
        }

        // Each rank starts from dash placeholders and the unknown flag, so a rank with no server
        // data still shows a row.
        for (int i = 0; i < ladderLength; i++) {
            string userId=string.Empty;
            string username = "-";
            string time = "-'--\"---";
            string level = "-";
            string prize = "-";
            Texture flag = BackendManager.Instance.GetFlag("unknown");

            GUITournamentEntry entry = null;
            // Ranks 1–3 fill the podium. Rank i + 1 for i ≥ 3 uses list child i - 3, so rank 20
            // uses child 16.
            if (i < 3) {
                entry = entriesPodium[i];
            } else {
                Transform rowTransform = entriesList.GetChild(i - 3);
                entry = rowTransform.GetComponent<GUITournamentEntry>();
            }

            Hashtable userData = null;
            try {
                userData = (Hashtable)leaderboard[i];
            } catch {
                GameManager.Instance.Log("-----Not user");
            }

            if (userData!=null) {
                userId = (string)userData["id"];

                // The three weekly scores are summed before formatting; for example "20.5", "21"
                // and "22" give 63.5 seconds.
                float finalTime = float.Parse((string)(userData["week_score_1"])) + float.Parse((string)(userData["week_score_2"])) +
                    float.Parse((string)(userData["week_score_3"]));
                time = GameManager.Instance.ConvertSecondsToTime(finalTime);

                string facebookId = string.Empty;
                // If id_fb holds something other than a string, the cast throws and the error is
                // ignored. facebookId then stays empty and the entry's FbId is left as it was.
                try {
                    facebookId=(string)(userData["id_fb"]);
                    entry.FbId= facebookId;
                } catch {
                    
                }

                // Matching the row id against the stored login id makes the player's own row use
                // local name, level, flag and avatar instead of the server fields.
                if (userId == CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("user_idLogin")) {
                    
                    username = GameManager.Instance.GetPlayerUsername();
                    GameManager.Instance.Log("-----Player FB name tournament" + username);

                    level = GameManager.Instance.GetPlayerLevel().ToString();
                    flag = BackendManager.Instance.GetPlayerFlag();

                    AvatarManager.Instance.GetPlayerAvatar(entry);

                    playerInLeaderboard = true;
                    // Rank i + 1 maps to offset i - 2, so rank 11 gives 8; the podium ranks give
                    // 0, the top of the list.
                    playerIndex = Mathf.Max(i-2, 0);
                    GameManager.Instance.Log("------ Player is in 20th ranking");

                    // When the player is inside the top twenty, any separator and extra row left
                    // visible by an earlier fill are hidden again.
                    if (threeDotsEntry != null && outLadderPlayerEntry != null){
                        GameManager.Instance.Log("------ Not Out 20th ranking");
                        threeDotsEntry.SetActive(false);
                        outLadderPlayerEntry.SetActive(false);
                    }
                } else {
                    username = GameManager.Instance.GetUsername((string)(userData["fb_first_name"]), (string)(userData["fb_last_name"]), (string)(userData["id"]));
                    playerInLeaderboard = false;
                    level = (string)(userData["level"]);
                    flag = BackendManager.Instance.GetFlag((string)(userData["fb_location"]));
                    AvatarManager.Instance.GetAvatarByID(facebookId, username, entry);
                }

                // Only non-empty Facebook ids are recorded in the backend's usedFbIDs collection.
                if (!string.IsNullOrEmpty(facebookId)) {
                    BackendManager.Instance.usedFbIDs.Add(facebookId);
                }
            }

            // Prizes are looked up by rank index. Ranks beyond the end of weeklyPrizesList show
            // "-".
            if (i<GameManager.Instance.weeklyPrizesList.Count) {
                prize = GameManager.Instance.weeklyPrizesList[i].ToString();
            }

            entry.Init((i + 1), username, time, level, prize, flag, userId);

        }
        // A failed position parse leaves the position at 0, so the out-of-ladder row needs a
        // server position above 20 and no row matched to the player.
        if (!playerInLeaderboard && playerInternalWeekPosition > ladderLength) {
            GameManager.Instance.Log("------ Not in 20th ranking");
            // The player's total is rebuilt from the locally stored week data by summing each
            // track's "time". A parse failure stops the loop but keeps the partial sum.
            Hashtable weekData = (Hashtable)JSON.JsonDecode(CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("tour_weekData"));
            float totalTime = 0;
            try {
                foreach (Hashtable trackData in weekData.Values) {
                    totalTime += float.Parse((string)trackData["time"]);
                }
            }catch {
                
            }

            // A total below 70 returns before the extra row is shown, and playerIndex keeps
            // whatever value it already had.
            if (totalTime < 70) {
                return;
            }

            if (threeDotsEntry != null && outLadderPlayerEntry != null) {
                threeDotsEntry.SetActive(true);
                outLadderPlayerEntry.SetActive(true);
            }

            GUITournamentEntry playerEntry= outLadderPlayerEntry.GetComponent<GUITournamentEntry>();
            string playerTime = GameManager.Instance.ConvertSecondsToTime(totalTime);
            playerEntry.Init(playerInternalWeekPosition, GameManager.Instance.GetPlayerUsername(), playerTime, 
                GameManager.Instance.GetPlayerLevel().ToString(), "-", BackendManager.Instance.GetPlayerFlag(), 
                CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("user_idLogin"));
            playerEntry.RequestPlayerAvatar();

            // -1 makes CenterLeaderboardOnPlayer scroll to the bottom, where this row sits.
            playerIndex = -1;
        }
    }

    /// <summary>
    /// Destroys every list child, including the separator and the player row, so the next fill
    /// rebuilds them. The podium is reset to ranks 1–3 with dashes and the generic avatar.
    /// </summary>
    public void CleanLadder ()
    {
        foreach (Transform child in entriesList) {
            Destroy(child.gameObject);
        }

        int position = 1;
        foreach (GUITournamentEntry entry in entriesPodium) {
            entry.Init(position, "-", "-", "-", "-", null, string.Empty);
            entry.ReceiveAvatar(AvatarManager.Instance.genericAvatar);
            position += 1;
        }
    }

    void UpdateTournamentData ()
    {
        StartCoroutine(BackendManager.Instance.NET_GetTournamentResults(true));
    }

    void UpdateCurrentTourInfo ()
    {
        // Past the 30-minute mark the tournament counts as running, and the shown countdown
        // excludes those last 30 minutes: 5400 seconds left displays 3600. At 30 minutes or less
        // the result and next-tournament groups are shown instead.
        if (secondsLeft > (30 * 60)) {
            tournamentCurrentGroup.SetActive(true);
            tournamentResultGroup.SetActive(false);
            tournamentNextGroup.SetActive(false);

            currentTour.text = string.Format(LanguageManager.Instance.GetLocalizedString("pr_tour_week_1p"), currentTournament.id);
            currentTime.text = GameManager.Instance.ConvertSecondsToRemainingTime(secondsLeft - (30 * 60));
            if (GameManager.Instance.guiElements.tournamentView.currentTournamentResults != null) {
                FillLeaderboardData(GameManager.Instance.guiElements.tournamentView.currentTournamentResults);
            }
        } else {
            tournamentCurrentGroup.SetActive(false);
            tournamentResultGroup.SetActive(true);
            tournamentNextGroup.SetActive(true);

            resultTour.text = string.Format(LanguageManager.Instance.GetLocalizedString("pr_tour_weekresult_1p"), GameManager.Instance.guiElements.tournamentView.currentTournament.id);
            resultTime.text = string.Format(LanguageManager.Instance.GetLocalizedString("pr_tour_nextin_1p"), GameManager.Instance.ConvertSecondsToRemainingTime(secondsLeft));

            //Back to MainMenu when the tournament is finished
            if (secondsLeft <= (0 * 60 * 60)) {
                CancelInvoke("UpdateCurrentTourInfo");
                Invoke("CleanLadder", 1);
                Invoke("GoBack", 1);
            }
        }
        // Ticks every 30 s (InvokeRepeating in FadeIn), so 30 s are taken per tick.
        secondsLeft -= 30;
        // Clamping at 0 keeps the countdown from going negative, so the zero check above fires on
        // the following tick.
        secondsLeft = (int)Mathf.Clamp(secondsLeft, 0, Mathf.Infinity);
    }

    /// <summary>
    /// Requests avatars again for every list row and podium entry, using the FbId and displayed
    /// name each one already holds.
    /// </summary>
    void UpdateAvatars ()
    {
        foreach (Transform entry in entriesList) {
            GUITournamentEntry tournamentEntry = entry.GetComponent<GUITournamentEntry>();
            AvatarManager.Instance.GetAvatarByID(tournamentEntry.FbId, tournamentEntry.username.text, tournamentEntry);
        }
        foreach (GUITournamentEntry entry in entriesPodium) {
            AvatarManager.Instance.GetAvatarByID(entry.FbId, entry.username.text, entry);
        }
    }

    IEnumerator DoFireworks()
    {
        // WaitForSecondsRealtime ignores Time.timeScale, so the delay is one real second even when
        // the game is paused.
        yield return new WaitForSecondsRealtime(1);
        GameManager.Instance.Log("Firing fireworks. Yuppie!");
    }

    public void FadeIn () 
    {
        currentTournament = GameManager.Instance.guiElements.tournamentView.currentTournament;

        GameManager.Instance.guiElements.topBar.FadeOut();
        GameManager.Instance.guiElements.bottomBar.FadeOut();
        GameManager.Instance.guiElements.effectsBGWindow.FadeIn();
        GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeOut", SendMessageOptions.DontRequireReceiver);

        // The fractional part of the span is dropped.
        secondsLeft = (int)GameManager.Instance.guiElements.tournamentView.span.TotalSeconds;

        // Results are polled every 10 seconds only while the tournament runs. During the result
        // phase they are fetched once and the fireworks coroutine starts.
        if (secondsLeft > (30 * 60)) {
            InvokeRepeating("UpdateTournamentData", 10f, 10f);
        } else {
            UpdateTournamentData();
            StartCoroutine("DoFireworks");
        }
        // The first tick is scheduled with no delay and then repeats every 30 seconds, matching
        // the 30 subtracted in each tick.
        InvokeRepeating("UpdateCurrentTourInfo", 0f, 30f);

        animationHandle.SetActive(true);
        animator.DoFadeIn();

        StartCoroutine("CenterLeaderboardOnPlayer");
    }

    IEnumerator CenterLeaderboardOnPlayer()
    {
        // Waits until the end of the frame before reading playerIndex and the entries' active
        // states.
        yield return new WaitForEndOfFrame();

        // The scroll is clamped and its velocity zeroed while the position is set; afterwards the
        // elastic movement is restored and velocity zeroed again.
        scrollRect.movementType = ScrollRect.MovementType.Clamped;
        scrollRect.velocity=Vector2.zero;
        if(playerIndex==-2){
            scrollRect.verticalNormalizedPosition = 1;
        }
        else if (playerIndex == -1) {
            scrollRect.verticalNormalizedPosition = 0;
        } else {
            //Child count minus the three dots and player entry when they are hidden
            int totalLength = entriesList.childCount;
            if (!threeDotsEntry.activeInHierarchy)
                totalLength--;
            if (!outLadderPlayerEntry.activeInHierarchy)
                totalLength--;

            // Position 1 is the top of the list. For example, playerIndex 8 with 19 children and
            // both extras hidden gives 1 - 8/17 ≈ 0.53.
            scrollRect.verticalNormalizedPosition = 1 - ((float)playerIndex / (float)totalLength);
        }
        scrollRect.movementType = ScrollRect.MovementType.Elastic;
        scrollRect.velocity = Vector2.zero;

    }

    public void GoBack ()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
        CancelInvoke("UpdateTournamentData");
        CancelInvoke("UpdateCurrentTourInfo");
        CancelInvoke("UpdateNextTourInfo");

        // During the result phase with time still left, the screen returns to the main menu
        // scroller. Otherwise, including at exactly 0, the last opened page is faded back in.
        if (secondsLeft < (30 * 60) && secondsLeft > 0) {
            AkSoundEngine.PostEvent("environment_on", GameManager.Instance.gameObject);
            GameManager.Instance.guiElements.scrollerMainMenu.FadeIn(2);
            GameManager.Instance.guiElements.bottomBar.EnableLinkButton();
            GameManager.Instance.guiElements.effectsBGSolid.FadeOut();
        } else {
            GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeIn", SendMessageOptions.DontRequireReceiver);
        }

        GameManager.Instance.guiElements.effectsBGWindow.FadeOut();

        FadeOut();
    }

    void FadeOut ()
    {
        animator.DoFadeOut();
    }
    
    void Update()
    {
        // The Android back button takes the same path as the on-screen back button.
        GameManager.Instance.HandleAndroidBackButton(animator, delegate {
            GoBack();
        });
    }

}
