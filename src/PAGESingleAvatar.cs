/*
 * Copies the bottom bar's avatar texture once, in Awake; it is not copied again here.
 */
using UnityEngine;
using UnityEngine.UI;

public class PAGESingleAvatar : MonoBehaviour {
	
	public RawImage avatar;
	
	void Awake () {
		avatar.texture = GameManager.Instance.guiElements.bottomBar.playerAvatar.texture;
	}
}
