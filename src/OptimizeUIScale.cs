using UnityEngine;
using UnityEngine.UI;

public class OptimizeUIScale : MonoBehaviour {

	CanvasScaler cs;

	void Awake() {
		cs = gameObject.GetComponent<CanvasScaler>();
		// Polled once a second, so rotation or resizing updates the match within a second.
		InvokeRepeating("CheckScreen", 0f, 1f);
	}

	void CheckScreen() {
		if ((float)Screen.width / (float)Screen.height > 1.4f) { // checks if screen is a 3:2 or longer
			cs.matchWidthOrHeight = 1.0f;                        // so it'll respect height and not width
		} else {
			cs.matchWidthOrHeight = 0.0f;
		}
	}
}
