/*
 * Forwards time and season switches to the object named LightingManager and shows a season number
 * that cycles 1 to 4.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;

public class GUISwitchLighting : MonoBehaviour
{
	public Text seasonTitle; 
	public int seasonCount = 1;

	public void SwitchTime ()
	{
		GameObject.Find ("LightingManager").GetComponent<LightingManager> ().SwitchTime ();
	}

	public void SwitchSeason ()
	{
		GameObject.Find ("LightingManager").GetComponent<LightingManager> ().SwitchSeason ();
		seasonCount += 1;
		// Wraps after the fourth season: 4 + 1 = 5 resets to 1.
		if (seasonCount > 4) {
			seasonCount = 1;
		}
		seasonTitle.text = seasonCount.ToString();
	}

}
