/*
 * Represents one scenery bubble: PrepareBubble decides from saved stars and unlock flags whether
 * it is locked, tints it, and loads either the main or the locked page into its page manager.
 * SelectThis passes its ID on to the scenery scroller, but only while unlocked, so PrepareBubble
 * must run first for selection to reflect current stars.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class ITEMScenery : MonoBehaviour 
{
	// Linking to other objects
	[Header("Object references")]
	public GUIItemPageManager pageManager;
	public Text title;
	public Image bubbleBG, background, foreground, shadow;
	public Sprite icon;
	[HideInInspector]
	public Color backgroundColor, foregroundColor;
	// Scenery stats
	[Header("Scenery data")]
	public ObscuredString sceneryID = "100";
	public ObscuredString sceneryName = "Scenery";
	public ObscuredInt sceneryNumber = 1;
	// Reward prizes
	[Header("Reward prizes")]
	public ObscuredInt sceneryFirstPrize = 100;
	public ObscuredInt scenerySecondPrize = 50;
	public ObscuredInt sceneryThirdPrize = 25;
	// Unlock conditions
	[Header("Unlock conditions")]
	public ObscuredInt starsNeeded = 30;
	[HideInInspector]
	public ObscuredBool locked = true;

	// Prepares the bubble
	public void PrepareBubble()
	{
		Localize();
		// Checks if scenery is locked by checking the player's star count
		int trophiesCount = ObscuredPrefs.GetInt("user_stars");
		if(trophiesCount >= starsNeeded)
		{
			locked = false;
		}
		else
		{
			locked = true;
		}
		if(ObscuredPrefs.GetInt("scn_all_unlocked") == 1)
		{
			locked = false;
		}
		if(GameManager.Instance.unlockAll)
		{
			locked = false;
		}
		// Setting up lock state
		if(!locked)
		{
			bubbleBG.color = Color.white;
			background.color = backgroundColor;
			foreground.color = foregroundColor;

			PAGESceneryMain main = pageManager.LoadFirstPage("Page_SceneryMain").GetComponent<PAGESceneryMain>();
			main.sceneryLogo.sprite = icon;
			main.sceneryID = sceneryID;
			main.Init();

			// Stores the single-race count when each later scenery is first seen unlocked; a
			// stored zero counts as unset, so it is rewritten until that count is non-zero.
			switch((string)sceneryID)
			{
				case "200":
					if(ObscuredPrefs.GetInt("log_unlockedScn2") == 0)
					{
						ObscuredPrefs.SetInt("log_unlockedScn2", ObscuredPrefs.GetInt("log_totalRacesSingle"));
					}
				break;
				case "300":
					if(ObscuredPrefs.GetInt("log_unlockedScn3") == 0)
					{
						ObscuredPrefs.SetInt("log_unlockedScn3", ObscuredPrefs.GetInt("log_totalRacesSingle"));
					}
				break;
				case "400":
					if(ObscuredPrefs.GetInt("log_unlockedScn4") == 0)
					{
						ObscuredPrefs.SetInt("log_unlockedScn4", ObscuredPrefs.GetInt("log_totalRacesSingle"));
					}
				break;
				case "500":
					if(ObscuredPrefs.GetInt("log_unlockedScn5") == 0)
					{
						ObscuredPrefs.SetInt("log_unlockedScn5", ObscuredPrefs.GetInt("log_totalRacesSingle"));
					}
				break;
			}
		}
		else
		{
			// Locked bubbles are greyed and both scenery colours halved, keeping full alpha.
			bubbleBG.color = new Color(0.5f, 0.5f, 0.5f, 1f);
			background.color = new Color(backgroundColor.r / 2, backgroundColor.g / 2, backgroundColor.b / 2, 1);
			foreground.color = new Color(foregroundColor.r / 2, foregroundColor.g / 2, foregroundColor.b / 2, 1);

			PAGESceneryLocked sceneryLocked = pageManager.LoadFirstPage("Page_SceneryLocked").GetComponent<PAGESceneryLocked>();
			// Shows only the required total, for example "/30".
			sceneryLocked.sceneryUnlockStars.text = "/" + starsNeeded;
			sceneryLocked.Init();
		}
	}
	// Localizes texts
	void Localize()
	{
		title.text = LanguageManager.Instance.GetLocalizedString(sceneryName);
	}
	// Selects the scenery
	public void SelectThis()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		// A click on a locked bubble still plays the sound but selects nothing.
		if(locked)
		{
			return;
		}
		GameManager.Instance.selectedScenery = this;
		GameManager.Instance.guiElements.scrollerSelectScenery.SelectScenery(sceneryID);
	}
	void RevertToLocked()
	{
		// Unlike PrepareBubble, this swaps the locked page in with a downward transition instead
		// of loading it as the first page.
		PAGESceneryLocked sceneryLocked = pageManager.LoadNewPage("Page_SceneryLocked", GUIItemPageManager.TransitionDirection.Down).GetComponent<PAGESceneryLocked>();
		sceneryLocked.sceneryUnlockStars.text = "/" + starsNeeded;
		sceneryLocked.Init();
	}
}
