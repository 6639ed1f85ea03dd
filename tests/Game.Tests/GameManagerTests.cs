// GameManager's rules, through the game booted in this process: the level curve, time formatting.
using CodeStage.AntiCheat.ObscuredTypes;
using Xunit;

/// <summary>
/// Joins the tests that share the one game booted in this process; they run one at a time, so saved
/// values such as user_exp carry over between them.
/// </summary>
[Collection("InProcess")]
public class GameManagerTests
{
	readonly GameManager game;

	public GameManagerTests(InProcessGame booted)
	{
		// The unused fixture argument still makes xUnit boot the game before Instance is read.
		game = GameManager.Instance;
	}

	[Fact]
	public void ExperienceClimbsTheLevelCurve()
	{
		// Resets experience first, because other tests in the collection may have saved some.
		ObscuredPrefs.SetInt("user_exp", 0);
		Assert.Equal(1, game.GetPlayerLevel());
		Assert.Equal(100, game.GetExperienceNeeded());

		// A race at 0.9 gives 90: still level 1; one at 0.5 crosses into level 2 with 40 of 150.
		Assert.False(game.AddExperience(0.9f));
		Assert.Equal(90, game.GetCurrentLevelExperience());
		Assert.True(game.AddExperience(0.5f));
		Assert.Equal(2, game.GetPlayerLevel());
		// 90 plus 50 is 140: the first 100 finish level 1, leaving 40 of level 2's 150.
		Assert.Equal(40, game.GetCurrentLevelExperience());
		Assert.Equal(150, game.GetExperienceNeeded());

		// 250 is exactly 100 plus 150, so the player is at the very start of level 3.
		ObscuredPrefs.SetInt("user_exp", 250);
		Assert.Equal(3, game.GetPlayerLevel());
		Assert.Equal(0, game.GetCurrentLevelExperience());
	}

	[Fact]
	public void TimesAreFormatted()
	{
		Assert.Equal("01:23.456", game.ConvertSecondsToTime(83.456f));
		Assert.Equal("01", game.GetMinutesFromTime(83.456f));
		Assert.Equal("23", game.GetSecondsFromTime(83.456f));
		Assert.Equal("456", game.GetMillisecondsFromTime(83.456f));

		// A gap under a minute shows only seconds and milliseconds; a longer one shows minutes as
		// well.
		Assert.Equal("1.500", game.ConvertSecondsToGap(1.5f));
		Assert.Equal("01:15.250", game.ConvertSecondsToGap(75.25f));

		// Under an hour gives mm:ss, under a day hours and minutes, otherwise days and hours; true
		// gives total hours, and negative input gives 00:00.
		Assert.Equal("04:59", game.ConvertSecondsToRemainingTime(299f));
		Assert.Equal("3h 12m", game.ConvertSecondsToRemainingTime(3 * 3600 + 12 * 60 + 5));
		Assert.Equal("2d 5h", game.ConvertSecondsToRemainingTime(2 * 86400 + 5 * 3600));
		Assert.Equal("53:04:59", game.ConvertSecondsToRemainingTime(53 * 3600 + 4 * 60 + 59, true));
		Assert.Equal("00:00", game.ConvertSecondsToRemainingTime(-5f));
	}
}
