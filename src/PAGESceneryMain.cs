/*
 * Init shows the saved star count of the scenery named by sceneryID, so sceneryID must be set
 * before Init is called.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class PAGESceneryMain : MonoBehaviour {
	public Text sceneryStars;
	public Image sceneryLogo;
	
	[HideInInspector] public string sceneryID;

	public void Init () {
		sceneryStars.text = ObscuredPrefs.GetInt("scn_" + sceneryID + "_stars").ToString();
	}
}
