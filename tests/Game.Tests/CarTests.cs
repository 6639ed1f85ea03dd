// The cars screen, run from the start (the bottom bar's garage button): the cars of
// GameManager.availableCars (src/Data/cars.json: 100 a gift, 200 for 5000 coins from level 2, 300 for
// 50 cash from level 4, 700 in-app from level 6), their paints, buying and selecting.
using System.Collections.Generic;
using Xunit;

/// <summary>
/// Every test starts a player from Economy.Player with the given exp, coins and cash, goes through
/// the menu to the cars screen, then reads screen texts and saved preferences from the log.
/// </summary>
public class CarTests
{
	/// <summary>
	/// Appended after Economy.ToMenu; on the cars screen each later SelectOtherCar tap moves to the
	/// next car: one tap the Hatchback, two the Coupe, three the Saloon.
	/// </summary>
	const string ToCars = "tap GUIBarBottom SelectGarage\nwait 1\n";

	[Fact]
	public void ACarAndAPaintBoughtWithCoins()
	{
		// The second paint of the car the player has (Blue, 500), then the next car (5000).
		string output = GameRun.Run(Economy.Player(new Dictionary<string, int> { { "user_exp", 100 }, { "user_coins", 6000 } }), Economy.ToMenu + ToCars
			+ "show GUIScreenCars\npress GUIScreenCars paintThumbnailsContainer/1/ButtonArea\nshow GUIScreenCars\ntap GUIScreenCars EnableBuyButton\npref user_coins\npress GUIScreenCars buttonBuyComponent\nwait 2\n"
			+ "pref user_coins\npref user_selectedPaint\ntap GUIScreenCars SelectOtherCar true\nshow GUIScreenCars\ntap GUIScreenCars EnableBuyButton\npress GUIScreenCars buttonBuyComponent\nwait 2\nshow GUIScreenCars\n"
			+ "pref user_coins\npref user_selectedCar\npref user_selectedPaint\npref user_cars");
		Assert.Contains("textCarTitle: Compact", output);
		Assert.Contains("textPaintTitle: Blue", output);
		Assert.Contains("textPriceButton: 500", output);
		// Analytics logs each purchase with the item's name and id; Blue is paint 102 of car 100.
		Assert.Contains("Analytics event: Purchase / Paint: Blue (102)", output);
		Assert.Contains("textCarTitle: Hatchback", output);
		Assert.Contains("textPriceButton: 5,000", output);
		Assert.Contains("Analytics event: Purchase / Car: Hatchback (200)", output);
		// A tap on the price only shows the buy button; the buy button buys.
		Assert.Equal(new[] { "user_coins = 6000", "user_coins = 5500", "user_coins = 500" }, GameRun.Lines(output, "user_coins ="));
		// Coins above: 6000, then 5500 after the 500 paint, then 500 after the 5000 car. The paint
		// is 102 once bought, then 201, the first paint of the newly bought Hatchback.
		Assert.Equal(new[] { "user_selectedPaint = 102", "user_selectedPaint = 201" }, GameRun.Lines(output, "user_selectedPaint ="));
		Assert.Contains("user_selectedCar = 200", output);
		// In the saved user_cars JSON, [^}]* keeps each match inside one car's object: car 100 now
		// holds both paints, and car 200 arrives with its first paint only.
		Assert.Matches("\"100\":{[^}]*\"paints\":\\[\"101\",\"102\"\\]", output);
		Assert.Matches("\"200\":{[^}]*\"paints\":\\[\"201\"\\]", output);
		// The bought car is the selected one: its button leads to the garage.
		Assert.EndsWith("textSelected: GARAGE", GameRun.Lines(output, "textSelected")[1]);
	}

	[Fact]
	public void ACarAndAPaintBoughtWithCashAreLocalTransactions()
	{
		// Two taps reach the Coupe, car 300; 450 exp is enough for its level 4, and 80 cash covers
		// 50 for the car, then 20 for its second paint.
		string output = GameRun.Run(Economy.Player(new Dictionary<string, int> { { "user_exp", 450 }, { "user_cash", 80 } }), Economy.ToMenu + ToCars
			+ "tap GUIScreenCars SelectOtherCar true\ntap GUIScreenCars SelectOtherCar true\ntap GUIScreenCars EnableBuyButton\npress GUIScreenCars buttonBuyComponent\nwait 2\n"
			+ "press GUIScreenCars paintThumbnailsContainer/1/ButtonArea\ntap GUIScreenCars EnableBuyButton\npress GUIScreenCars buttonBuyComponent\nwait 2\npref user_cash\npref user_selectedCar\npref user_selectedPaint");
		// Cash purchases are saved as local transactions numbered from 0, each with the negative
		// amount spent.
		Assert.Contains("Local transaction 0 of -50 cash saved.", output);
		Assert.Contains("Analytics event: Purchase / Car: Coupe (300)", output);
		Assert.Contains("Local transaction 1 of -20 cash saved.", output);
		Assert.Contains("Analytics event: Purchase / Paint: Orange (302)", output);
		// 80 − 50 − 20 = 10.
		Assert.Contains("user_cash = 10", output);
		Assert.Contains("user_selectedCar = 300", output);
		Assert.Contains("user_selectedPaint = 302", output);
	}

	[Fact]
	public void AnInAppCarIsSoldByTheStoreNotForCoinsOrCash()
	{
		// Three taps reach the Saloon (700); coins and cash are ample, yet the buy button only
		// starts a store purchase of its product id.
		string output = GameRun.Run(Economy.Player(new Dictionary<string, int> { { "user_exp", 1000 }, { "user_coins", 9000 }, { "user_cash", 100 } }), Economy.ToMenu + ToCars
			+ "tap GUIScreenCars SelectOtherCar true\ntap GUIScreenCars SelectOtherCar true\ntap GUIScreenCars SelectOtherCar true\nshow GUIScreenCars\n"
			+ "tap GUIScreenCars EnableBuyButton\npress GUIScreenCars buttonBuyComponent\nwait 1\npref user_cars\npref user_coins\npref user_cash");
		Assert.Contains("textCarTitle: Saloon", output);
		Assert.Contains("[Shop] Attempting to purchase product id 'hemingway_1300'...", output);
		// Only the store's attempt is logged: car 700 is not in the owned cars, and neither coins
		// nor cash are taken.
		Assert.DoesNotContain("\"700\"", GameRun.Lines(output, "user_cars =")[0]);
		Assert.Contains("user_coins = 9000", output);
		Assert.Contains("user_cash = 100", output);
	}

	[Fact]
	public void TooLittleMoneyOpensTheShopAndBuysNothing()
	{
		// 1000 coins for the 5000-coin car, then 10 cash for the 50-cash one.
		string output = GameRun.Run(Economy.Player(new Dictionary<string, int> { { "user_exp", 450 }, { "user_coins", 1000 }, { "user_cash", 10 } }), Economy.ToMenu + ToCars
			+ "tap GUIScreenCars SelectOtherCar true\ntap GUIScreenCars EnableBuyButton\npress GUIScreenCars buttonBuyComponent\nwait 1\nshow GUIScreenCars\nshow GUIScreenShop\ntap GUIScreenShop GoBack\nwait 1\n"
			+ "tap GUIScreenCars SelectOtherCar true\ntap GUIScreenCars SelectOtherCar true\ntap GUIScreenCars EnableBuyButton\npress GUIScreenCars buttonBuyComponent\nwait 1\nshow GUIScreenShop\npref user_coins\npref user_cash\npref user_cars\npref user_selectedCar");
		// The first failed buy replaces the cars screen with the shop.
		Assert.Contains("GUIScreenCars is hidden", output);
		// One SHOP title for each of the two failed purchases, the coin one and the cash one.
		Assert.Equal(2, GameRun.Lines(output, "textShop: SHOP").Count);
		// The purse and the owned cars stay unchanged, and car 100 stays selected.
		Assert.Contains("user_coins = 1000", output);
		Assert.Contains("user_cash = 10", output);
		Assert.DoesNotContain("\"200\"", GameRun.Lines(output, "user_cars =")[0]);
		Assert.Contains("user_selectedCar = 100", output);
	}

	[Fact]
	public void ALockedCarCannotBeBoughtAndAnOwnedOneIsOnlySelected()
	{
		// At level 1 the Hatchback waits for level 2; the Coupe, owned already, is used for nothing.
		string data = Economy.Player(new Dictionary<string, int> { { "user_coins", 9000 } },
			new Dictionary<string, string> { { "user_cars", "{\"100\":{\"paints\":[\"101\"]},\"300\":{\"paints\":[\"301\"]}}" } });
		// The first tap shows the locked Hatchback, the second the owned Coupe, which SelectCar
		// makes the selected car.
		string output = GameRun.Run(data, Economy.ToMenu + ToCars
			+ "tap GUIScreenCars SelectOtherCar true\nshow GUIScreenCars\ntap GUIScreenCars SelectOtherCar true\nshow GUIScreenCars\ntap GUIScreenCars SelectCar\nwait 1\nshow GUIScreenCars\n"
			+ "pref user_selectedCar\npref user_coins");
		Assert.Contains("textCarTitle: Unlocks at level 2", output);
		Assert.Contains("textLocked: LOCKED", output);
		// Neither car shows a price: the locked one and the owned one have no price button.
		Assert.DoesNotContain("textPriceButton", output);
		// The owned Coupe offers USE, and once selected its button reads GARAGE.
		Assert.Contains("textUse: USE", output);
		Assert.Contains("textSelected: GARAGE", output);
		Assert.Contains("user_selectedCar = 300", output);
		// Selecting an owned car costs nothing.
		Assert.Contains("user_coins = 9000", output);
	}
}
