/*
 * Runs a modal age prompt. Init shows the character art that matches the Japanese setting,
 * attaches the caller's action to the OK button, deactivates the input blocker and fades in.
 * Fading in disables the 3D UI cameras, enters pause and focuses the field 1.2 s later.
 * FixedUpdate shows the OK button only while ageText holds text, and FadeOut does nothing until
 * then. Otherwise FadeOut stores ageText under user_age, fades out and re-enables the 3D UI
 * cameras.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class GUIAgePopup : MonoBehaviour {

	[Header("UI elements")]
	public Button button;
	public GameObject buttonObject;
	public InputField inputField;

	[Header("Texts")]
	public Text questionText;
	public Text ageText;
	public Text buttonText;

	[Header("Characters")]
	public GameObject charIntl;
	public GameObject charJap;

	GameObject animationHandle;
	GUIAnimator animator;

	void Awake() {
		animationHandle = transform.Find("AnimationHandle").gameObject;
		animator = animationHandle.GetComponent<GUIAnimator>();
	}

	public void Init(UnityEngine.Events.UnityAction action) {
		if (GameManager.Instance.IsJapanese()) {
			charIntl.SetActive(false);
			charJap.SetActive(true);
		} else {
			charIntl.SetActive(true);
			charJap.SetActive(false);
		}

		// AddListener adds to the existing listeners, so each extra Init call on the same popup
		// makes the action run once more per click.
		button.onClick.AddListener(action);
		GameManager.Instance.guiElements.inputBlocker.SetActive(false);
		FadeIn();
	}

	public void Localize() {
		questionText.text = LanguageManager.Instance.GetLocalizedString("pr_popup_age");
		buttonText.text = LanguageManager.Instance.GetLocalizedString("ok");
	}

	public void FadeIn() {
		GameManager.Instance.Disable3DUICameras();
		GameManager.Instance.GetComponent<PauseManager>().EnterPause(true);
		animationHandle.gameObject.SetActive(true);
		animator.DoFadeIn();
		// Invoke finds the method by name, so this string must stay equal to SelectField.
		Invoke("SelectField", 1.2f);
	}

	void SelectField() {
		inputField.ActivateInputField();
		inputField.Select();
	}

	public void FadeOut() {
		if (string.IsNullOrEmpty(ageText.text)) {
			return;
		}

		SaveAge();
		animator.DoFadeOut();
		GameManager.Instance.Enable3DUICameras();
	}

	public void SaveAge() {
		ObscuredPrefs.SetString("user_age", ageText.text);
		ObscuredPrefs.Save();
	}

	public void EditAge() {
		if (string.IsNullOrEmpty(inputField.text)) {
			return;
		}

		// Keeps the typed age within 5..99: 3 becomes 5, 120 becomes 99, a lone sign 5.
		int age;
		int.TryParse(inputField.text, out age);
		if (age < 5) {
			inputField.text = "5";
		}

		if (age > 99) {
			inputField.text = "99";
		}
	}

	void FixedUpdate() {
		if (string.IsNullOrEmpty(ageText.text)) {
			buttonObject.SetActive(false);
		} else {
			buttonObject.SetActive(true);
		}
	}
}
