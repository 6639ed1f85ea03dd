/*
 * Every LateUpdate, shrinks all listed texts to the smallest font size among them so they match.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIUniformTexts : MonoBehaviour
{
	public Text[] texts;
	private int minSize;
	
	void LateUpdate ()
	{
		if (!gameObject.activeInHierarchy)
			return;
		
		// Sentinel above any real size; an empty array changes nothing.
		minSize = 99999;
		
		foreach (Text txt in texts) {
			if (txt.fontSize < minSize) {
				minSize = txt.fontSize;
			}
		}
		
		foreach (Text txt in texts) {
			txt.fontSize = minSize;
		}
	}
}
