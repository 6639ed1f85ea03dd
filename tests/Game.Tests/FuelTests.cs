// Fuel, run from the start: a race's tank and its refill, timed free play (no server: the tanks and
// refill time the game falls back on without game data, 10 tanks and 840 s).
using Xunit;

public class FuelTests
{
	[Fact]
	public void ARaceUsesATankThatComesBackAfterTheRefillTime()
	{
		// ConsumeFuel as RaceManager.BeginRace calls it at the start of a player race.
		string output = GameRun.Run(GameRun.ReturningPlayer(), "wait 5\ntap FuelManager ConsumeFuel\npref user_fuel\nwait 830\npref user_fuel\nwait 20\npref user_fuel");
		Assert.Contains("Fuel used, 9 tanks left.", output);
		Assert.Equal(new[] { "user_fuel = 9", "user_fuel = 9", "user_fuel = 10" }, GameRun.Lines(output, "user_fuel ="));
	}

	[Fact]
	public void TimedFreePlayTakesNoFuelUntilItEnds()
	{
		string output = GameRun.Run(GameRun.ReturningPlayer(), "wait 5\ntap FuelManager ActivateFreePlay 60\ntap FuelManager ConsumeFuel\npref user_fuel\nwait 61\ntap FuelManager ConsumeFuel\npref user_fuel");
		Assert.Contains("Free play active for 60 seconds.", output);
		Assert.Contains("Free play: no fuel used.", output);
		Assert.Contains("Fuel used, 9 tanks left.", output);
		Assert.Equal(new[] { "user_fuel = 10", "user_fuel = 9" }, GameRun.Lines(output, "user_fuel ="));
	}
}
