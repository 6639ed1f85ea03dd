// The settings window from the title screen: each switch saved, applied, and read back at the next start.
using System.Collections.Generic;
using Xunit;

public class OptionsTests
{
	[Fact]
	public void SwitchesAreSavedAppliedAndReadBackAtTheNextStart()
	{
		string data = GameRun.ReturningPlayer(new Dictionary<string, int> { { "settings_music", 1 }, { "settings_sound", 1 }, { "settings_graphicQuality", 3 } },
			new Dictionary<string, string> { { "settings_language", "en" } });
		string first = GameRun.Run(data, "wait 5\ntap GUIIntro PressOptions\nwait 1\n"
			+ "tap GUIScreenOptions SwitchBGM\ntap GUIScreenOptions SwitchSFX\ntap GUIScreenOptions SwitchNotification\n"
			+ "tap GUIScreenOptions SwitchLengthUnit\ntap GUIScreenOptions SwitchGraphicsQuality\ntap GUIScreenOptions SwitchLanguage\n"
			+ "tap GUIScreenOptions SelectPrivacyPolicy\ntap GUIScreenOptions SelectContactUs\nshow GUIScreenOptions\n"
			+ "tap GUIScreenOptions Close\nwait 0.3\nshow GUICustomizablePopup\nwait 3\nshow GUIScreenOptions");
		Assert.Contains("Wwise event bgm_off on GameManager", first);
		Assert.Contains("Wwise event sfx_off on GameManager", first);
		Assert.Contains("OpenURL: https://www.studio.example/privacy-policy", first);
		Assert.Contains("OpenURL: https://www.studio.example/contact-us/", first);
		// English to German: every screen localizes again (the language file holds English only).
		Assert.Contains("languageText: German", first);
		Assert.Contains("Missing 'de' translation for id 'pr_intro'. Falling back to 'en'...", first);
		Assert.Contains("Missing 'de' translation for id 'pr_main_single'. Falling back to 'en'...", first);
		// The quality changes when the window closes, behind a wait popup.
		Assert.Contains("qualityText: Super", first);
		GameRun.AssertInOrder(first, "mainText: Please wait...", "Graphics quality level 4.");
		Assert.Contains("GUIScreenOptions is hidden", first);

		string again = GameRun.Run(data, "wait 5\ntap GUIIntro PressOptions\nwait 1\nshow GUIScreenOptions\n"
			+ "tap GUIScreenOptions SwitchBGM\ntap GUIScreenOptions SwitchSFX\ntap GUIScreenOptions SwitchNotification\npref settings_notif");
		Assert.Contains("Language: de.", again);
		Assert.Contains("Graphics quality level 4.", again);
		Assert.Contains("languageText: German", again);
		Assert.Contains("qualityText: Super", again);
		Assert.Contains("lengthText: Miles", again);
		// Music and effects were saved off, and stay off from the boot; notifications on: each switch
		// turns them back.
		GameRun.AssertInOrder(again, "Wwise event bgm_off on GameManager", "Wwise event sfx_off on GameManager", "Title screen.",
			"Wwise event bgm_on on GameManager", "Wwise event sfx_on on GameManager");
		Assert.Contains("settings_notif = 0", again);
	}
}
