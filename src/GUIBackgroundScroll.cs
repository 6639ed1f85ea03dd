/*
 * Scrolls the object a fixed step each physics tick, looping each axis.
 */
using UnityEngine;

public class GUIBackgroundScroll : MonoBehaviour {

	Vector2 tempPos = Vector2.zero;

	public float speedX=1;
	public float speedY=1;

	public float loopSizeX=10;
	public float loopSizeY=10;


	void FixedUpdate () {
		tempPos = new Vector2(Mathf.Repeat (tempPos.x+speedX, loopSizeX), Mathf.Repeat (tempPos.y+speedY, loopSizeY));

		// Centres the range: size 10 gives positions from -5 up to 5.
		transform.localPosition = new Vector3(tempPos.x-loopSizeX/2, tempPos.y-loopSizeY/2, 0);
	}
}
