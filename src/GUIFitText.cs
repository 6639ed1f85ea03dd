/*
 * Steps a text's font size by 3 so its content-sized rect fits inside its parent; Awake sets
 * overflow and preferred-size fitting so the rect tracks the text.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(Text))] 
[RequireComponent(typeof(RectTransform))] 
[RequireComponent(typeof(ContentSizeFitter))] 

public class GUIFitText : MonoBehaviour {
	private Text myText;
	private RectTransform myRect;
	private RectTransform parentRect;

	public int maxSize = 100;

	private int minSize = 10;

	void Awake () {
		parentRect = transform.parent.GetComponent<RectTransform>();
		myRect = GetComponent<RectTransform>();
		myText = GetComponent<Text>();
		myText.horizontalOverflow = HorizontalWrapMode.Overflow;
		myText.verticalOverflow = VerticalWrapMode.Overflow;
		GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
		GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

		// Lower bound is a quarter of the starting size, e.g. 40 gives 10.
		minSize = Mathf.RoundToInt(myText.fontSize/4.0f);

		// Rechecks every three physics ticks rather than each frame.
		InvokeRepeating("DoUpdate", 0.0f, Time.fixedDeltaTime*3.0f);
	}

	void DoUpdate () {
		if(!gameObject.activeInHierarchy) return;

		// Grow only while both dimensions are under 80% of the parent, leaving a band where size
		// holds steady.
		if(myRect.rect.width < parentRect.rect.width*0.8f) {
			if(myRect.rect.height < parentRect.rect.height*0.8f) {
				myText.fontSize = Mathf.Clamp(myText.fontSize+3, minSize, maxSize);
			}
		}

		if(myRect.rect.width > parentRect.rect.width || myRect.rect.height > parentRect.rect.height) {
			myText.fontSize = Mathf.Clamp(myText.fontSize-3, minSize, maxSize);
		}
	}
}
