using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class GUITournamentTrack : MonoBehaviour
{	
	public Image 	bubbleBG;		// Bubble color to be colorized with color matching rank
	public Image 	bubbleFG;		// Bubble color to be colorized with color matching rank
	public Image	bubbleShadow;	// Bubble color to be colorized with color matching rank
	public Text 	bestTimeText;	// "40:22"
	public Text		playerTimeText; // "N/A"
	public Text		trackNumber;	// "#1"
	public int		index;			// Index Position
	public ObscuredString _trackID;
	ObscuredBool initialized = false;

	/// <summary>
	/// Selects the matching track as GameManager's current track as a side effect; if several
	/// tracks share the ID the last one wins.
	/// </summary>
	public void Init(string trackID, int color, int trackIndex){
		// Load track
		ITEMTrack trackToLoad = null;
		foreach(ITEMTrack track in GameManager.Instance.availableTracks){
			if(track.trackID == trackID){
				trackToLoad = track;
			}
		}

		// Set single race vars
		GameManager.Instance.selectedTrack = trackToLoad;

		_trackID = trackID;
		// No match leaves selectedTrack null, so the ID must be among availableTracks.
		bubbleFG.sprite = GameManager.Instance.selectedTrack.foreground.sprite;
		bubbleShadow.sprite = GameManager.Instance.selectedTrack.shadow.sprite;
		ColorizeByValue(color);
		trackNumber.text = GameManager.Instance.selectedTrack.trackSequential.ToString();
		index = trackIndex;

		// SetUserTime does nothing before this flag is set, because it needs _trackID and index.
		initialized = true;

		// Player time
		SetUserTime();
	}

	public void SetUserTime(){
		if (!initialized)
			return;
		float time = GameManager.Instance.GetPlayerTimeForTournamentTrackId(_trackID.ToString());
		// A time of zero or less leaves the player time text as it was, yet the value is still
		// stored in tourTimes.
		if (time > 0) {
			playerTimeText.text = GameManager.Instance.ConvertSecondsToTime (time);
		}
		// index must be within singleRaceView.tourTimes.
		GameManager.Instance.guiElements.singleRaceView.tourTimes [index] = time;
	}

	public void PressThis ()
	{
		GameManager.Instance.guiElements.tournamentView.SelectTrack (_trackID, index);
	}

	/// <summary>
	/// Values 1 to 12 pick a colour pair; any other value keeps the current colours, which are
	/// still copied to the single race view.
	/// </summary>
	public void ColorizeByValue(int colorValue){
		switch (colorValue) {
		case 1:
			bubbleBG.color	= RGB(158, 152, 121);	// Ivory bg
			bubbleFG.color	= RGB(229, 227, 211); 	// Ivory fg
			break;
		case 2:
			bubbleBG.color	= RGB(173, 104, 5); 	// Carrot bg
			bubbleFG.color	= RGB(254, 191, 0); 	// Carrot fg
			break;
		case 3:
			bubbleBG.color	= RGB(1, 127, 1); 		// Green bg
			bubbleFG.color	= RGB(168, 255, 0); 	// Green fg
			break;
		case 4:
			bubbleBG.color	= RGB(0, 118, 83); 		// Cherry bg
			bubbleFG.color	= RGB(0, 254, 120); 	// Cherry fg
			break;
		case 5:
			bubbleBG.color	= RGB(29, 94, 203); 	// Wave bg
			bubbleFG.color	= RGB(72, 168, 249);	// Wave fg
			break;
		case 6:
			bubbleBG.color	= RGB(67, 76, 162); 	// Iris bg
			bubbleFG.color	= RGB(168, 176, 255); 	// Iris fg
			break;
		case 7:
			bubbleBG.color	= RGB(107, 10, 130); 	// Amethyst bg
			bubbleFG.color	= RGB(212, 32, 255); 	// Amethyst fg
			break;
		case 8:
			bubbleBG.color	= RGB(135, 0, 61); 		// Bordo bg
			bubbleFG.color	= RGB(99, 0, 113); 		// Bordo fg
			break;
		case 9:
			bubbleBG.color	= RGB(162, 0, 0); 		// Blood Red bg
			bubbleFG.color	= RGB(99, 0, 0); 		// Blood Red fg
			break;
		case 10:
			bubbleBG.color	= RGB(45, 43, 43); 		// Darkness bg
			bubbleFG.color	= RGB(140, 137, 135); 	// Darkness fg
			break;
		case 11:
			bubbleBG.color	= RGB(117, 101, 93); 	// Jade bg
			bubbleFG.color	= RGB(194, 171, 150); 	// Jade fg
			break;
		case 12:
			bubbleBG.color	= RGB(29, 135, 0); 		// Viridian bg
			bubbleFG.color	= RGB(0, 255, 108); 	// Viridian fg
			break;
		}
		GameManager.Instance.guiElements.singleRaceView.bgColorTour = 		bubbleBG.color;
		GameManager.Instance.guiElements.singleRaceView.fgColorTour = 		bubbleFG.color;
	}

	public Color RGB (int R, int G, int B)
	{
		// Clamping to 256 still lets 256 give a channel just above 1.0.
		R = Mathf.Clamp (R, 0, 256);
		G = Mathf.Clamp (G, 0, 256);
		B = Mathf.Clamp (B, 0, 256);
		
		return new Color (R/255f, G/255f, B/255f, 1f);
	}
}
