/*
 * Editor marker for an end position: it marks its GameObject static on Awake and draws a scene
 * gizmo of either a camera or a car footprint.
 */
using UnityEngine;

public class EndPositionGizmo : MonoBehaviour {
	
	public bool isCamera;
	
	// Use this for initialization
	void Awake() {
		this.gameObject.isStatic = true;
	}
	
	void OnDrawGizmos() {
		// Pass 0 draws the yellow shape at the exact position; passes 1 to 4 draw faint black
		// copies shifted 0.05 along each diagonal, giving it an outline.
		for(int i = 0; i < 5; i++) {
			Vector3 pos = this.transform.position;
			if(i == 0) {
				Gizmos.color = new Color(1f, 1f, 0f, 1f);
			}
			else {
				Gizmos.color = new Color(0f, 0f, 0f, 0.15f);
			}
			switch(i) {
				case 1:
					pos += (this.transform.right + this.transform.forward) * 0.05f;
					break;
				case 2:
					pos -= (this.transform.right + this.transform.forward) * 0.05f;
					break;
				case 3:
					pos += (this.transform.right - this.transform.forward) * 0.05f;
					break;
				case 4:
					pos -= (this.transform.right - this.transform.forward) * 0.05f;
					break;
			}
			if(this.isCamera) {
				Gizmos.DrawWireSphere(pos, 2f);
				Gizmos.DrawWireSphere(pos + (this.transform.forward * 2f), 0.5f);
				Gizmos.DrawLine(pos, pos + (this.transform.forward * 3.5f));
			}
			else {
				// The car rectangle is 2 wide and 3.4 long, centred 1.2 behind the pivot, so it
				// runs from 2.9 behind to 0.5 ahead, with a centre line pointing forward.
				pos -= this.transform.forward * 1.2f;
				Gizmos.DrawLine(pos + this.transform.right + this.transform.forward * 1.7f, pos + this.transform.right - this.transform.forward * 1.7f);
				Gizmos.DrawLine(pos - this.transform.right + this.transform.forward * 1.7f, pos - this.transform.right - this.transform.forward * 1.7f);
				Gizmos.DrawLine(pos - this.transform.right + this.transform.forward * 1.7f, pos + this.transform.right + this.transform.forward * 1.7f);
				Gizmos.DrawLine(pos - this.transform.right - this.transform.forward * 1.7f, pos + this.transform.right - this.transform.forward * 1.7f);
				Gizmos.DrawLine(pos, pos + this.transform.forward * 1.7f);
			}
		}
	}
}
