/*
 * Each frame, sizes grid cells to about half the parent rect's width and height, less spacing.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIDynamicCellSize : MonoBehaviour {
	
	public RectTransform parentRect;
	public GridLayoutGroup gridGroup;

	// Update is called once per frame
	void Update () {
		gridGroup.cellSize = new Vector2 (parentRect.rect.width/2-gridGroup.spacing.x, parentRect.rect.height/2-gridGroup.spacing.y);
	}
}
