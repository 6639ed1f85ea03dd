/*
 * Edit-mode tool that rotates the node order of a sibling Spline, changing which node the spline
 * starts from. Each public bool works as an inspector button: Update sees it set, clears it, and
 * moves one node forward or backward, or repeats that ten times, rebuilding the spline after every
 * move. A red wire sphere of radius 3 marks the current first node.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SplineShifter: MonoBehaviour {
	
	public bool forward = false;
	public bool backward = false;
	public bool forward10 = false;
	public bool backward10 = false;
	
	private Spline thisSpline;
	
	void Awake() {
		// In play mode the component removes itself, so shifting happens only in the editor.
		if (Application.isPlaying) {
			Destroy(this);
		}
	}
	
	void Update() {
		if(backward) {
			backward = false;
			thisSpline = this.GetComponent<Spline>();
			// Backward moves the last node to the front, so nodes A B C become C A B.
			SplineNode tempNode = thisSpline.splineNodesArray[thisSpline.splineNodesArray.Count - 1];
			thisSpline.splineNodesArray.RemoveAt(thisSpline.splineNodesArray.Count - 1);
			thisSpline.splineNodesArray.Insert(0, tempNode);
			thisSpline.UpdateSpline();
		}
		
		if(forward) {
			forward = false;
			thisSpline = this.GetComponent<Spline>();
			// Forward moves the first node to the end, so A B C becomes B C A.
			SplineNode tempNode = thisSpline.splineNodesArray[0];
			thisSpline.splineNodesArray.RemoveAt(0);
			thisSpline.splineNodesArray.Insert(thisSpline.splineNodesArray.Count, tempNode);
			thisSpline.UpdateSpline();
		}
		
		if(backward10) {
			backward10 = false;
			thisSpline = this.GetComponent<Spline>();
			for(int i = 0; i < 10; i++) {
				SplineNode tempNode = thisSpline.splineNodesArray[thisSpline.splineNodesArray.Count - 1];
				thisSpline.splineNodesArray.RemoveAt(thisSpline.splineNodesArray.Count - 1);
				thisSpline.splineNodesArray.Insert(0, tempNode);
				thisSpline.UpdateSpline();
			}
		}
		
		if(forward10) {
			forward10 = false;
			thisSpline = this.GetComponent<Spline>();
			for(int i = 0; i < 10; i++) {
				SplineNode tempNode = thisSpline.splineNodesArray[0];
				thisSpline.splineNodesArray.RemoveAt(0);
				thisSpline.splineNodesArray.Insert(thisSpline.splineNodesArray.Count, tempNode);
				thisSpline.UpdateSpline();
			}
		}
	}
	
	void OnDrawGizmos() {
		thisSpline = this.GetComponent<Spline>();
		if(thisSpline.SplineNodes.Length > 0) {
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(thisSpline.SplineNodes[0].transform.position, 3f);
		}
	}
}
