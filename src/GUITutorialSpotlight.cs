/*
 * Tutorial overlay that moves under a given parent, follows the center of a target rect every 0.1
 * s at 1.3 times its size, and pulses an attention circle while visible. Alpha fades in to 0.6 and
 * out to 0 in 0.05 steps at 60 calls per second. Awake must run first, since it fetches the
 * CanvasGroup and the child named AttentionCircle. Closing stops tracking, and the finished
 * fade-out turns input off and deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUITutorialSpotlight : MonoBehaviour
{
	Transform attentionCircle;
	Image attentionCircleImage;

	RectTransform spotLightObject;
	CanvasGroup spotLightGroup;
	RectTransform currentRect;

	float alpha;
	float circleValue;

	void Awake ()
	{
		spotLightObject 		= GetComponent<RectTransform> ();
		spotLightGroup 			= GetComponent<CanvasGroup> ();
		attentionCircle 		= transform.Find ("AttentionCircle");
		attentionCircleImage 	= attentionCircle.GetComponent<Image> ();
		alpha 					= 0;
		spotLightGroup.alpha 	= alpha;
		spotLightGroup.interactable = false;
		spotLightGroup.blocksRaycasts = false;
	}

	public void OpenSpotlight (Transform parent, RectTransform rect)
	{
		currentRect = rect;

		gameObject.SetActive (true);
		spotLightObject.SetParent (parent);
		// Last sibling draws on top of the other children of the new parent.
		spotLightObject.SetAsLastSibling ();
		spotLightObject.localScale = Vector3.one;

		InvokeRepeating ("SetPosition", 0f, 0.1f);
		spotLightGroup.interactable = true;
		spotLightGroup.blocksRaycasts = true;
		// Stops a running fade-out so a reopen during closing cannot fight the fade-in.
		CancelInvoke ("FadeOut");
		InvokeRepeating ("FadeIn", 0f, 1.0f / 60.0f);
	}

	void SetPosition ()
	{
		Vector3[] corners = new Vector3[4];
		currentRect.GetWorldCorners (corners);
		Vector3 middlePoint = Vector3.zero;
		foreach (Vector3 corner in corners) {
			middlePoint += corner;
		}
		// The mean of the four world corners is the rect's center whatever its pivot.
		middlePoint /= 4;
		spotLightObject.position = middlePoint;
		spotLightObject.sizeDelta = currentRect.sizeDelta * 1.3f;
	}
	
	public void CloseSpotlight ()
	{
		// Already hidden, so there is nothing to fade.
		if (!gameObject.activeInHierarchy)
			return;
		CancelInvoke ("FadeIn");
		CancelInvoke ("SetPosition");
		InvokeRepeating ("FadeOut", 0f, 1.0f / 60.0f);
	}

	void FadeIn ()
	{
		// About 12 steps from 0 reach 0.6, roughly 0.2 s.
		if (alpha < 0.6f) {
			alpha += 0.05f;
		} else {
			alpha = 0.6f;
			CancelInvoke ("FadeIn");
		}
		spotLightGroup.alpha = alpha;
	}
	
	void FadeOut ()
	{
		if (alpha > 0.0f) {
			alpha -= 0.05f;
		} else {
			alpha = 0;
			spotLightGroup.alpha = alpha;
			spotLightGroup.interactable = false;
			spotLightGroup.blocksRaycasts = false;
			CancelInvoke ("FadeOut");
			gameObject.SetActive(false);
		}
		spotLightGroup.alpha = alpha;
	}

	void FixedUpdate ()
	{
		if (spotLightGroup.alpha <= 0)
			return;

		// Animate the pulsating circle
		circleValue += 0.015f;
		// Wraps every 1 / 0.015 ≈ 67 fixed steps, so the scale grows from 1 to 2.5 and then
		// restarts.
		circleValue = Mathf.Repeat (circleValue, 1);
		attentionCircle.localScale = Vector3.one * (1f + circleValue * 1.5f);

		// a runs from −1 to 1, so the alpha 0.8 − a² peaks at 0.8 mid-cycle and drops to −0.2 at
		// each wrap, hiding the circle at its largest.
		float a = circleValue * 2 - 1;
		float f = -(a * a);

		attentionCircleImage.color = new Color (1f, 1f, 1f, f + 0.8f);
	}
}
