/*
 * Emits a coin flow from prizeIcon, 0.7 seconds after Start, for the amount shown in prizeNumber.
 */
using UnityEngine;
using UnityEngine.UI;

public class PAGESingleRacePrize : MonoBehaviour {
	public Text trackNumber;
	public Text prizeNumber;
	public RectTransform prizeIcon;

	void Start () {
		Invoke("DoFlow",0.7f);
	}
	
	void DoFlow () {
		// Runs only when the page sits within 2 units of its parent's origin on both axes.
		// int.Parse throws if the text is not a number.
		if (transform.localPosition.x > -2) {
			if (transform.localPosition.x < 2) {
				if (transform.localPosition.y > -2) {
					if (transform.localPosition.y < 2) {
						GameManager.Instance.guiElements.flow.Emit(GUIValueContainer.ValueItem.Coin, prizeIcon, 1, int.Parse(prizeNumber.text), GUIFlow.EmitType.UpOut, 1, GameManager.Instance.guiElements.singleRaceView.animator);
					}
				}
			}
		}
	}
}
