/*
 * Editor marker for a brake point. Awake marks it and its parent static, so it needs a parent
 * transform, and it draws a reddish gate gizmo.
 */
using UnityEngine;

public class TrackBrake : MonoBehaviour {
	
	void Awake() {
		this.gameObject.isStatic = true;
		this.transform.parent.gameObject.isStatic = true;
	}
	
	void OnDrawGizmos () {
		// Each pass draws a frame 14 wide and 4 high in the object's right-up plane; pass 0 is in
		// colour, and passes 1 to 4 are faint copies offset 0.05 along right and forward.
		for(int i = 0; i < 5; i++) {
			Vector3 pos = this.transform.position;
			if(i == 0) {
				Gizmos.color = new Color(1f, 0.3f, 0.3f, 1f);
			}
			else {
				Gizmos.color = new Color(0f, 0f, 0f, 0.15f);
			}
			switch(i) {
				case 1:
					pos += this.transform.right * 0.05f;
					break;
				case 2:
					pos -= this.transform.right * 0.05f;
					break;
				case 3:
					pos += this.transform.forward * 0.05f;
					break;
				case 4:
					pos -= this.transform.forward * 0.05f;
					break;
			}
			Gizmos.DrawLine(pos + this.transform.right * 7f + this.transform.up * 4f, pos - this.transform.right * 7f + this.transform.up * 4f);
			Gizmos.DrawLine(pos + this.transform.right * 7f, pos - this.transform.right * 7f);
			Gizmos.DrawLine(pos + this.transform.right * 7f + this.transform.up * 4f, pos + this.transform.right * 7f);
			Gizmos.DrawLine(pos - this.transform.right * 7f + this.transform.up * 4f, pos - this.transform.right * 7f);
		}
	}
}
