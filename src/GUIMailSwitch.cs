/*
 * Shows and toggles a mail setting stored as an integer under "MAIL" through ObscuredPrefs. A
 * value of 0 shows the off label, and any other value shows the on label. SendMailSwitch writes 1
 * when the value is 0, otherwise 0, and updates the label.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.UI;

public class GUIMailSwitch : MonoBehaviour {

    public Text mailText;
    private void Awake()
    {
        if(ObscuredPrefs.GetInt("MAIL") == 0)
        mailText.text = "Mail DISATTIVATE";
        else
        mailText.text = "Mail ATTIVATE";
    }
    public void SendMailSwitch()
	{
        if (ObscuredPrefs.GetInt("MAIL") == 0)
        {
            ObscuredPrefs.SetInt("MAIL", 1);
            mailText.text = "Mail ATTIVATE";
        }
		else
		{
			ObscuredPrefs.SetInt("MAIL", 0);
            mailText.text = "Mail DISATTIVATE";
        }

    }
}
