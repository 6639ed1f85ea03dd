/*
 * Copies the target's world position and size delta onto this rect every frame, also in the
 * editor.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
[ExecuteInEditMode]
public class GUIBindRectTransform : MonoBehaviour {

	public RectTransform target;
	RectTransform myRect;

	void Awake() {
		myRect = GetComponent<RectTransform>();
	}

	void LateUpdate () {
		myRect.position = target.position;
		myRect.sizeDelta = target.sizeDelta;
	}
}
