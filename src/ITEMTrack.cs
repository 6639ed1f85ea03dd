using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class ITEMTrack : MonoBehaviour
{
	// Linking to other objects
	[Header("Object references")]
	public GUIItemPageManager pageManager;
	public Image bubbleBG, background, foreground, shadow;
	[HideInInspector]
	public Color backgroundColor, foregroundColor;
	// Track stats
	[Header("Track data")]
	public ObscuredString trackID = "101";
	public ObscuredString sceneryID = "100";
	public ObscuredString trackName = "Track";
	public ObscuredInt trackNumber = 1;
	public ObscuredInt trackSequential = 1;
	public ObscuredInt trackLaps = 1;
	public ObscuredInt trackMusic = 1;
	public ObscuredInt trackAmbient = 1;
	public ObscuredInt trackOpponents = 3;
	public ObscuredFloat minimumValidTime;
	[HideInInspector]
	public ObscuredBool locked = true;

	// Prepares the bubble
	public void PrepareBubble()
	{
		// The first track of a scenery is always open; the others open once the track before
		// them has stars (IDs are consecutive: 105 follows 104).
		locked = (int)trackNumber > 1 && ObscuredPrefs.GetInt("trk_" + (int.Parse(trackID) - 1) + "_stars") == 0;
		// Unlocking the scenery's tracks, unlocking all (the card that sells it removes the
		// per-scenery ones) and GameManager.unlockAll all override the star check.
		if(ObscuredPrefs.GetInt("scn_" + sceneryID + "_unlocked") == 1 || ObscuredPrefs.GetInt("scn_all_unlocked") == 1 || GameManager.Instance.unlockAll)
		{
			locked = false;
		}
		// Setting up lock state
		if(!locked)
		{
			bubbleBG.color = Color.white;
			background.color = backgroundColor;
			foreground.color = foregroundColor;
		}
		else
		{
			// Locked bubbles use colours at half brightness with full alpha.
			bubbleBG.color = new Color(0.5f, 0.5f, 0.5f, 1f);
			background.color = new Color(backgroundColor.r / 2, backgroundColor.g / 2, backgroundColor.b / 2, 1);
			foreground.color = new Color(foregroundColor.r / 2, foregroundColor.g / 2, foregroundColor.b / 2, 1);
		}
		// The page shows the track number and its stars; a locked track shows none.
		GameObject page = pageManager.LoadFirstPage("Page_TrackMain");
		if(page)
		{
			PAGETrackMain main = page.GetComponent<PAGETrackMain>();
			main.trackNumber.text = trackSequential.ToString();
			main.trackStars = locked ? 0 : ObscuredPrefs.GetInt("trk_" + trackID + "_stars");
			main.Init();
		}
	}
	// Selects the track
	public void SelectThis()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		// The click sound plays even for a locked track, but selection is blocked.
		if(locked)
		{
			return;
		}
		GameManager.Instance.selectedTrack = this;
		GameManager.Instance.guiElements.scrollerSelectTrack.SelectTrack();
	}
}
