/*
 * Fills the level-up popup with the new level and a freshly loaded prize page and plays the
 * level-up sound. On close, it refreshes coins and cash before closing the info view.
 */
using UnityEngine;
using UnityEngine.UI;

public class INFO_LevelUp : MonoBehaviour {

	[Header("UI elements")]
	public Text levelText;
	public Text ribbonText;

	public Transform rays;
	public GUIItemPageManager pageManager;

	public void Init() {
		levelText.text = ""+GameManager.Instance.GetPlayerLevel();

		// Destroy only takes effect at the end of the frame, so the loop can walk the same
		// children it removes.
		foreach (Transform page in pageManager.transform) {
			Destroy(page.gameObject);
		}

		var prizePage = pageManager.LoadFirstPage ("Page_SingleLevelPrize").GetComponent<PAGESingleLevelPrize>();
		prizePage.ribbonText = ribbonText;
		prizePage.SetPrize();

		AkSoundEngine.PostEvent("level_up_gui_play", GameManager.Instance.gameObject);
	}

	void FixedUpdate() {
		if (!gameObject.activeInHierarchy) {
			return;
		}

		rays.localEulerAngles += new Vector3(0f, 0f, -0.2f);
	}

	void Localize() {
	}

	public void PressButton() {
		GameManager.Instance.RefreshCoins();
		GameManager.Instance.RefreshCash();
		GameManager.Instance.guiElements.infoView.Close();
	}
}
