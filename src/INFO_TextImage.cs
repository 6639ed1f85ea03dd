/*
 * Lays out one info page: the two texts, the image and the button are each hidden when their
 * argument is empty or null, and shown otherwise. The button label is upper-cased. The next-page
 * press moves the GUISnapScroller found two levels up, so Init must run before PressForceSlide.
 */
using UnityEngine;
using UnityEngine.UI;

public class INFO_TextImage : MonoBehaviour {

	[Header("UI elements")]
	public Text upperText;
	public Text lowerText;
	public Text buttonText;
	public Image image;
	public GameObject imageObject;
	public GameObject buttonObject;

	GUISnapScroller snap;
	GUIInfo info;

	public void Init(string _upperText, string _lowerText, Sprite _image, string _button) {

		if (string.IsNullOrEmpty(_upperText)) {
			upperText.gameObject.SetActive(false);
		} else {
			upperText.gameObject.SetActive(true);
			upperText.text = _upperText;
		}

		if (string.IsNullOrEmpty(_lowerText)) {
			lowerText.gameObject.SetActive(false);
		} else {
			lowerText.gameObject.SetActive(true);
			lowerText.text = _lowerText;
		}

		if (!_image) {
			imageObject.SetActive(false);
		} else {
			imageObject.SetActive (true);
			image.sprite = _image;
		}

		if (string.IsNullOrEmpty(_button)) {
			buttonObject.gameObject.SetActive(false);
		} else {
			buttonObject.gameObject.SetActive(true);
			buttonText.text = _button.ToUpper();
		}

		snap = transform.parent.parent.GetComponent<GUISnapScroller>();
		info = GameManager.Instance.guiElements.infoView;
	}

	public void PressForceSlide() {
		if (snap.group.childCount > 0) {
			// The next index is clamped to the last page: with 3 pages, index 0 goes to 1 and
			// index 2 stays on 2.
			snap.target = Mathf.Clamp(snap.currentIndex + 1, 0, snap.group.childCount - 1);
			snap.scrollToTarget = true;
		}
	}

	void Localize() {
	}
	
	public void PressButton() {
		GameManager.Instance.guiElements.infoView.Close();
	}
}
