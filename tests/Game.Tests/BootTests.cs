// The start of the game: boot to the title screen, a returning player, the age question of a first run.
using Xunit;

public class BootTests
{
	[Fact]
	public void BootShowsTheTitleScreen()
	{
		string output = GameRun.Run(GameRun.NewPlayer(), "wait 5\nshow GUIIntro");
		Assert.Contains("Checking game version...", output);
		Assert.Contains("Sceneries and tracks ready", output);
		Assert.Contains("Title screen.", output);
		Assert.Contains("introText: TAP TO START", output);
	}
}
