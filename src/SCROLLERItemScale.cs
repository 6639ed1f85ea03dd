/*
 * Each frame, shrinks the item by its horizontal distance from its grandparent, the scroll
 * container. size = 1 - distance/1000, clamped to 0.6..1, scales child 0 and sets both layout
 * widths to 1010 × size; for example, distance 250 gives 0.75 and a width of 757.5.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LayoutElement))]

public class SCROLLERItemScale : MonoBehaviour {
	Transform bubbleContainer;
	Transform scrollContainer;
	LayoutElement myLayout;
	float size = 1;
	float minWidth = 1010;

	void Start () {
		bubbleContainer = transform.GetChild(0).transform;
		scrollContainer = transform.parent.parent.GetComponent<RectTransform>();
		myLayout = transform.GetComponent<LayoutElement>();
	}
	
	void Update () {
		float distance = Mathf.Abs(transform.position.x - scrollContainer.position.x);
		size = Mathf.Clamp(1 - (distance/1000), 0.6f, 1);
		bubbleContainer.localScale = Vector3.one * size;
		
		myLayout.minWidth = minWidth * size;
		myLayout.preferredWidth = myLayout.minWidth;
	}
}
