using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Snaps a ScrollRect so one child of group settles in view; the scroll rect must sit on this same
/// object, since Start looks it up here.
/// </summary>
public class GUISnapScroller : MonoBehaviour {
	public Transform group;							//scrollbar content container
	[HideInInspector]
	public ScrollRect scroller;						//self scroll rect control reference
	private float snapForce;						//used to acceletare automatic snap after some time
	public SnapMode snapMode;						//direction of snapping
	float positionPercent;							//position of cursor at normalized content value
	float snappedPosition;							//value of position at snapped normalized content value
	[HideInInspector]
	public int currentIndex;						//the current item position
	[HideInInspector]
	public int target;								//track whichs element should scroll to
	[HideInInspector]
	public bool lockToScroll;						//when lock to scroll is set to false, lifting the finger releases target tracking
	[HideInInspector]
	public bool scrollToTarget;						//slaes is used to track whether element is attempting to be scrolled to
	public enum SnapMode							//scroll pane direction
	{
		Horizontal,
		Vertical
	}
	void Start () {
		scroller = GetComponent<ScrollRect>();
	}
	void SnapHorizontal () {
		//HORIZONTAL
		
		//find how many additional elements are hiden out of the visible area
		int extraItens = group.childCount;
		//where is the scroll item now positioned at normalized value (from 0 to 1)
		snappedPosition = scroller.horizontalNormalizedPosition * (extraItens - 1);
		//has the content scrolled so that we need to ajust it's position? 
		positionPercent = snappedPosition - Mathf.FloorToInt(snappedPosition);			
		//round normalized position and find next normalized value that the content should be rounded to
		snappedPosition = Mathf.RoundToInt(snappedPosition) * 1f / Mathf.Max(extraItens - 1, 1);	
		//what is current group item rounded to
		currentIndex = Mathf.Clamp(Mathf.FloorToInt( extraItens * snappedPosition ), 0, group.childCount - 1);
		//is there user interaction, is moving fast or is content to be scrolled to another position
		if (Input.touchCount == 1 || Input.GetMouseButton(0) || Mathf.Abs(scroller.velocity.x) > 700 || Input.GetAxis("Mouse ScrollWheel") != 0) {
			//set to 0, snapForce not to snap scroll when unnesserary for accelaration
			snapForce = 0;
			//if not attempting to scroll to target and user lifted the finger, release target tracking
			if (!lockToScroll && Input.touchCount > 0) {		//if not attempting to scroll to target and user lifted the finger, release target tracking
				// Target tracking is only released here when lockToScroll is false; Unlock clears
				// it.
				if (Input.GetTouch(0).phase == TouchPhase.Ended) {
					scrollToTarget = false; }}
			return;
		}
		//return velocity speed to 0 so that automatic snappinds stops and user has scroll controll
		//scroll snap accelaration
		//when velocity is higher than set level the auto scroll should be ignored, because user wants to use fast scroll
		if (positionPercent >= 0.5f) {		//content rounded higher or lower? normalized value above 0.5 is to be rounder to upper value
			if (scroller.velocity.x > 500) {	//if swiping towards rounding (500 is speed level when snap is ignored) 
				snapForce = 0f;	
				return;
			}
		}
		if (positionPercent <= 0.5f) {		//scroll in onther direction
			if (scroller.velocity.x < -500) {	
				snapForce = 0f; 
				return;
			}
		}
		// A medium flick (over 400) from the lower half aims one item forward, and from the upper
		// half one item back, unless a target is already being chased.
		if (positionPercent >= 0.15f && positionPercent <= 0.5f) {	//scroll in onther direction
			if (scroller.velocity.x < -400 && scrollToTarget == false) {
				snapForce = 0f;		//if so return snap force value to 0 so that scrolling stops and user has scroll control
				
				if (group.childCount > 0) {
					//is swiping fast and not attempting to scroll to target alreay, scroll to next position
					target = Mathf.Clamp(currentIndex + 1, 0, group.childCount-1);
					scrollToTarget = true;
				} } }
		if (positionPercent <= 0.85f && positionPercent >= 0.5f) {
			if (scroller.velocity.x > 400 && scrollToTarget == false) {
			snapForce = 0f;
				
				if (group.childCount > 0) {
					target = Mathf.Clamp(currentIndex - 1,0,group.childCount - 1);
				scrollToTarget = true; } } }
		//snap to target
		if (scrollToTarget == true) {		//if is attemting to scroll to target use this rule
		// SmoothStep with a fixed 0.25 eases a quarter of the way each fixed step; the goal is the
		// target's normalized position.
		scroller.horizontalNormalizedPosition = Mathf.SmoothStep(scroller.horizontalNormalizedPosition, (1f / (extraItens - 1) * target), 0.25f);
			if (scroller.horizontalNormalizedPosition > 1f / (extraItens - 1) * target - 0.001f && scroller.horizontalNormalizedPosition < 1f / (extraItens - 1) * target + 0.001f) {
				scrollToTarget = false; }			//set sroll to target to false after it's scrolled to target
		} else { //else snap item automatically to current item
			// The force grows by 0.05 per fixed step up to 0.3, so the snap starts gently after
			// release and then firms up.
			snapForce += 0.05f;	//velocity has to be reset to 0, but still scrolling is accelarating
			snapForce = Mathf.Clamp(snapForce, 0f,.3f);			
			scroller.horizontalNormalizedPosition = Mathf.SmoothStep(scroller.horizontalNormalizedPosition, snappedPosition, snapForce);
		}
	}
	void SnapVertical () {
		//VERTICAL
		
		//find how many additional elements are hiden out of the visible area
		int extraItens = group.childCount;
		//where is the scroll item now positioned at normalized value (from 0 to 1)
		snappedPosition = scroller.verticalNormalizedPosition * (extraItens - 1);
		//has the content scrolled so that we need to ajust it's position? 
		positionPercent = snappedPosition - Mathf.FloorToInt(snappedPosition);			
		//round normalized position and find next normalized value that the content should be rounded to
		snappedPosition = Mathf.RoundToInt(snappedPosition) * 1f / Mathf.Max(extraItens - 1, 1);	
		//what is current group item rounded to
		currentIndex = Mathf.Clamp(Mathf.FloorToInt( extraItens * snappedPosition ), 0, group.childCount - 1);
		//is there user interaction, is moving fast or is content to be scrolled to another position
		if (Input.touchCount == 1 || Input.GetMouseButton(0) || Mathf.Abs(scroller.velocity.y) > 700 || Input.GetAxis("Mouse ScrollWheel") != 0) {
			//set to 0, snapForce not to snap scroll when unnesserary for accelaration
			snapForce = 0;
			//if not attempting to scroll to target and user lifted the finger, release target tracking
			if (!lockToScroll && Input.touchCount > 0) {		//if not attempting to scroll to target and user lifted the finger, release target tracking
				if (Input.GetTouch(0).phase == TouchPhase.Ended) {
					scrollToTarget = false; }}
			return;
		}
		//return velocity speed to 0 so that automatic snappinds stops and user has scroll controll
		//scroll snap accelaration
		//when velocity is higher than set level the auto scroll should be ignored, because user wants to use fast scroll
		if (positionPercent >= 0.5f) {		//content rounded higher or lower? normalized value above 0.5 is to be rounder to upper value
			if (scroller.velocity.y > 500) {	//if swiping towards rounding (500 is speed level when snap is ignored) 
				snapForce = 0f;	
				return;
			}
		}
		if (positionPercent <= 0.5f) {		//scroll in onther direction
			if (scroller.velocity.y < -500) {	
				snapForce = 0f; 
				return;
			}
		}
		
		//snap to target
		if (scrollToTarget == true) {		//if is attemting to scroll to target use this rule
			// Vertical mode has no medium-flick rule, so target only changes when set from
			// outside.
			scroller.verticalNormalizedPosition = Mathf.SmoothStep(scroller.verticalNormalizedPosition, (1f / (extraItens - 1) * target), 0.25f);
			if (scroller.verticalNormalizedPosition > 1f / (extraItens - 1) * target - 0.001f && scroller.verticalNormalizedPosition < 1f / (extraItens - 1) * target + 0.001f) {
				scrollToTarget = false; } //set sroll to target to false after it's scrolled to target
		} else { //else snap item automatically to current item
			snapForce += 0.05f;	//velocity has to be reset to 0, but still scrolling is accelarating
			snapForce = Mathf.Clamp(snapForce, 0f,.3f);			
			scroller.verticalNormalizedPosition = Mathf.SmoothStep(scroller.verticalNormalizedPosition, snappedPosition, snapForce);
		}
	}
	/// <summary>
	/// Runs in FixedUpdate so the step-based easing speed does not depend on frame rate; nothing
	/// snaps while the content is inactive.
	/// </summary>
	void FixedUpdate () {
		if (!group.gameObject.activeSelf)
			return;
		
		if (snapMode == SnapMode.Horizontal)
			SnapHorizontal();
		else
			SnapVertical();
	}
	void Unlock() {
		lockToScroll = false;
	}
}
