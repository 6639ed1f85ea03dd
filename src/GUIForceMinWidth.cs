/*
 * Runs in the editor too, and after a 0.1 s delay sets this object's LayoutElement minimum and
 * preferred width to the reference height times percent. The reference is target, or this object's
 * own RectTransform when target is null.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class GUIForceMinWidth : MonoBehaviour {
	
	public RectTransform target;
	
	private RectTransform reference;
	
	public float percent = 1;
	
	void Start () {
		Invoke ("Align", 0.1f);
	}
	
	private void Align(){
		
		// Clamping stores the result back, so percent values above 1 become 1.
		percent = Mathf.Clamp01(percent);
		
		if (target != null){
			reference = target;
		} else {
			reference = this.GetComponent <RectTransform>();
		}
		
		this.GetComponent <LayoutElement>().minWidth = reference.rect.height*percent;
        this.GetComponent<LayoutElement>().preferredWidth = reference.rect.height * percent;
    }
}
