/*
 * Shows one two-player race challenge and its controls, with the local user always on the left and
 * the opponent on the right. FadeIn calls SetupChallengeAndInterface, which reads the shared
 * challenge, challengeStatus and viewMode fields and sets the panels, car previews, bet chips,
 * round dots and countdown for that status. For status Init, FadeIn also starts
 * MatchMakingSequence, which spins a roller of fake avatars for five seconds, sets a new status
 * and rebuilds the screen. In Standard view with the bubble showing, setup copies the round into
 * GameManager's currentLocalChallenge and selects the track that StartChallengeRace then loads.
 * Callers must set challenge, challengeStatus and viewMode before FadeIn.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class GUIScreenChallengeDetail : MonoBehaviour {
	/// <summary>
	/// Standard is the browsing view with countdown, bubble and buttons. Finish is shown after a
	/// race: it reads the result from currentLocalChallenge, hides the bubble, buttons and dots,
	/// and its back path loads a menu track.
	/// </summary>
	public enum ViewMode {
		Standard,
		Finish
	}

	/// <summary>
	/// The P1 fields always show the local user and the P2 fields the opponent, whichever slot the
	/// user holds in the challenge; SetupTimes and SetupDots swap player 1 and player 2 data by
	/// userIsPlayerOne to keep this.
	/// </summary>
	[Header ("Player 1 (left)")]
	public Text P1_username;
	public Text P1_totalTime;
	public Text P1_timeLeft;
	public Text P1_totalGap;
	public Text P1_level;
	public Image P1_timeBarFill;
	public RawImage P1_flag;
	public RawImage P1_avatar;
	public GameObject P1_cup;
	public GameObject P1_timeLeftObject;
	public GameObject P1_totalTimeObject;
	public GameObject P1_totalGapObject;
	public GameObject P1_car;
	public GameObject P1_carPivot;

	[Header ("Player 2 (right)")]
	public Text P2_username;
	public Text P2_totalTime;
	public Text P2_timeLeft;
	public Text P2_totalGap;
	public Text P2_level;
	public Image P2_timeBarFill;
	public RawImage P2_avatar;
	public RawImage P2_flag;
	public Texture2D P2_standardAvatar;
	public GameObject P2_timeLeftObject;
	public GameObject P2_cup;
	public GameObject P2_usernameContainer;
	public GameObject P2_levelStar;
	public GameObject P2_avatarQuestionMark;
	public GameObject P2_totalTimeObject;
	public GameObject P2_totalGapObject;
	public GameObject P2_iconLink;
	public GameObject P2_iconFB;
	public GameObject P2_car;
	public GameObject P2_carPivot;


	[Header ("Player 1 fiche (left")]
	public GameObject P1_fiche;
	public Text P1_bet;
	public Image P1_betCrown;
	public GameObject P1_2_fiche;
	public Text P1_2_bet;
	public Image P1_2_betCrown;

	[Header ("Player 2 fiche (right)")]
	public GameObject P2_fiche;
	public Text P2_bet;
	public Image P2_betCrown;
	public GameObject P2_2_fiche;
	public Text P2_2_bet;
	public Image P2_2_betCrown;

	[Header ("Track Bubble")]
	public GUIItemPageManager pageManager;
	public Image bubbleBG;
	public Image bubbleFG;
	public Image bubbleShadow;
	public GameObject bubbleObject;

	[Header ("Interface elements")]
	public Text challengeStatusText;
	public Text ribbonText;
	public GameObject avatarRoller;
	public GameObject fakeAvatar;
	public GameObject realAvatar;
	public GameObject carShadow;

	[Header ("Dots")]
	public GameObject dotsGroup;
	public Sprite dotOff;
	public Sprite dotOn;
	public Sprite checkmarkWon;
	public Sprite checkmarkLose;

	[Header ("Buttons")]
	public GameObject buttonLogin;
	public GameObject buttonRematch;
	public GameObject buttonLink;
	public Text rematchCostText;

	[Header ("Texts")]
	public Text textRematch;

	[Header ("Tutorial transforms")]
	public RectTransform linkTutorial;



	[HideInInspector]
	public Challenge challenge;
	[HideInInspector]
	public ENTRYChallenge.ChallengeStatus challengeStatus;
	[HideInInspector]
	public ViewMode viewMode;
	[HideInInspector]
	public ENTRYChallenge selectedChallengeEntry;
	[HideInInspector]
	public float prevScrollerPosition;
	/// <summary>
	/// Round for challenge.currentRound, reset on every SetupChallengeAndInterface. It stays null
	/// when the index is out of range, and then SetupTimes and the bubble and track setup are
	/// skipped.
	/// </summary>
	private ChallengeRound thisRound;

	float rollerY;
	/// <summary>
	/// Time.time when the roller starts to spin. SpinRoller measures the spin's progress from it.
	/// </summary>
	float startTime;
	Vector3 VY;
	[HideInInspector]
	public GameObject animationHandle;
	private GUIAnimator animator;
	/// <summary>
	/// RawImages of the 50 roller clones made in Awake. MatchMakingSequence gives each one a
	/// texture before every spin.
	/// </summary>
	ArrayList fakeAvatars = new ArrayList ();
	/// <summary>
	/// Height of one roller slot in UI units. The roller's size and both of its resting offsets are
	/// multiples of this value.
	/// </summary>
	float avatarSize = 444;


	/// <summary>
	/// Finds the child "AnimationHandle" by name and throws if it is missing. It then fills the
	/// avatar roller once for the life of the screen.
	/// </summary>
	void Awake () {
		animationHandle = transform.Find ("AnimationHandle").gameObject;
		animator = animationHandle.GetComponent<GUIAnimator> ();

		// The 50 clones of the template go under the roller. The scale is reset because SetParent
		// keeps world scale by default, which would leave clones sized for a different parent.
		for (int i = 0; i < 50; i++) {
			GameObject fake = GameObject.Instantiate (fakeAvatar);
			fake.transform.SetParent (avatarRoller.transform);
			fake.transform.localScale = Vector3.one;
			fakeAvatars.Add (fake.GetComponent<RawImage> ());
		}

		// The roller is one slot high per child. With the real avatar, the template and the 50
		// clones that is 52 * 444 = 23088 units, if the roller held only those two before.
		avatarRoller.GetComponent<RectTransform> ().sizeDelta = new Vector2 (avatarSize, avatarSize * avatarRoller.transform.childCount);

		// The real avatar is moved to one end of the roller and the template to the other. This
		// lets the two offsets used elsewhere, 0 and -(avatarSize * (childCount - 1)), stop on
		// those end slots.
		realAvatar.transform.SetAsFirstSibling ();
		fakeAvatar.transform.SetAsLastSibling ();
	}


	/// <summary>
	/// Localisation runs once, when the component starts, not on every FadeIn.
	/// </summary>
	void Start () {
		Localize ();
	}

	void Localize () {
		textRematch.text = LanguageManager.Instance.GetLocalizedString ("pr_chal_rematch");
	}

	/// <summary>
	/// Each call rebuilds the whole screen. It first puts every element back to a neutral state,
	/// then the status switch turns on only what that status needs, so the result does not depend
	/// on what an earlier call showed. FadeIn, MatchMakingSequence and SentRematchRequest call it.
	/// </summary>
	void SetupChallengeAndInterface () {

		// The round index is 1-based. An out-of-range index or an empty round list leaves
		// thisRound null, so no earlier challenge's round is shown or set for the race.
		try {
			thisRound = (ChallengeRound)challenge.rounds [challenge.currentRound - 1];
		} catch {
			thisRound = null;
		}

		challengeStatusText.text = string.Empty;

		// Stops any countdown left from an earlier call. The turn statuses restart it with
		// InvokeRepeating, so without this step repeated calls would stack several timers.
		CancelInvoke ("UpdateTime");

		// PLAYER 1

		P1_avatar.texture = GameManager.Instance.guiElements.bottomBar.playerAvatar.texture;
		// The left side is copied from the bottom bar's avatar and name and the player's own
		// level, not from challenge, so it always shows the local user.
		P1_username.text = GameManager.Instance.guiElements.bottomBar.playerName.text;
		P1_level.text = GameManager.Instance.GetPlayerLevel ().ToString ();
		P1_flag.texture = BackendManager.Instance.GetPlayerFlag ();
		SetupPlayerCar ();
		// PLAYER 2

		if (challengeStatus == ENTRYChallenge.ChallengeStatus.Init || string.IsNullOrEmpty ((string)challenge.opponent.id)) {
			// Before matchmaking ends, or while the opponent has no id, the right side shows
			// dashes, the "unknown" flag and a question mark over the avatar.
			P2_username.text = "-";
			P2_level.text = "-";
			P2_flag.texture = BackendManager.Instance.GetFlag ("unknown");
			P2_avatarQuestionMark.SetActive (true);
		} else {
			P2_username.text = challenge.opponent.username;
			P2_level.text = challenge.opponent.level.ToString ();
			P2_flag.texture = BackendManager.Instance.GetFlag (challenge.opponent.location);
			P2_avatarQuestionMark.SetActive (false);
		}
		// This block sets the neutral defaults. The link button and friend icons start hidden so
		// the friend check below alone decides them, and the totals hold a dash placeholder that
		// SetupTimes replaces only with positive times.
		P2_username.transform.parent.gameObject.SetActive (true);
		P2_flag.gameObject.SetActive (true);
		P2_levelStar.SetActive (true);
		P2_usernameContainer.SetActive (true);
		P2_iconLink.SetActive (false);
		P2_iconFB.SetActive (false);
		buttonLink.SetActive (false);
		P1_totalGapObject.SetActive (false);
		P2_totalGapObject.SetActive (false);
		P1_cup.SetActive (false);
		P2_cup.SetActive (false);
		P1_totalTime.text = "-'--\"---";
		P2_totalTime.text = "-'--\"---";

		// Time
		P1_timeLeftObject.SetActive (false);
		P2_timeLeftObject.SetActive (false);
		bubbleObject.SetActive (true);
		dotsGroup.SetActive (true);
		buttonRematch.SetActive (false);
		buttonLogin.SetActive (false);
		P2_car.SetActive (false);

		// Setup Facebook opponent link state

		if (ObscuredPrefs.GetString ("user_loginType") == "30") { // logged in with Facebook
			if (!string.IsNullOrEmpty (challenge.opponent.idFB)) {
				// Has Facebook ID: the link shows unless the opponent is found on the friend list
				if (BackendManager.Instance.friendList.Length < 50)
					buttonLink.SetActive (true);
				// The link button is turned on for each friend that does not match, but only while
				// the friend list has fewer than 50 entries. A match hides it again and ends the
				// loop, so it stays visible only when no friend matches. An entry that throws
				// during the compare is skipped.
				foreach (Friend friend in BackendManager.Instance.friendList) {
					try {
						if (friend._userId == challenge.opponent.id.ToString ()) {
							// ------------ Found a match on friend list
							// This is a friend
							buttonLink.SetActive (false);
							if (friend._linked)
								P2_iconLink.SetActive (true);
							else
								P2_iconFB.SetActive (true);

							break;
						} else {
							// This is not a friend
							if (BackendManager.Instance.friendList.Length < 50)
								buttonLink.SetActive (true);
						}
					} catch {

					}
				}
			}
		}
		// Setup roll
		avatarRoller.transform.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, -(avatarSize * (avatarRoller.transform.childCount - 1)));

		// Setup bet icon
		switch (challenge.type) {
		// Sets the crown tint and the bet label for the challenge type. A type not listed here
		// keeps the text and colour the crown already had.
		case ChallengeType.ChallengeCov:
			P1_betCrown.color = GameManager.Instance.RGB (255, 255, 255);
			P1_bet.text = "50";
			break;
		case ChallengeType.ChallengeCopper:
			P1_betCrown.color = GameManager.Instance.RGB (254, 197, 0);
			P1_bet.text = "200";
			break;
		case ChallengeType.ChallangeGold:
			P1_betCrown.color = GameManager.Instance.RGB (168, 255, 0);
			P1_bet.text = "1 " + LanguageManager.Instance.GetLocalizedString ("pr_label_k").ToUpper ();
			break;
		case ChallengeType.ChallangeEmerald:
			P1_betCrown.color = GameManager.Instance.RGB (0, 254, 120);
			P1_bet.text = "5 " + LanguageManager.Instance.GetLocalizedString ("pr_label_k").ToUpper ();
			break;
		case ChallengeType.ChallangeRuby:
			P1_betCrown.color = GameManager.Instance.RGB (0, 188, 255);
			P1_bet.text = "10 " + LanguageManager.Instance.GetLocalizedString ("pr_label_k").ToUpper ();
			break;
		case ChallengeType.ChallangeSapphire:
			P1_betCrown.color = GameManager.Instance.RGB (168, 176, 255);
			P1_bet.text = "20 " + LanguageManager.Instance.GetLocalizedString ("pr_label_k").ToUpper ();
			break;
		case ChallengeType.ChallangeAmethyst:
			P1_betCrown.color = GameManager.Instance.RGB (212, 32, 255);
			P1_bet.text = "100 " + LanguageManager.Instance.GetLocalizedString ("pr_label_k").ToUpper ();
			break;
		case ChallengeType.ChallangeTourmaine:
			P1_betCrown.color = GameManager.Instance.RGB (252, 0, 113);
			P1_bet.text = "200 " + LanguageManager.Instance.GetLocalizedString ("pr_label_k").ToUpper ();
			break;
		case ChallengeType.ChallangeTitanium:
			P1_betCrown.color = GameManager.Instance.RGB (219, 0, 0);
			P1_bet.text = "1 " + LanguageManager.Instance.GetLocalizedString ("pr_label_m").ToUpper ();
			break;
		case ChallengeType.ChallangeOnyx:
			P1_betCrown.color = GameManager.Instance.RGB (25, 25, 25);
			P1_bet.text = "5 " + LanguageManager.Instance.GetLocalizedString ("pr_label_m").ToUpper ();
			break;
		}

		// Every other chip and the rematch cost copy P1's chip, so the switch above only has to
		// set one of them.
		P1_2_bet.text = P1_bet.text;
		P1_2_betCrown.color = P1_betCrown.color;
		P2_betCrown.color = P1_betCrown.color;
		P2_bet.text = P1_bet.text;
		P2_2_betCrown.color = P1_betCrown.color;
		P2_2_bet.text = P1_bet.text;
		rematchCostText.text = P1_bet.text;

		// All chips start hidden. During play each status shows one chip per side it involves, and
		// a finished challenge shows both chips on the winner's side.
		P1_fiche.SetActive (false);
		P1_2_fiche.SetActive (false);
		P2_fiche.SetActive (false);
		P2_2_fiche.SetActive (false);

		// Setup state
		switch (challengeStatus) {
		// Init puts the roller at offset 0, the point where SpinRoller's SmoothStep starts. It
		// hides the bubble and dots while an opponent is being searched for.
		case ENTRYChallenge.ChallengeStatus.Init:
			avatarRoller.transform.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, 0);
			bubbleObject.SetActive (false);
			buttonLink.SetActive (false);
			dotsGroup.SetActive (false);
			P2_iconLink.SetActive (false);
			P2_iconFB.SetActive (false);
			P1_fiche.SetActive (true);
			P2_fiche.SetActive (true);
			challengeStatusText.text = LanguageManager.Instance.GetLocalizedString ("pr_chal_searchoppo");
			break;

		// The user races first. The countdown runs only in Standard view, and no times are shown
		// yet because nobody has raced.
		case ENTRYChallenge.ChallengeStatus.InitTurnPlayer:
			buttonLink.SetActive (false);
			P2_iconLink.SetActive (false);
			P2_iconFB.SetActive (false);
			P1_fiche.SetActive (true);
			P2_fiche.SetActive (true);
			SetupDots ();
			// The localized format gets the current round and the round count, for example 2 and
			// 3, followed by a suffix saying the user begins.
			challengeStatusText.text = string.Format (LanguageManager.Instance.GetLocalizedString ("pr_chal_racexofy_2p"), challenge.currentRound, challenge.rounds.Count) + " - " + LanguageManager.Instance.GetLocalizedString ("pr_chal_youbegin");
			ribbonText.text = LanguageManager.Instance.GetLocalizedString ("go").ToUpper ();
			if (viewMode == ViewMode.Standard) {
				P1_timeLeftObject.SetActive (true);
				// UpdateTime runs every second, and the first call happens at once, so the timer
				// never shows stale text.
				InvokeRepeating ("UpdateTime", 0, 1);
			}
			break;

		// The user has raced and the search for an opponent goes on. The bubble is hidden so this
		// round cannot be started again.
		case ENTRYChallenge.ChallengeStatus.InitTurnOpponent:
			bubbleObject.SetActive (false);
			buttonLink.SetActive (false);
			P2_iconLink.SetActive (false);
			P2_iconFB.SetActive (false);
			P1_fiche.SetActive (true);
			P2_fiche.SetActive (true);
			SetupTimes ();
			SetupDots ();
			challengeStatusText.text = string.Format (LanguageManager.Instance.GetLocalizedString ("pr_chal_racexofy_2p"), challenge.currentRound, challenge.rounds.Count) + " - " + LanguageManager.Instance.GetLocalizedString ("pr_chal_searchoppo");
			break;

		case ENTRYChallenge.ChallengeStatus.RequestWait:
			bubbleObject.SetActive (false);
			dotsGroup.SetActive (false);
			P1_fiche.SetActive (true);
			challengeStatusText.text = LanguageManager.Instance.GetLocalizedString ("pr_chal_waitanswer");
			break;

		// The bubble stays visible. Pressing it accepts the request, and PressBubbleButton charges
		// the bet first.
		case ENTRYChallenge.ChallengeStatus.RequestReceived:
			dotsGroup.SetActive (false);
			P2_fiche.SetActive (true);
			challengeStatusText.text = LanguageManager.Instance.GetLocalizedString ("pr_chal_startaccept");
			ribbonText.text = LanguageManager.Instance.GetLocalizedString ("go").ToUpper ();
			break;

		case ENTRYChallenge.ChallengeStatus.RequestRefused:
			bubbleObject.SetActive (false);
			dotsGroup.SetActive (false);
			P1_fiche.SetActive (true);
			challengeStatusText.text = LanguageManager.Instance.GetLocalizedString ("pr_chal_refused");
			ribbonText.text = string.Empty;
			break;

		// The user's turn. The opponent's timer stays hidden while the user's countdown runs.
		case ENTRYChallenge.ChallengeStatus.TurnPlayer:
			SetupTimes ();
			SetupDots ();
			P1_fiche.SetActive (true);
			P2_fiche.SetActive (true);
			challengeStatusText.text = string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_racexofy_2p"), challenge.currentRound, challenge.rounds.Count) + " - " + LanguageManager.Instance.GetLocalizedString("pr_chal_yourturn");
			ribbonText.text = LanguageManager.Instance.GetLocalizedString ("go").ToUpper ();
			if (viewMode == ViewMode.Standard) {
				P1_timeLeftObject.SetActive (true);
				InvokeRepeating ("UpdateTime", 0, 1);
			}
			break;

		// The opponent's turn, so only the P2 countdown is shown and the ribbon text is cleared.
		case ENTRYChallenge.ChallengeStatus.TurnOpponent:
			bubbleObject.SetActive (false);
			SetupTimes ();
			SetupDots ();
			P1_fiche.SetActive (true); 
			P2_fiche.SetActive (true);
			challengeStatusText.text = string.Format (LanguageManager.Instance.GetLocalizedString ("pr_chal_racexofy_2p"), challenge.currentRound, challenge.rounds.Count) + " - " + LanguageManager.Instance.GetLocalizedString ("pr_chal_oppoturn");
			ribbonText.text = string.Empty;
			if (viewMode == ViewMode.Standard) {
				P2_timeLeftObject.SetActive (true);
				InvokeRepeating ("UpdateTime", 0, 1);
			}
			break;

		// Each of the six ending statuses shows the cup, both chips on the winning side and the
		// rematch button. A retired user counts as a win for the opponent.
		case ENTRYChallenge.ChallengeStatus.WonPlayer:
			bubbleObject.SetActive (false);
			P1_cup.gameObject.SetActive (true);
			buttonRematch.SetActive (true);
			P1_fiche.SetActive (true);
			P1_2_fiche.SetActive (true);
			SetupTimes ();
			SetupDots ();
			challengeStatusText.text = LanguageManager.Instance.GetLocalizedString ("you_won");

			break;

		case ENTRYChallenge.ChallengeStatus.WonOpponent:
			bubbleObject.SetActive (false);
			P2_cup.gameObject.SetActive (true);
			buttonRematch.SetActive (true);
			P2_fiche.SetActive (true);
			P2_2_fiche.SetActive (true);
			SetupTimes ();
			SetupDots ();
			challengeStatusText.text = LanguageManager.Instance.GetLocalizedString ("you_lost");
			break;

		case ENTRYChallenge.ChallengeStatus.RetiredPlayer:
			bubbleObject.SetActive (false);
			P2_cup.gameObject.SetActive (true);
			buttonRematch.SetActive (true);
			P2_fiche.SetActive (true);
			P2_2_fiche.SetActive (true);
			SetupTimes ();
			SetupDots ();
			challengeStatusText.text = LanguageManager.Instance.GetLocalizedString ("pr_chal_youretiredlost");
			break;

		case ENTRYChallenge.ChallengeStatus.RetiredOpponent:
			bubbleObject.SetActive (false);
			P1_cup.gameObject.SetActive (true);
			buttonRematch.SetActive (true);
			P1_fiche.SetActive (true);
			P1_2_fiche.SetActive (true);
			SetupTimes ();
			SetupDots ();
			challengeStatusText.text = LanguageManager.Instance.GetLocalizedString ("pr_chal_oppoleftwon");
			break;

		// The time is up but the server has not decided a winner yet, so no cup or rematch button
		// is shown.
		case ENTRYChallenge.ChallengeStatus.ExpiredWait:
			bubbleObject.SetActive (false);
			P1_fiche.SetActive (true);
			P2_fiche.SetActive (true);
			SetupTimes ();
			SetupDots ();
			challengeStatusText.text =
				LanguageManager.Instance.GetLocalizedString ("pr_chal_timeup") + " - " +
			LanguageManager.Instance.GetLocalizedString ("pr_chal_waitingserver");
			break;

		case ENTRYChallenge.ChallengeStatus.ExpiredWonPlayer:
			bubbleObject.SetActive (false);
			P1_cup.gameObject.SetActive (true);
			buttonRematch.SetActive (true);
			P1_fiche.SetActive (true);
			P1_2_fiche.SetActive (true);
			SetupTimes ();
			SetupDots ();
			challengeStatusText.text =
				LanguageManager.Instance.GetLocalizedString ("pr_chal_timeup") + " - " +
			LanguageManager.Instance.GetLocalizedString ("you_won");
			break;

		case ENTRYChallenge.ChallengeStatus.ExpiredWonOpponent:
			bubbleObject.SetActive (false);
			P2_cup.gameObject.SetActive (true);
			buttonRematch.SetActive (true);
			P2_fiche.SetActive (true);
			P2_2_fiche.SetActive (true);
			SetupTimes ();
			SetupDots ();
			challengeStatusText.text =
				LanguageManager.Instance.GetLocalizedString ("pr_chal_timeup") + " - " +
			LanguageManager.Instance.GetLocalizedString ("you_lost");
			break;



		}

		// Runs after the status switch so that the opponent's car is rebuilt for every status. Its
		// content depends only on challenge.opponent.
		SetupOpponentCar ();
		// Setup track properties on bubble (this gets reset before a race somewhere else)
		if (thisRound != null && bubbleObject.activeSelf == true && viewMode == ViewMode.Standard) {
			// Only statuses that leave the bubble on in Standard view reach this point, which are
			// the ones where the user may race. The race code reads these values from
			// currentLocalChallenge.
			GameManager.Instance.currentLocalChallenge.idChallenge = challenge.id;
			GameManager.Instance.currentLocalChallenge.currentRound = challenge.currentRound;
			GameManager.Instance.currentLocalChallenge.totalRounds = challenge.rounds.Count;
			GameManager.Instance.currentLocalChallenge.obstacle = challenge.obstacle;
			GameManager.Instance.currentLocalChallenge.type = challenge.type;
			// The opponent is whichever slot the user does not hold. If the user is player 1, the
			// opponent's id, time and ghost come from the player 2 fields.
			if (challenge.userIsPlayerOne) {
				GameManager.Instance.currentLocalChallenge.idOpponent = challenge.idPlayer2;
				GameManager.Instance.currentLocalChallenge.timeOpponent = thisRound.timePlayer2;
				GameManager.Instance.currentLocalChallenge.ghostOpponent = (string)thisRound.ghostPlayer2;
			} else {
				GameManager.Instance.currentLocalChallenge.idOpponent = challenge.idPlayer1;
				GameManager.Instance.currentLocalChallenge.timeOpponent = thisRound.timePlayer1;
				GameManager.Instance.currentLocalChallenge.ghostOpponent = (string)thisRound.ghostPlayer1	;
			}

			// Linear search for the round's track by ID. If no track matches, selectedTrack stays
			// null and the bubble colouring below throws.
			ITEMTrack selectedTrack = null;
			string selectedTrackID = thisRound.track;
			foreach (ITEMTrack track in GameManager.Instance.availableTracks) {
				if (track.trackID == selectedTrackID) {
					selectedTrack = track;
					break;
				}
			}

			GameManager.Instance.selectedTrack = selectedTrack;

			bubbleBG.color = GameManager.Instance.selectedTrack.backgroundColor;
			bubbleFG.color = GameManager.Instance.selectedTrack.foregroundColor;
			bubbleFG.sprite = GameManager.Instance.selectedTrack.foreground.sprite;
			bubbleShadow.sprite = GameManager.Instance.selectedTrack.shadow.sprite;


			// Loads the first bubble page and writes the track's sequential number into it.
			PAGEChallengeMain page = pageManager.LoadFirstPage ("Page_ChallengeMain").GetComponent<PAGEChallengeMain> ();
			page.trackNumber.text = GameManager.Instance.selectedTrack.trackSequential.ToString ();
		}
		// Setup particular view modes
		if (viewMode == ViewMode.Finish) {
			// Finish view overrides the status switch and hides every interactive element.
			bubbleObject.SetActive (false);
			buttonLink.SetActive (false);
			buttonRematch.SetActive (false);
			buttonLogin.SetActive (false);
			dotsGroup.SetActive (false);

			// Show results if available
			if (GameManager.Instance.currentLocalChallenge.timeOpponent > 0) {
				// The lower time wins, and a tie falls to the lost branch. For example, with 61.2
				// s for the user and 62.0 s for the opponent, the user wins and the P1 gap shows
				// "-" plus 0.8 s converted by ConvertSecondsToGap.
				if (GameManager.Instance.currentLocalChallenge.timePlayer < GameManager.Instance.currentLocalChallenge.timeOpponent) {
					challengeStatusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_youwonthis");
					P1_totalGapObject.SetActive (true);
					P1_totalGap.text = "-" + GameManager.Instance.ConvertSecondsToGap (GameManager.Instance.currentLocalChallenge.timeOpponent - GameManager.Instance.currentLocalChallenge.timePlayer);

				} else {
					challengeStatusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_youlostthis");
					P2_totalGapObject.SetActive (true);

					P2_totalGap.text = "-" + GameManager.Instance.ConvertSecondsToGap (GameManager.Instance.currentLocalChallenge.timePlayer - GameManager.Instance.currentLocalChallenge.timeOpponent);	
				}
				P1_totalTime.text = GameManager.Instance.ConvertSecondsToTime (GameManager.Instance.currentLocalChallenge.timePlayer);
				P2_totalTime.text = GameManager.Instance.ConvertSecondsToTime (GameManager.Instance.currentLocalChallenge.timeOpponent);

			} else {
				// An opponent time of zero or less means the opponent has not raced yet, so only
				// the user's time is shown.
				challengeStatusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_waitoppo");
				P1_totalTime.text = GameManager.Instance.ConvertSecondsToTime (GameManager.Instance.currentLocalChallenge.timePlayer);
			}
		}
	}



	/// <summary>
	/// Builds the rotating preview of the user's selected car and paint from prefs. If no car ID
	/// matches, the pivot stays empty.
	/// </summary>
	void SetupPlayerCar () {
		foreach (Transform child in P1_carPivot.transform) {
			// Destroy takes effect at the end of the frame, so the old children still count as
			// children until then.
			Destroy (child.gameObject);
		}

		string selectedCarID = ObscuredPrefs.GetString ("user_selectedCar");
		string selectedPaintID = ObscuredPrefs.GetString ("user_selectedPaint");

		foreach (GameObject car in GameManager.Instance.availableCars) {
			Car thisCar = car.GetComponent<Car> ();
			if (thisCar.ID == selectedCarID) {
				GameObject thisCarInstance = GameObject.Instantiate (car, P1_carPivot.transform);
				// The car and its shadow both get layer 18 so they render alike.
				thisCarInstance.layer = 18;
				thisCarInstance.transform.localPosition = Vector3.zero;
				thisCarInstance.transform.localEulerAngles = new Vector3 (0, 180, 0);
				thisCarInstance.transform.localScale = Vector3.one;
				// Removing the Car component and every child leaves only the root object with its
				// mesh and renderer, plus the shadow added below.
				Destroy (thisCarInstance.GetComponent<Car> ());
				foreach (Transform child in thisCarInstance.transform) {
					Destroy (child.gameObject);
				}

				// Shadow inside car
				GameObject thisCarShadow = GameObject.Instantiate (carShadow, thisCarInstance.transform);
				thisCarShadow.layer = 18;
				thisCarShadow.transform.localPosition = Vector3.zero;
				thisCarShadow.transform.localEulerAngles = new Vector3 (90, 0, -90);
				thisCarShadow.transform.localScale = new Vector3 (4.075f, 3.96f, 1);

				// The first paint with a matching ID sets the material. If none matches, the
				// prefab's own material stays.
				foreach (Car.Paint paint in thisCar.availablePaints) {
					if (paint.ID == selectedPaintID) {
						thisCarInstance.GetComponent<MeshRenderer> ().material = paint.paintMaterial;
						break;
					}
				}
				break;
			}
		}

		// Wait for STOP carRoller to enable more cars
		Invoke ("EnableCars", 0.3f);
	}

	/// <summary>
	/// Picks the opponent's car in one of three ways. A real opponent without an id gets no car,
	/// and a fake opponent gets a car chosen from the challenge id. A real opponent gets its own
	/// carId and paintId. Any exception on the way hides the car and leaves the pivot empty.
	/// </summary>
	void SetupOpponentCar () {
		GameManager.Instance.Log("------------- Setup Opponent challange car");
		foreach (Transform child in P2_carPivot.transform) {
			Destroy (child.gameObject);
		}
		try
		{
			// An exception here, for example while reading opponent fields, is caught and hides
			// the car.
			if (challenge.opponent.fake == false && string.IsNullOrEmpty ((string)challenge.opponent.id)){
				P2_car.SetActive (false);
				return;
			}else {
				GameManager.Instance.Log("Out of challange try");
			}
		}
		catch {
			P2_car.SetActive (false);
			GameManager.Instance.Log("Inside catch");
			return;
		}
	    
		string thisCarID;
		string thisPaintID;
		if (challenge.opponent.fake) {
			GameManager.Instance.Log("------------- Opponent challenge car is fake " );
			string selectedCarID = ObscuredPrefs.GetString ("user_selectedCar");
			string selectedPaintID = ObscuredPrefs.GetString ("user_selectedPaint");
			float fakeSkill = 0;
			foreach (GameObject car in GameManager.Instance.availableCars) {
				Car thisCar = car.GetComponent<Car> ();
				if (thisCar.ID == selectedCarID) {
					// Skill is the mean of five stats; for example 3, 4, 2, 5 and 1 give 3.0. If
					// the user's car ID is not found, fakeSkill stays 0.
					fakeSkill = ((int)thisCar.steer + (int)thisCar.suspensions + (int)thisCar.brake + (int)thisCar.acceleration + (int)thisCar.speed) / 5f;
					break;
				}
			}
		

			ArrayList allowedFakeCars = new ArrayList ();
			foreach (GameObject car in GameManager.Instance.availableCars) {
				Car thisCar = car.GetComponent<Car> ();
				float thisFakeSkill = ((int)thisCar.steer + (int)thisCar.suspensions + (int)thisCar.brake + (int)thisCar.acceleration + (int)thisCar.speed) / 5f;
				// This is an open interval of ±1.5. A skill of 3.0 admits cars whose average lies
				// strictly between 1.5 and 4.5, which always includes the user's own car when it
				// was found.
				if (thisFakeSkill > fakeSkill - 1.5f && thisFakeSkill < fakeSkill + 1.5f) {
					allowedFakeCars.Add (car);
				}
			}

			// The modulo runs over Count - 1, so the last allowed car is never picked; with a
			// single allowed car the range would be 0 (Repeat gives NaN), so it runs over 1 and
			// picks that car. Using the challenge id as the seed keeps the fake opponent's car the
			// same every time this challenge is reopened. Example: id 17 with 4 allowed cars gives
			// Repeat(17, 3) = 2.
			GameObject fakeSelectedCar = (GameObject)allowedFakeCars [(int)Mathf.Repeat (int.Parse (challenge.id), Mathf.Max (1, allowedFakeCars.Count - 1))];
			Car fakeSelectedCarComponent = fakeSelectedCar.GetComponent<Car> ();
			thisCarID = fakeSelectedCarComponent.ID;

			// The paint is picked from the challenge id in the same way. For example, id 17 with
			// three paints gives Repeat(17, 2) = 1. A car with one paint uses index 0 directly,
			// because a range of 0 cannot be used.
			if (fakeSelectedCarComponent.availablePaints.Length == 1)
				thisPaintID = fakeSelectedCarComponent.availablePaints [0].ID;
			else
				thisPaintID = fakeSelectedCarComponent.availablePaints [(int)Mathf.Repeat (int.Parse (challenge.id), fakeSelectedCarComponent.availablePaints.Length - 1)].ID;
			

		} else {
			// A real opponent brings its own car and paint IDs. If reading them throws, for
			// example because carId is null, the car is hidden.
			try
			{   GameManager.Instance.Log("oppenet have a car?");
	            GameManager.Instance.Log(challenge.opponent.id);
				GameManager.Instance.Log(challenge.opponent.carId);
				if (string.IsNullOrEmpty (challenge.opponent.carId.ToString ())){
					GameManager.Instance.Log(" no car");
					P2_car.SetActive (false);
					return;
					}
				GameManager.Instance.Log("Reading car ID");
					thisCarID = challenge.opponent.carId;
				GameManager.Instance.Log("Car ID " + thisCarID);
					thisPaintID = challenge.opponent.paintId;
				GameManager.Instance.Log("Paint ID " + thisPaintID	);

			}
			
	       	catch 
			{
				P2_car.SetActive (false);
				return;
			}
		}

		// Add car


		GameManager.Instance.Log("------------------ Now seeking opponent Challange car ");
		// Same build as SetupPlayerCar, but under P2's pivot. EnableCars, invoked from
		// SetupPlayerCar earlier in the same setup, shows P2_car only if this loop added a car.
		foreach (GameObject car in GameManager.Instance.availableCars) {
			Car thisCar = car.GetComponent<Car> ();
			if (car.GetComponent<Car> ().ID == thisCarID) {
				GameObject thisCarInstance = GameObject.Instantiate (car, P2_carPivot.transform);
				thisCarInstance.layer = 18;
				thisCarInstance.transform.localPosition = Vector3.zero;
				thisCarInstance.transform.localEulerAngles = new Vector3 (0, 180, 0);
				thisCarInstance.transform.localScale = Vector3.one;
				Destroy (thisCarInstance.GetComponent<Car> ());
				foreach (Transform child in thisCarInstance.transform) {
					Destroy (child.gameObject);
				}

				// Shadow inside car
				GameObject thisCarShadow = GameObject.Instantiate (carShadow, thisCarInstance.transform);
				thisCarShadow.layer = 18;
				thisCarShadow.transform.localPosition = Vector3.zero;
				thisCarShadow.transform.localEulerAngles = new Vector3 (90, 0, -90);
				thisCarShadow.transform.localScale = new Vector3 (4.075f, 3.96f, 1);

				foreach (Car.Paint paint in thisCar.availablePaints) {
					if (paint.ID == thisPaintID) {
						thisCarInstance.GetComponent<MeshRenderer> ().material = paint.paintMaterial;
						break;
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// Runs 0.3 s after SetupPlayerCar. The opponent's car is shown only when its pivot holds a
	/// preview.
	/// </summary>
	void EnableCars () {
		P1_car.SetActive (true);
		if (P2_carPivot.transform.childCount > 0)
			P2_car.SetActive (true);
	}

	/// <summary>
	/// Invoked 0.2 s after FadeOut, so the cars stay visible while the screen animates out.
	/// </summary>
	void DisableCars () {
		P1_car.SetActive (false);
		P2_car.SetActive (false);
	}

	/// <summary>
	/// Runs only while the screen is active. The user's car turns 1 degree each fixed step and the
	/// opponent's car mirrors it with Y = 360 - P1's Y. For example, P1 at 90 degrees puts P2 at
	/// 270, so the two cars spin in opposite directions.
	/// </summary>
	void FixedUpdate () {
		if (!animator.gameObject.activeInHierarchy)
			return;

		P1_carPivot.transform.GetChild (0).localEulerAngles -= new Vector3 (0, 1, 0);
		if (P2_carPivot.transform.childCount > 0)
			P2_carPivot.transform.GetChild (0).localEulerAngles = new Vector3 (0, 360 - P1_carPivot.transform.GetChild (0).localEulerAngles.y, 0);
	}

	/// <summary>
	/// Maps round times to screen sides by userIsPlayerOne. A time of zero or less leaves the dash
	/// placeholder in place.
	/// </summary>
	void SetupTimes () {
		if (thisRound == null)
			return;
		if (challenge.userIsPlayerOne) {
			if (thisRound.timePlayer1 > 0) {
				P1_totalTime.text = GameManager.Instance.ConvertSecondsToTime (thisRound.timePlayer1);
			}
			if (thisRound.timePlayer2 > 0) {
				P2_totalTime.text = GameManager.Instance.ConvertSecondsToTime (thisRound.timePlayer2);
			}
		} else {
			if (thisRound.timePlayer2 > 0) {
				P1_totalTime.text = GameManager.Instance.ConvertSecondsToTime (thisRound.timePlayer2);
			}
			if (thisRound.timePlayer1 > 0) {
				P2_totalTime.text = GameManager.Instance.ConvertSecondsToTime (thisRound.timePlayer1);
			}
		}

		// Who won?
		if (thisRound.timePlayer1 > 0 && thisRound.timePlayer2 > 0 && thisRound.timePlayer1 != thisRound.timePlayer2) {
			// When both times are positive and differ, the gap is shown as a negative value under
			// the faster side. For example, with the user as player 1 at 60.0 s and player 2 at
			// 62.5 s, P1 shows "-" plus 2.5 s.
			if (challenge.userIsPlayerOne) {
				if (thisRound.timePlayer1 > thisRound.timePlayer2) {
					P2_totalGapObject.SetActive (true);
					P2_totalGap.text = "-" + GameManager.Instance.ConvertSecondsToGap (thisRound.timePlayer1 - thisRound.timePlayer2
					);
				} else {
					P1_totalGapObject.SetActive (true);
					P1_totalGap.text = "-" + GameManager.Instance.ConvertSecondsToGap (thisRound.timePlayer2 - thisRound.timePlayer1);
				}
			} else {
				if (thisRound.timePlayer2 > thisRound.timePlayer1) {
					P2_totalGapObject.SetActive (true);
					P2_totalGap.text = "-" + GameManager.Instance.ConvertSecondsToGap (thisRound.timePlayer2 - thisRound.timePlayer1);
				} else {
					P1_totalGapObject.SetActive (true);
					P1_totalGap.text = "-" + GameManager.Instance.ConvertSecondsToGap (thisRound.timePlayer1 - thisRound.timePlayer2);
				}
			}
		}
	}

	/// <summary>
	/// Draws up to seven round dots. The dotsGroup must have at least seven children, each with a
	/// child Image for the checkmark.
	/// </summary>
	void SetupDots () {
		bool finished = false;
		// These six statuses end the challenge. For them the current round's dot is not
		// highlighted.
		if (challengeStatus == ENTRYChallenge.ChallengeStatus.WonPlayer
			|| challengeStatus == ENTRYChallenge.ChallengeStatus.WonOpponent
			|| challengeStatus == ENTRYChallenge.ChallengeStatus.ExpiredWonOpponent
			|| challengeStatus == ENTRYChallenge.ChallengeStatus.ExpiredWonPlayer
			|| challengeStatus == ENTRYChallenge.ChallengeStatus.RetiredPlayer
			|| challengeStatus == ENTRYChallenge.ChallengeStatus.RetiredOpponent) {
			finished = true;
		}

		// Each dot is first reset to off, visible and with a transparent checkmark, so nothing
		// from an earlier call is left behind.
		for (int i = 1; i <= 7; i++) {

			dotsGroup.transform.GetChild (i - 1).GetComponent<Image> ().sprite = dotOff;
			dotsGroup.transform.GetChild (i - 1).gameObject.SetActive (true);
			dotsGroup.transform.GetChild (i - 1).GetChild (0).GetComponent<Image> ().color = new Color (1, 1, 1, 0);

			if (i <= challenge.currentRound) {  // only iterate thru existing data
				if (i == challenge.currentRound) { // if it is the current round
					if (!finished)
						dotsGroup.transform.GetChild (i - 1).GetComponent<Image> ().sprite = dotOn;
				}
				// fetch proper data
				ChallengeRound round = (ChallengeRound)challenge.rounds [i - 1];
				// A checkmark appears only when both players have a positive time. It starts as a
				// loss and turns into a win only if the user's time is strictly lower, so a tie
				// shows as a loss. Errors in a round's data leave that dot plain.
				try
				{   
					if(round.timePlayer1 !=  null && round.timePlayer1 > 0){
						if(round.timePlayer2 !=  null && round.timePlayer2 > 0){
							dotsGroup.transform.GetChild (i - 1).GetChild (0).GetComponent<Image> ().sprite = checkmarkLose;
							dotsGroup.transform.GetChild (i - 1).GetChild (0).GetComponent<Image> ().color = Color.white;
							if (challenge.userIsPlayerOne) {
								if (round.timePlayer1 < round.timePlayer2) {
									dotsGroup.transform.GetChild (i - 1).GetChild (0).GetComponent<Image> ().sprite = checkmarkWon;
								}
							} else {
								if (round.timePlayer2 < round.timePlayer1) {
									dotsGroup.transform.GetChild (i - 1).GetChild (0).GetComponent<Image> ().sprite = checkmarkWon;
								}
							}
						}
					}
				}catch
				{
				}

			} else {
				// Dots after the current round but within totalRounds stay as empty off dots;
				// later ones are hidden. For example, round 2 of 3 gives dots 1–2 with data, dot 3
				// empty and dots 4–7 hidden.
				if (i > challenge.totalRounds) {
					// if it is an empty dot, nuke it
					dotsGroup.transform.GetChild (i - 1).gameObject.SetActive (false);

				}

			}
		}
	}

	/// <summary>
	/// The bar fill is the remaining time divided by the span from updateDate to expireDate. For
	/// example, with update 1000, expire 87400 and now 44200, the remaining 43200 of 86400 gives
	/// 0.5. At zero or less, GoBack leaves the screen, and its FadeOut stops this timer.
	/// </summary>
	void UpdateTime () {
		float timeLeftInSeconds = (int)challenge.expireDate - TimeManager.Instance.GetTimestamp ();
		float totalGameTime = (int)challenge.expireDate - (int)challenge.updateDate;

		P1_timeLeft.text = GameManager.Instance.ConvertSecondsToRemainingTime (timeLeftInSeconds, false);
		P2_timeLeft.text = P1_timeLeft.text;

		float normalizedFill = Mathf.Clamp01 (1 / totalGameTime * timeLeftInSeconds);
		P1_timeBarFill.fillAmount = normalizedFill;
		P2_timeBarFill.fillAmount = normalizedFill;

		if (normalizedFill <= 0) {
			GoBack ();
		}
	}

	/// <summary>
	/// The input blocker stays on for the whole sequence and is released only after the final
	/// rebuild. The opponent's car is cleared so no car shows during the spin.
	/// </summary>
	IEnumerator MatchMakingSequence () {
		GameManager.Instance.guiElements.inputBlocker.SetActive (true);
		buttonLink.SetActive (false);
		P2_iconLink.SetActive (false);
		P2_iconFB.SetActive (false);

		P2_car.SetActive (false);
		foreach (Transform child in P2_carPivot.transform) {
			Destroy (child.gameObject);
		}

		yield return new WaitForSecondsRealtime (0.5f);

		// A random start from 0 to 999 shifts which fake textures fill the clones on each spin.
		// For example, with 20 textures, a start of 995 gives Repeat(995, 19) = 7 for the first
		// clone.
		int startingRandomIndex = Random.Range (0, 1000);
		int i = 0;
		foreach (RawImage child in fakeAvatars) {
			child.texture = AvatarManager.Instance.fakeRollerAvatars[(int)Mathf.Repeat (startingRandomIndex + i, AvatarManager.Instance.fakeRollerAvatars.Length - 1)];
			i++;
		}


		// The question mark follows whether an opponent id has arrived by this point.
		if (string.IsNullOrEmpty ((string)challenge.opponent.id)) {
			P2_avatarQuestionMark.SetActive (true);
		} else {
			P2_avatarQuestionMark.SetActive (false);
		}

		yield return new WaitForSecondsRealtime (0.3f);

		startTime = Time.time;
		AkSoundEngine.PostEvent ("roller_start", GameManager.Instance.gameObject);

		// SpinRoller is called once per fixed time step until it is cancelled after five seconds.
		InvokeRepeating ("SpinRoller", 0, Time.fixedDeltaTime);


		// This wait matches the divide by 5 in SpinRoller, so the roller has reached its end
		// offset when it is stopped.
		yield return new WaitForSecondsRealtime (5f);
		AkSoundEngine.PostEvent ("roller_stop", GameManager.Instance.gameObject);
		CancelInvoke ("SpinRoller");

		// With no opponent id yet, the user still races first (InitTurnPlayer); with an id, it
		// becomes the user's turn. The full rebuild then replaces the Init layout.
		if (string.IsNullOrEmpty((string)challenge.opponent.id)) {
			challengeStatus = ENTRYChallenge.ChallengeStatus.InitTurnPlayer;
		} else {
			challengeStatus = ENTRYChallenge.ChallengeStatus.TurnPlayer;
			
		}

		SetupChallengeAndInterface ();
		GameManager.Instance.guiElements.inputBlocker.SetActive (false);
	}

	/// <summary>
	/// Progress t goes from 0 to 1 over five seconds, and SmoothStep eases the roller from 0 to the
	/// last slot. The speed |sin(t·π)| is 0 at both ends and 1 at t = 0.5; at t = 0.25 it is about
	/// 0.707. The sound engine gets this value as "roller_speed".
	/// </summary>
	void SpinRoller () {
		float time = (Time.time - startTime) / 5f;
		rollerY = Mathf.SmoothStep (0, -(avatarSize * (avatarRoller.transform.childCount - 1)), time);
		avatarRoller.transform.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, rollerY);
		float speed = Mathf.Abs (Mathf.Sin (time * 180f * Mathf.Deg2Rad));
		AkSoundEngine.SetRTPCValue ("roller_speed", speed);
	}

	/// <summary>
	/// Callback that sets the opponent's avatar texture when it arrives.
	/// </summary>
	public void ReceiveAvatar (Texture2D avatar) {
		P2_avatar.texture = avatar;
	}

	/// <summary>
	/// Only accepting a received request charges the bet here. If the user has too few coins, the
	/// coin selection opens and no race starts. Every other status starts the race without a
	/// charge.
	/// </summary>
	public void PressBubbleButton () {
		AkSoundEngine.PostEvent ("click_play", GameManager.Instance.gameObject);


		if (challengeStatus == ENTRYChallenge.ChallengeStatus.RequestReceived) {

			if (ObscuredPrefs.GetInt ("user_coins") < BackendManager.Instance.GetChallengeValue (challenge.type)) {
				GameManager.Instance.guiElements.topBar.SelectCoins ();
				return;
			}
			ObscuredPrefs.SetInt ("user_coins", ObscuredPrefs.GetInt ("user_coins") - BackendManager.Instance.GetChallengeValue (challenge.type));

			GameManager.Instance.RefreshCoins ();

		}
		StartCoroutine ("StartChallengeRace");
	}

	/// <summary>
	/// Stops the challenge list refresh, switches the game mode and fades out the menus. It then
	/// loads GameManager.selectedTrack, which setup must have chosen, and opens the race screen in
	/// Begin mode.
	/// </summary>
	public IEnumerator StartChallengeRace () {
		GameManager.Instance.guiElements.challengeView.CancelInvoke ("RefreshList");
		GameManager.Instance.currentGameMode = GameManager.GameMode.Challenge;
		AkSoundEngine.PostEvent ("menu_end", GameManager.Instance.gameObject);
		AkSoundEngine.PostEvent ("environment_on", GameManager.Instance.gameObject);

		GameManager.Instance.guiElements.topBar.FadeOut ();
		GameManager.Instance.guiElements.bottomBar.FadeOut ();
		GameManager.Instance.guiElements.effectsCheckboard.FadeOut ();
		GameManager.Instance.guiElements.effectsVignette.FadeOut ();
		GameManager.Instance.guiElements.effectsBGSolid.FadeOut ();
		FadeOut ();
		yield return StartCoroutine (GameManager.Instance.DoLoadLevel (GameManager.Instance.selectedTrack.trackID, false, true, true));
		GameManager.Instance.CloseLoadingScreen (true);
		GUIScreenRace singleRace = GameManager.Instance.guiElements.singleRaceView;
		singleRace.viewMode = GUIScreenRace.ViewMode.Begin;
		singleRace.FadeIn ();
	}

	/// <summary>
	/// Closes the tutorial spotlight and asks the user to confirm. Only "yes" sends the friend
	/// request.
	/// </summary>
	public void AddFriend () {
		AkSoundEngine.PostEvent ("click_play", GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.tutorialSpotlight.CloseSpotlight ();
		// Call popup to make sure
		GameManager.Instance.guiElements.customPopup.Init (
			delegate {
				// NO
				GameManager.Instance.guiElements.customPopup.FadeOut ();
			},
			LanguageManager.Instance.GetLocalizedString ("no"),
			delegate {
				// YES
				SendFriendRequest ();
			},
			LanguageManager.Instance.GetLocalizedString ("yes"),
			string.Format (LanguageManager.Instance.GetLocalizedString ("pr_friend_send_1p"), challenge.opponent.username), false);
	}

	/// <summary>
	/// The request coroutine runs on BackendManager, so it is not tied to this screen's active
	/// state. A wait popup covers the screen until success or failure replaces it.
	/// </summary>
	void SendFriendRequest () {
		GameManager.Instance.guiElements.customPopup.Init (
			LanguageManager.Instance.GetLocalizedString ("pr_label_pleasewait"), false);
		BackendManager.Instance.StartCoroutine (BackendManager.Instance.NET_UpdateFriendship (
			challenge.opponent.id,
			"request",
			delegate {
				// SUCESS
				FriendRequestSuccess ();
			},
			delegate {
				// FAIL
				FriendRequestFail ();
			}));
	}

	/// <summary>
	/// Hides the link button and reloads the friend list, so the next setup finds the opponent
	/// among the friends.
	/// </summary>
	void FriendRequestSuccess () {
		GameManager.Instance.guiElements.customPopup.Init (
			delegate {
				GameManager.Instance.guiElements.customPopup.FadeOut ();
			},
			LanguageManager.Instance.GetLocalizedString ("ok"),
			LanguageManager.Instance.GetLocalizedString ("pr_friend_request_sent"), false);
		buttonLink.SetActive (false);
		BackendManager.Instance.StartCoroutine (BackendManager.Instance.NET_GetFriends ());
	}

	void FriendRequestFail () {
		GameManager.Instance.guiElements.customPopup.Init (
			LanguageManager.Instance.GetLocalizedString ("pr_friend_send_fail"), true);
	}

	/// <summary>
	/// Only checks that the user can afford the rematch; the coins are taken in SentRematchRequest
	/// once the backend answers. The rematch goes to the other slot's player id, with "0" sent when
	/// idSystem is null.
	/// </summary>
	public void Rematch () {
		AkSoundEngine.PostEvent ("click_play", GameManager.Instance.gameObject);

		// Check that the player can afford the rematch
		int cost = BackendManager.Instance.GetChallengeValue (challenge.type);
		if (ObscuredPrefs.GetInt ("user_coins") < cost) {
			GameManager.Instance.guiElements.topBar.SelectCoins ();
			return;
		}

		if (challenge.userIsPlayerOne) {
			if (challenge.idSystem != null) {
				BackendManager.Instance.StartCoroutine (BackendManager.Instance.NET_DirectChallenge (
					challenge.idPlayer2.ToString (), challenge.type, challenge.idSystem.ToString (), challenge.opponent.level
				));
			} else {
				BackendManager.Instance.StartCoroutine (BackendManager.Instance.NET_DirectChallenge (
					challenge.idPlayer2.ToString (), challenge.type, "0", challenge.opponent.level
				));
			}
		} else {
			if (challenge.idSystem != null) {
				BackendManager.Instance.StartCoroutine (BackendManager.Instance.NET_DirectChallenge (
					challenge.idPlayer1.ToString (), challenge.type, challenge.idSystem.ToString (), challenge.opponent.level
				));
			} else {
				BackendManager.Instance.StartCoroutine (BackendManager.Instance.NET_DirectChallenge (
					challenge.idPlayer1.ToString (), challenge.type, "0", challenge.opponent.level
				));
			}
		}

		GameManager.Instance.guiElements.customPopup.Init (LanguageManager.Instance.GetLocalizedString ("pr_chal_rematch_ask"), false);
	}

	/// <summary>
	/// Ignored unless the animator is at IdleTarget. The order matters: the screen is rebuilt as
	/// RequestWait with the old challenge, the old challenge is closed, and only then is
	/// newChallenge swapped in and the cost of its type charged and added to "log_challengeBetAbs".
	/// </summary>
	public void SentRematchRequest (Challenge newChallenge) {
		if (animator.animStatus != GUIAnimator.AnimStatus.IdleTarget)
			return;
		// Setup current challenge as waiting for answer
		challengeStatus = ENTRYChallenge.ChallengeStatus.RequestWait;
		SetupChallengeAndInterface ();
		GameManager.Instance.guiElements.customPopup.FadeOut ();

		// close old challenge first
		BackendManager.Instance.StartCoroutine (BackendManager.Instance.NET_CloseChallenge (challenge.id, selectedChallengeEntry, false));

		// assign the newly created rematch to this challenge screen
		challenge = newChallenge;

		// Subtract the cost
		int cost = BackendManager.Instance.GetChallengeValue (challenge.type);
		ObscuredPrefs.SetInt ("user_coins", ObscuredPrefs.GetInt ("user_coins") - cost);
		ObscuredPrefs.SetInt ("log_challengeBetAbs", ObscuredPrefs.GetInt ("log_challengeBetAbs") + cost);
		GameManager.Instance.RefreshCoins ();
	}

	/// <summary>
	/// Setup runs before the screen animates in. The challenge list's scroll position is saved, and
	/// the back button's listeners are replaced so that pressing it runs only this screen's GoBack.
	/// </summary>
	public void FadeIn () {
		SetupChallengeAndInterface ();
		prevScrollerPosition = GameManager.Instance.guiElements.challengeView.scroller.verticalNormalizedPosition;
		GameManager.Instance.guiElements.lastOpenedPage = this.gameObject;
		GameManager.Instance.guiElements.topBar.FadeIn ();
		GameManager.Instance.guiElements.bottomBar.FadeOut ();
		GameManager.Instance.guiElements.effectsBGWindow.FadeOut ();
		GameManager.Instance.guiElements.topBar.EnableBackButton ();
		GameManager.Instance.guiElements.topBar.EnableBackButton ();
		GameManager.Instance.guiElements.topBar.backButton.onClick.RemoveAllListeners ();
		GameManager.Instance.guiElements.topBar.backButton.onClick.AddListener (
			delegate {
				GameManager.Instance.guiElements.challengeDetailView.GoBack ();
			});

		if (viewMode == ViewMode.Finish) {
			// Start CHECK EFFECT
			GameManager.Instance.guiElements.effectsCheckboard.FadeIn ();
			GameManager.Instance.guiElements.effectsVignette.FadeIn ();
		}

		animationHandle.SetActive (true);
		animator.DoFadeIn ();

		// matchmaking for quick games
		if (challengeStatus == ENTRYChallenge.ChallengeStatus.Init) {
			// Init starts the matchmaking roll, and the coin display is refreshed 0.5 s later.
			StartCoroutine ("MatchMakingSequence");
			GameManager.Instance.Invoke ("RefreshCoins", 0.5f);
		} else {
			// Open a tutorial pointing in the direction of the facebook button

			if (challengeStatus == ENTRYChallenge.ChallengeStatus.InitTurnOpponent
				|| challengeStatus == ENTRYChallenge.ChallengeStatus.TurnPlayer) {
				// The tutorial needs an opponent with a social id, a visible link button after
				// setup, and the login type "30".
				if (!string.IsNullOrEmpty (challenge.opponent.idFB) && buttonLink.activeInHierarchy && ObscuredPrefs.GetString ("user_loginType") == "30") {
					// If there is a opponent AND challenge coluld be added AND user is using Facebook Auth

					OpenTutorialAddRival ();
				}
			}

		}
	}

	/// <summary>
	/// The flag is set before the spotlight opens, so the tutorial is shown only once.
	/// </summary>
	void OpenTutorialAddRival () {
		if (ObscuredPrefs.GetInt ("tutorial_addRival") == 0) {
			ObscuredPrefs.SetInt ("tutorial_addRival", 1);
			GameManager.Instance.guiElements.tutorialSpotlight.OpenSpotlight (animator.transform, linkTutorial);
		}
	}

	/// <summary>
	/// Stops the countdown and hides the cars 0.2 s later. In Finish view the top bar also fades
	/// out.
	/// </summary>
	public void FadeOut () {
		if (viewMode == ViewMode.Finish)
			GameManager.Instance.guiElements.topBar.FadeOut ();
		Invoke ("DisableCars", 0.2f);
		CancelInvoke ("UpdateTime");
		animator.DoFadeOut ();
	}

	/// <summary>
	/// Standard view returns to the challenge list. Finish view fades out the in-game view and
	/// loads a random menu track before the list is shown again.
	/// </summary>
	public void GoBack () {
		AkSoundEngine.PostEvent ("click_play", GameManager.Instance.gameObject);
		if (viewMode == ViewMode.Standard) {
			GameManager.Instance.guiElements.challengeView.FadeIn ();
			GameManager.Instance.guiElements.topBar.FadeIn ();
			GameManager.Instance.guiElements.bottomBar.FadeOut ();
			FadeOut ();
		} else if (viewMode == ViewMode.Finish) {
			FadeOut ();
			// The saved scroll position is reset to 0 when leaving Finish view.
			prevScrollerPosition = 0f;
			GameManager.Instance.guiElements.inGameView.FadeOut ();
			StartCoroutine ("DoSelectMenu");
		}
	}

	/// <summary>
	/// Waits for the random track to load and close its loading screen. It then starts the menu
	/// sound and, in Finish view, brings back the top bar, challenge list and effects.
	/// </summary>
	IEnumerator DoSelectMenu () {
		yield return StartCoroutine (GameManager.Instance.DoLoadLevel (GameManager.Instance.GetRandomRacetrack (), true, true, false));
		GameManager.Instance.CloseLoadingScreen (false);
		AkSoundEngine.PostEvent ("menu_start", GameManager.Instance.gameObject);
		if (viewMode == ViewMode.Finish) {
			GameManager.Instance.guiElements.topBar.FadeIn ();
			GameManager.Instance.guiElements.challengeView.FadeIn ();
			GameManager.Instance.guiElements.effectsVignette.FadeIn ();
			GameManager.Instance.guiElements.effectsCheckboard.FadeIn ();
		}
	}


	/// <summary>
	/// Every frame, passes this screen's animator and GoBack to HandleAndroidBackButton.
	/// </summary>
	void Update () {
		GameManager.Instance.HandleAndroidBackButton (animator, delegate {
			GoBack ();
		});
	}
}
