/*
 * Gives a UI element a random look once at start: a random rotation about its facing axis and a
 * horizontal mirror flip half the time.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIRandomBackground : MonoBehaviour {

    RectTransform myRect;

    void Start () {
        myRect = GetComponent<RectTransform> ();
        myRect.transform.localEulerAngles = new Vector3 (0f, 0f, Random.Range (0f, 360f));
        if (UnityEngine.Random.Range (0, 2) == 0) {
            myRect.transform.localScale = new Vector3 (-1f, 1f, 1f);
        }
	}
}
