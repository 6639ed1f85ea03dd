using UnityEngine;
using UnityEngine.UI;

using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// A row of the challenge list. Prizes, refunds and the won/lost/started counts are paid here, on
/// the client, once per challenge: each goes through an SSE list of BackendManager.
/// </summary>
public class ENTRYChallenge : MonoBehaviour
{
	public enum ChallengeStatus
	{
		Init,
		InitTurnPlayer,
		InitTurnOpponent,
		RequestReceived,
		RequestWait,
		RequestRefused,
		TurnPlayer,
		TurnOpponent,
		WonPlayer,
		WonOpponent,
		RetiredPlayer,
		RetiredOpponent,
		ExpiredWait,
		ExpiredWonPlayer,
		ExpiredWonOpponent
	}

	[Header("Challenge UI data")]
	public Text usernameText;
	public Text levelText;
	public Text statusText;
	public Text timeText;
	public Text betText;
	public RawImage userAvatar;
	public RawImage flag;

	[Header("Buttons")]
	public GameObject deleteButton;
	public GameObject loader;

	[HideInInspector]
	public Challenge challenge;
	[HideInInspector]
	public ChallengeStatus challengeStatus;
	[HideInInspector]
	public bool isClosing;
	[HideInInspector]
	public int priority;

	private float animFadeTimer;
	private float animSpeed = 0.06f;
	private bool openEntry;
	private bool deleting;
	private LayoutElement layout;
	private CanvasGroup canvas;
	private float maxLayoutHeight;

	void Awake()
	{
		canvas = GetComponent<CanvasGroup>();
		layout = GetComponent<LayoutElement>();
		// The full height is captured before the fade animation starts scaling preferredHeight.
		if (layout)
			maxLayoutHeight = layout.preferredHeight;
	}

	public void FadeIn()
	{
		openEntry = true;
		isClosing = false;
	}

	/// <summary>
	/// The row shrinks away and is destroyed once the fade ends.
	/// </summary>
	public void FadeOut()
	{
		openEntry = false;
		isClosing = true;
	}

	/// <summary>
	/// Ends a close or decline request that failed, so the row can be closed again.
	/// </summary>
	public void CancelDeletion()
	{
		deleting = false;
		loader.SetActive(false);
		deleteButton.SetActive(CanBeClosed());
	}

	public void Refresh()
	{
		ChallengeOpponent opponent = challenge.opponent;
		bool hasOpponent = challengeStatus != ChallengeStatus.Init && !string.IsNullOrEmpty((string)opponent.id);

		if (hasOpponent)
		{
			usernameText.text = opponent.username;
			levelText.text = opponent.level.ToString();
			flag.texture = BackendManager.Instance.GetFlag(opponent.location);
			AvatarManager.Instance.GetAvatarByID(opponent.idFB, opponent.username, this);
		}
		else
		{
			usernameText.text = "-";
			levelText.text = "-";
			flag.texture = BackendManager.Instance.GetFlag("unknown");
			userAvatar.texture = GameManager.Instance.guiElements.challengeDetailView.P2_standardAvatar;
		}

		betText.text = BackendManager.Instance.GetChallengeValue(challenge.type).ToString("N0");
		timeText.text = string.Empty;

		// Rows that wait for the player come first, finished ones next, waiting ones last.
		switch (challengeStatus)
		{
			case ChallengeStatus.Init:
			case ChallengeStatus.InitTurnOpponent:
				statusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_searchoppo");
				priority = 2;
				break;
			case ChallengeStatus.InitTurnPlayer:
			case ChallengeStatus.TurnPlayer:
				statusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_yourturn");
				ShowTimeLeft();
				priority = 6;
				CountStarted();
				break;
			case ChallengeStatus.TurnOpponent:
				statusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_oppoturn");
				ShowTimeLeft();
				priority = 3;
				CountStarted();
				break;
			case ChallengeStatus.RequestReceived:
				statusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_startaccept");
				priority = 5;
				break;
			case ChallengeStatus.RequestWait:
				statusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_waitanswer");
				priority = 1;
				break;
			case ChallengeStatus.ExpiredWait:
				statusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_timeup") + " - " + LanguageManager.Instance.GetLocalizedString("pr_chal_waitingserver");
				priority = 1;
				break;
			case ChallengeStatus.RequestRefused:
				statusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_refused");
				priority = 4;
				PayRefund();
				break;
			case ChallengeStatus.WonPlayer:
				statusText.text = LanguageManager.Instance.GetLocalizedString("you_won");
				priority = 4;
				PayPrize();
				break;
			case ChallengeStatus.RetiredOpponent:
				statusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_oppoleftwon");
				priority = 4;
				PayPrize();
				break;
			case ChallengeStatus.ExpiredWonPlayer:
				statusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_timeup") + " - " + LanguageManager.Instance.GetLocalizedString("you_won");
				priority = 4;
				PayPrize();
				break;
			case ChallengeStatus.WonOpponent:
				statusText.text = LanguageManager.Instance.GetLocalizedString("you_lost");
				priority = 4;
				CountLost();
				break;
			case ChallengeStatus.RetiredPlayer:
				statusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_youretiredlost");
				priority = 4;
				CountLost();
				break;
			case ChallengeStatus.ExpiredWonOpponent:
				statusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_timeup") + " - " + LanguageManager.Instance.GetLocalizedString("you_lost");
				priority = 4;
				CountLost();
				break;
		}

		if (!deleting)
		{
			loader.SetActive(false);
			deleteButton.SetActive(CanBeClosed());
		}
	}

	void ShowTimeLeft()
	{
		timeText.text = GameManager.Instance.ConvertSecondsToRemainingTime(Mathf.Max(0, challenge.expireDate - TimeManager.Instance.GetTimestamp()), false);
	}

	#region Single shot events

	/// <summary>
	/// True only the first time for this challenge and list. The availability is checked first so
	/// that every refresh of an old challenge does not log a refusal.
	/// </summary>
	bool Once(string list)
	{
		return BackendManager.Instance.IsSSEAvailable(challenge.id, list) && BackendManager.Instance.UseSSE(challenge.id, list);
	}

	string OpponentKind()
	{
		if (challenge.opponent.fake)
			return "Fake";
		return challenge.opponent.friend ? "Friend" : "User";
	}

	void CountStarted()
	{
		if (Once("startedChallenges"))
			ObscuredPrefs.SetInt("log_challengeStarted" + OpponentKind(), ObscuredPrefs.GetInt("log_challengeStarted" + OpponentKind()) + 1);
	}

	/// <summary>
	/// The winner takes both bets.
	/// </summary>
	void PayPrize()
	{
		if (Once("prizeChallenges"))
		{
			int prize = 2 * BackendManager.Instance.GetChallengeValue(challenge.type);
			ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins") + prize);
			ObscuredPrefs.SetInt("log_challengePrizeAbs", ObscuredPrefs.GetInt("log_challengePrizeAbs") + prize);
			GameManager.Instance.RefreshCoins();
			GameManager.Instance.Log("Challenge " + challenge.id + " won: " + prize + " coins paid.");
		}
		if (Once("wonChallenges"))
		{
			ObscuredPrefs.SetInt("user_wonChallenges", ObscuredPrefs.GetInt("user_wonChallenges") + 1);
			ObscuredPrefs.SetInt("log_challengeWon" + OpponentKind(), ObscuredPrefs.GetInt("log_challengeWon" + OpponentKind()) + 1);
			GoogleAnalyticsV4.instance.LogEvent("Game Challenge", "End won", GameManager.Instance.GetPlayerLevel().ToString(), 0);
		}
	}

	void CountLost()
	{
		if (Once("lostChallenges"))
			GoogleAnalyticsV4.instance.LogEvent("Game Challenge", "End lost", GameManager.Instance.GetPlayerLevel().ToString(), 0);
	}

	/// <summary>
	/// A refused request gives the sender's bet back.
	/// </summary>
	void PayRefund()
	{
		if (Once("refundedChallenges"))
		{
			int bet = BackendManager.Instance.GetChallengeValue(challenge.type);
			ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins") + bet);
			GameManager.Instance.RefreshCoins();
			GameManager.Instance.Log("Challenge " + challenge.id + " refused: " + bet + " coins refunded.");
		}
	}

	#endregion

	#region Button methods

	/// <summary>
	/// Opens the detail screen on this challenge, as BackendManager.OpenDetailScreen does.
	/// </summary>
	public void PressThis()
	{
		if (deleting || isClosing)
			return;
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

		GUIScreenChallengeDetail detail = GameManager.Instance.guiElements.challengeDetailView;
		GameManager.Instance.guiElements.challengeView.FadeOut();

		if (challengeStatus == ChallengeStatus.Init || string.IsNullOrEmpty((string)challenge.opponent.id))
			detail.P2_avatar.texture = detail.P2_standardAvatar;
		else
			AvatarManager.Instance.GetAvatarByID(challenge.opponent.idFB, challenge.opponent.username, detail);

		detail.selectedChallengeEntry = this;
		detail.viewMode = GUIScreenChallengeDetail.ViewMode.Standard;
		detail.challengeStatus = challengeStatus;
		detail.challenge = challenge;
		detail.FadeIn();
	}

	/// <summary>
	/// Finished and refused challenges are hidden, a received request is declined, and a sent
	/// request is withdrawn with its bet given back.
	/// </summary>
	public void PressDelete()
	{
		if (deleting || isClosing || !CanBeClosed())
			return;
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		deleting = true;
		loader.SetActive(true);
		deleteButton.SetActive(false);

		if (challengeStatus == ChallengeStatus.RequestReceived)
			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_DeclineChallenge(challenge.id, this, 0, true));
		else if (challengeStatus == ChallengeStatus.RequestWait)
			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_DeclineChallenge(challenge.id, this, BackendManager.Instance.GetChallengeValue(challenge.type), true));
		else
			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_CloseChallenge(challenge.id, this, true));
	}

	#endregion

	bool CanBeClosed()
	{
		switch (challengeStatus)
		{
			case ChallengeStatus.RequestReceived:
			case ChallengeStatus.RequestWait:
			case ChallengeStatus.RequestRefused:
			case ChallengeStatus.WonPlayer:
			case ChallengeStatus.WonOpponent:
			case ChallengeStatus.RetiredPlayer:
			case ChallengeStatus.RetiredOpponent:
			case ChallengeStatus.ExpiredWonPlayer:
			case ChallengeStatus.ExpiredWonOpponent:
				return true;
		}
		return false;
	}

	public void ReceiveAvatar(Texture2D avatar)
	{
		userAvatar.texture = avatar;
	}

	void FixedUpdate()
	{
		// A full fade takes 17 fixed steps (1 / 0.06 rounded up); SmoothStep eases both ends.
		animFadeTimer = Mathf.Clamp01(animFadeTimer + (openEntry ? animSpeed : -animSpeed));
		float animFadeValue = Mathf.SmoothStep(0.0f, 1.0f, animFadeTimer);

		transform.localScale = new Vector3(1, animFadeValue, 1);
		if (layout)
			layout.preferredHeight = maxLayoutHeight * animFadeValue;
		// The row takes taps only when fully shown and not waiting for a close request.
		if (canvas)
		{
			canvas.alpha = animFadeValue;
			canvas.interactable = animFadeValue >= 1 && !deleting;
		}

		// Destroyed only after the closing fade reaches zero, so the layout height collapses
		// smoothly first.
		if (isClosing && animFadeValue <= 0)
			Destroy(gameObject);
	}
}
