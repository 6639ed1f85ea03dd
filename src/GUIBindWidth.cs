/*
 * Copies the target layout element's minimum and preferred widths onto this object's layout
 * element once, shortly after start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[ExecuteInEditMode]
public class GUIBindWidth : MonoBehaviour {

	public LayoutElement targetElement;

	void Start() {
		Invoke ("Align", 0.1f);
	}

	void Align() {
		if(!targetElement) return;

		GetComponent<LayoutElement>().minWidth = targetElement.minWidth;
		GetComponent<LayoutElement>().preferredWidth = targetElement.preferredWidth;
	}
}
