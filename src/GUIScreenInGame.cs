using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The race HUD: the clock, the lap counter, the start countdown and the pause and camera buttons.
/// RaceManager and CarBehavior drive its parts.
/// </summary>
public class GUIScreenInGame : MonoBehaviour
{
	[Header("Race time")]
	public Text raceTime_min;
	public Text raceTime_sec;
	public Text raceTime_dec;

	[Header("Laps")]
	public GameObject lapsGroup;
	public Text lapsText;

	[Header("Countdown")]
	public GUIAnimator animCount_getReady;
	public GUIAnimator animCount_3;
	public GUIAnimator animCount_2;
	public GUIAnimator animCount_1;
	public GUIAnimator animCount_go;
	public GUIAnimator animCount_finish;

	[Header("Buttons")]
	public GUIAnimator pauseButtonAnimator;
	public GUIAnimator changeCameraButtonAnimator;

	GameObject animationHandle;
	GUIAnimator animator;

	void Awake()
	{
		animationHandle = transform.Find("AnimationHandle").gameObject;
		animator = animationHandle.GetComponent<GUIAnimator>();
	}

	/// <summary>
	/// The buttons stay hidden until the green light fades them in.
	/// </summary>
	public void FadeIn()
	{
		animationHandle.SetActive(true);
		animator.DoFadeIn();
		pauseButtonAnimator.SetOut();
		if (changeCameraButtonAnimator != null)
			changeCameraButtonAnimator.SetOut();
	}

	public void FadeOut()
	{
		animator.DoFadeOut();
		pauseButtonAnimator.DoFadeOut();
		if (changeCameraButtonAnimator != null)
			changeCameraButtonAnimator.DoFadeOut();
	}

	/// <summary>
	/// A one-lap race (singleLap) hides the counter; otherwise it shows "current/total".
	/// </summary>
	public void UpdateLaps(int currentLap, int totalLaps, bool singleLap)
	{
		lapsGroup.SetActive(!singleLap);
		lapsText.text = currentLap + "/" + totalLaps;
	}
}
