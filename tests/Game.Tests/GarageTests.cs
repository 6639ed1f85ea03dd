// The garage, run from the start (the cars screen's garage button, on the selected car): parts set up
// with energy, worn parts repaired with coins.
using System.Collections.Generic;
using Xunit;

public class GarageTests
{
	const string ToGarage = "tap GUIBarBottom SelectGarage\nwait 1\ntap GUIScreenCars SelectGarage\nwait 1\n";

	// The starting car with its grip half worn (15 races of 30) and its speed half worn (25 of 50).
	static string Player(int coins, int energy)
	{
		string car = "{\"100\":{\"paints\":[\"101\"],\"usage_grip\":15,\"usage_speed\":25}}";
		return Economy.Player(new Dictionary<string, int> { { "user_coins", coins }, { "user_energy", energy } }, new Dictionary<string, string> { { "user_cars", car } });
	}

	[Fact]
	public void PartsTakeEnergyAndRepairsTakeCoins()
	{
		string output = GameRun.Run(Player(1000, 5), Economy.ToMenu + ToGarage
			+ "show GUIScreenGarage\ntap GUIScreenGarage SpeedUp\ntap GUIScreenGarage SpeedUp\ntap GUIScreenGarage GripUp\ntap GUIScreenGarage SpeedDown\npref user_energy\n"
			+ "tap GUIScreenGarage RepairSpeed\nwait 1\npref user_coins\nshow GUIScreenGarage\ntap GUIScreenGarage RepairAll\nwait 1\npref user_coins\npref user_cars");
		// Grip costs 200 x 0.5, speed 400 x 0.5.
		Assert.Contains("gripText: 50%", output);
		Assert.Contains("speedText: 50%", output);
		Assert.Contains("gripCostText: 100", output);
		Assert.Contains("speedCostText: 200", output);
		Assert.Contains("user_energy = 3", output);
		Assert.Contains("Analytics event: Purchase / Repair Speed", output);
		Assert.Contains("speedText: 100%", output);
		Assert.Single(GameRun.Lines(output, "speedCostText"));
		// Repairing all pays each part's cost, at least 16: grip 100 and four times 16.
		Assert.Equal(new[] { "user_coins = 800", "user_coins = 636" }, GameRun.Lines(output, "user_coins ="));
		string cars = GameRun.Lines(output, "user_cars =")[0];
		foreach (string saved in new[] { "\"setup_speed\":1", "\"setup_grip\":1", "\"usage_speed\":0", "\"usage_grip\":0" })
			Assert.Contains(saved, cars);
	}

	[Fact]
	public void WithoutEnergyOrCoinsNothingChanges()
	{
		// No energy for a part; 150 coins for a 200-coin repair: the coin shop opens instead.
		string output = GameRun.Run(Player(150, 0), Economy.ToMenu + ToGarage
			+ "tap GUIScreenGarage SpeedUp\npref user_energy\ntap GUIScreenGarage RepairSpeed\nwait 1\nshow GUIScreenGarage\nshow GUIScreenShop\npref user_coins\npref user_cars");
		Assert.Contains("No Energy available, or car part already maxed out!", output);
		Assert.Contains("user_energy = 0", output);
		Assert.Contains("GUIScreenGarage is hidden", output);
		Assert.Contains("textShop: SHOP", output);
		Assert.Contains("user_coins = 150", output);
		string cars = GameRun.Lines(output, "user_cars =")[0];
		Assert.Contains("\"setup_speed\":0", cars);
		Assert.Contains("\"usage_speed\":25", cars);
	}
}
