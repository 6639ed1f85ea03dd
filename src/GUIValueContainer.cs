/*
 * Shows a coin, cash, energy or fuel amount in a bar. Coin, cash and energy read stored integers
 * and register this object in GameManager lists on Start. On Refresh they count the shown number
 * from old to new over one second of FixedUpdate, while GUIFlow emits toward flowTarget. Fuel
 * skips that animation: RefreshFuel schedules itself every second and rewrites the text, icons and
 * timer from FuelManager. In edit mode, selecting the object renames it and shows the icon for its
 * type.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class GUIValueContainer : MonoBehaviour
{
	[Header ("Setup")]
	public ValueItem valueItem;
	public UnityEvent buttonAction;
	public GUIAnimator animator;

	[Header ("Interface elements")]
	public Text valueText;
	public Text extraText;
	public RectTransform flowTarget;
	public Button plusButton;

	[Header ("Value images")]
	public GameObject imageCoin;
	public GameObject imageCash;
	public GameObject imageEnergy;
	public GameObject imageFuelStandard;
	public GameObject imageFuel2X;
	public GameObject imageFuelFast;

	/// <summary>
	/// Number currently on screen.
	/// </summary>
	int value;
	/// <summary>
	/// beginValue and targetValue are the ends of the current count animation.
	/// </summary>
	int beginValue;
	int targetValue;
	bool initialized;
	/// <summary>
	/// Progress from 0 to 1; starting at 1 means no animation is running.
	/// </summary>
	float animValue = 1;

	public enum ValueItem
	{
		Coin,
		Cash,
		Fuel,
		Energy
	}

	void Start ()
	{
		// Fuel containers join no list.
		switch (valueItem) {
		case ValueItem.Coin:
			GameManager.Instance.coinsContainers.Add (gameObject);
			break;
		case ValueItem.Cash:
			GameManager.Instance.cashContainers.Add (gameObject);
			break;
		case ValueItem.Energy:
			GameManager.Instance.energyContainers.Add (gameObject);
			break;
		}
		DirectSet ();
	}

	public void ButtonClicked ()
	{
		GameManager.Instance.guiElements.shopView.UpdateAllBars ();
		buttonAction.Invoke ();
	}

	public void DirectSet ()
	{
		switch (valueItem) {
		case ValueItem.Coin:
			imageCoin.SetActive (true);
			value = ObscuredPrefs.GetInt ("user_coins");
			break;
		case ValueItem.Cash:
			imageCash.SetActive (true);
			value = ObscuredPrefs.GetInt ("user_cash");
			break;
		case ValueItem.Energy:
			imageEnergy.SetActive (true);
			value = ObscuredPrefs.GetInt ("user_energy");
			break;
		// Fuel returns before setting beginValue, targetValue and initialized; RefreshFuel sets
		// initialized itself.
		case ValueItem.Fuel:
			RefreshFuel ();
			return;
		}
		beginValue = value;
		targetValue = value;
		extraText.gameObject.SetActive (false);
		// N0 groups thousands and drops decimals under the current culture, for example 12345
		// becomes "12,345" in US English.
		valueText.text = value.ToString ("N0");
		initialized = true;
	}

	public void Refresh ()
	{
		// A hidden, fuel or near-zero-scaled bar jumps straight to the stored value with no flow
		// and no count animation.
		if (!gameObject.activeInHierarchy || valueItem == ValueItem.Fuel || transform.localScale.magnitude < 0.01f) {
			DirectSet ();
			return;
		}
		if (!initialized)
			DirectSet ();
		// Starts from what is on screen, so a refresh during an animation continues from the
		// partial number.
		beginValue = value;
		switch (valueItem) {
		case ValueItem.Coin:
			targetValue = ObscuredPrefs.GetInt ("user_coins");
			break;
		case ValueItem.Cash:
			targetValue = ObscuredPrefs.GetInt ("user_cash");
			break;
		case ValueItem.Energy:
			targetValue = ObscuredPrefs.GetInt ("user_energy");
			break;
		}
		if (targetValue == beginValue)
			return;
		animValue = 0;
		if (targetValue > beginValue) {
			// The signed difference is passed; it is positive here with UpIn and negative below
			// with DownOut.
			GameManager.Instance.guiElements.flow.Emit (valueItem, flowTarget, 1.7f, targetValue - beginValue, GUIFlow.EmitType.UpIn, 1.0f, animator);
		} else if (targetValue < beginValue) {
			GameManager.Instance.guiElements.flow.Emit (valueItem, flowTarget, 1.7f, targetValue - beginValue, GUIFlow.EmitType.DownOut, 1.0f, animator);
		}
	}

	void RefreshFuel ()
	{
		// The first call, from DirectSet, starts a 1 s repeat with no delay; later calls see it is
		// already running.
		if (!IsInvoking ("RefreshFuel"))
			InvokeRepeating ("RefreshFuel", 0, 1.0f);
		// The repeat keeps ticking while inactive, but the display is updated only while active.
		if (!gameObject.activeInHierarchy || valueItem != ValueItem.Fuel)
			return;
		initialized = true;
		extraText.gameObject.SetActive (false);

		// Any fuel packs swap the standard icon for the 2X one.
		if (ObscuredPrefs.GetInt ("user_fuelPacks") > 0) {
			imageFuelStandard.SetActive (false);
			imageFuel2X.SetActive (true);
		} else {
			imageFuelStandard.SetActive (true);
			imageFuel2X.SetActive (false);
		}
		if (FuelManager.Instance.GetHalfTimeRemainingTime() > 0) {
			imageFuelFast.SetActive (true);
		} else {
			imageFuelFast.SetActive (false);
		}

		switch (FuelManager.Instance.GetFreePlayStatus ()) {
		case FuelManager.FreePlayStatus.None:
			// For example, "3 / 5" fuel against the maximum of tanks.
			valueText.text = ObscuredPrefs.GetInt ("user_fuel").ToString ("N0") + " / " + FuelManager.Instance.maxFuelTanks.ToString ("N0");
			float remainingTime = FuelManager.Instance.GetRemainingTimeToRefill ();
			if (remainingTime > 0) {
				extraText.gameObject.SetActive (true);
				extraText.text = GameManager.Instance.ConvertSecondsToRemainingTime (remainingTime, false);
			} else {
				extraText.gameObject.SetActive (false);
			}
			break;
		case FuelManager.FreePlayStatus.Timed:
			extraText.gameObject.SetActive (true);
			extraText.text = GameManager.Instance.ConvertSecondsToRemainingTime (FuelManager.Instance.GetFreePlayingRemainingTime (), false);
			valueText.text = LanguageManager.Instance.GetLocalizedString ("pr_shop_unlimited");
			break;
		case FuelManager.FreePlayStatus.Unlimited:
			valueText.text = LanguageManager.Instance.GetLocalizedString ("pr_shop_unlimited");
			imageFuelFast.SetActive (false);
			imageFuel2X.SetActive (false);
			imageFuelStandard.SetActive (true);
			break;
		}
	}
	
	void FixedUpdate ()
	{
		if (!gameObject.activeInHierarchy || valueItem == ValueItem.Fuel)
			return;
		// For example, with 100 to 200 at animValue 0.02, SmoothStep gives about 100.12 and
		// CeilToInt shows 101. Decreasing values round down instead, so the counter moves at once
		// in either direction.
		if (targetValue != value) {
			animValue += Time.fixedDeltaTime;
			animValue = Mathf.Clamp01 (animValue);
			if (targetValue < value) {
				value = Mathf.FloorToInt (Mathf.SmoothStep (beginValue, targetValue, animValue));
			} else {
				value = Mathf.CeilToInt (Mathf.SmoothStep (beginValue, targetValue, animValue));
			}
			// After one second the value is forced to the target and kept as the next start.
			if (animValue >= 1) {
				animValue = 1;
				value = targetValue;
				beginValue = targetValue;
			}
			valueText.text = value.ToString ("N0");
		}
	}

	void OnDrawGizmosSelected ()
	{
		// Editor preview only; play mode is left untouched.
		if (Application.isPlaying)
			return;
		// Hides every icon so that exactly one stays on after the switch.
		imageCoin.SetActive (false);
		imageCash.SetActive (false);
		imageEnergy.SetActive (false);
		imageFuelStandard.SetActive (false);
		imageFuel2X.SetActive (false);
		imageFuelFast.SetActive (false);
		switch (valueItem) {
		case ValueItem.Coin:
			name = "ValueBar_Coin";
			imageCoin.SetActive (true);
			break;
		case ValueItem.Cash:
			name = "ValueBar_Cash";
			imageCash.SetActive (true);
			break;
		case ValueItem.Fuel:
			name = "ValueBar_Fuel";
			imageFuelStandard.SetActive (true);
			break;
		case ValueItem.Energy:
			name = "ValueBar_Energy";
			imageEnergy.SetActive (true);
			break;
		}
	}
}
