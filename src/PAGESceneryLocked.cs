/*
 * Init shows the player's saved total star count in sceneryStars. sceneryUnlockStars and sceneryID
 * are not written here.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class PAGESceneryLocked : MonoBehaviour {

	public Text sceneryStars;
	public Text sceneryUnlockStars;

	[HideInInspector] public string sceneryID;
	
	public void Init () {
		sceneryStars.text = ObscuredPrefs.GetInt("user_stars").ToString();
	}
}
