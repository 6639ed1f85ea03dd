// The shop, run from the start: its sections and packs, the slot machine, a pack for real money
// declined by the store stand-in, rewarded ads with no ad, and the fuel its bar shows.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

// A returning player who had today's free spin and has seen the tutorials of the shop, the scenery
// list and the garage, with the saved values a job needs; the taps that bring them to the menu.
static class Economy
{
	public const string ToMenu = "wait 5\ntap GUIIntro PressStart\nwait 3\n";

	public static string Player(Dictionary<string, int> ints, Dictionary<string, string> strings = null)
	{
		foreach (string tutorial in new[] { "tutorial_shop", "tutorial_single", "tutorial_garage" })
			ints[tutorial] = 1;
		strings = strings ?? new Dictionary<string, string>();
		strings["slot_playDays"] = GameRun.SpinTaken();
		return GameRun.ReturningPlayer(ints, strings);
	}
}

public class ShopTests
{
	[Fact]
	public void ShopSectionsListTheirPacksAndAPackIsBoughtWithASecondTap()
	{
		// A tap on a pack shows its confirm button, the second buys: energy for coins; a pack for too
		// few coins opens the coin section.
		string energy = "press GUIScreenShop shopEnergy/ShopEntry_";
		string output = GameRun.Run(Economy.Player(new Dictionary<string, int> { { "user_coins", 6000 }, { "user_energy", 2 } }), Economy.ToMenu
			+ "tap GUIBarBottom SelectShop\nwait 1\ntap GUIScreenShop SelectOfferShop\nwait 1\nshow GUIScreenShop\ntap GUIScreenShop SelectMainShop\nwait 1\n"
			+ "tap GUIScreenShop SelectEnergyShop\nwait 1\nshow GUIScreenShop\n" + energy + "1\n" + energy + "1\nwait 3\npref user_energy\npref user_coins\nshow GUIScreenShop\n"
			+ energy + "2\n" + energy + "2\nwait 2\nshow GUIScreenShop\npref user_coins");
		// The offer section holds the day's bundles (shown once of three times); the energy one not.
		Assert.Single(GameRun.Lines(output, "title: Sparrow Pack (S)"));
		Assert.Contains("titleText: 5\npriceText: 5500\n", output.Replace("\r", ""));
		Assert.Contains("titleText: 80\npriceText: 50000\n", output.Replace("\r", ""));
		Assert.Contains("Analytics event: Purchase / Energy 1", output);
		Assert.Contains("user_energy = 7", output);
		// The bars count to the new values.
		Assert.Contains("valueText: 500", output);
		Assert.Contains("valueText: 7", output);
		// The coin section: no price from the store here, so none is shown.
		Assert.Contains("titleText: 12000\npriceText: -\n", output.Replace("\r", ""));
		Assert.Equal(new[] { "user_coins = 500", "user_coins = 500" }, GameRun.Lines(output, "user_coins ="));
	}

	[Fact]
	public void SlotMachineTakesACoinAndPaysTheDrawnPrize()
	{
		string output = GameRun.Run(Economy.Player(new Dictionary<string, int> { { "user_coins", 3000 } }), Economy.ToMenu
			+ "tap GUIBarBottom SelectShop\nwait 1\ntap GUIScreenShop InsertCoin\nwait 1\nshow GUIScreenShop\n"
			+ "tap GUIScreenShop TouchLever\ntap GUIScreenShop UntouchLever\nwait 6\nshow GUIScreenShop\npref user_coins\npref user_cash\npref user_energy\npref slot_spins");
		Assert.Contains("Analytics event: Purchase / Slot_1", output);
		Assert.Contains("spinCount: 1", output);
		Assert.Contains("spinCostText: 500", output);
		Match prize = Regex.Match(output, @"Prize has been selected\. Type: (\w+), value: (\d+)\.");
		Assert.True(prize.Success, output);
		int value = int.Parse(prize.Groups[2].Value);
		Assert.Contains("prizeValue: x" + value, output);
		var expected = new Dictionary<string, string> { { "coin", "user_coins = " + (2750 + value) }, { "cash", "user_cash = " + value }, { "energy", "user_energy = " + value }, { "spin", "slot_spins = " + value } };
		Assert.Contains(expected[prize.Groups[1].Value], output);
	}

	[Fact]
	public void ADoublePrizePaysTwiceTheDrawnPrizeOnce()
	{
		string output = GameRun.Run(Economy.Player(new Dictionary<string, int> { { "slot_spins", 1 }, { "slot_hasDoublePrize", 1 } }), Economy.ToMenu
			+ "tap GUIBarBottom SelectShop\nwait 1\ntap GUIScreenShop TouchLever\ntap GUIScreenShop UntouchLever\nwait 6\npref user_coins\npref user_cash\npref user_energy\npref slot_spins\npref slot_hasDoublePrize");
		Assert.Contains("Double slot machine prize has been activated.", output);
		Match prize = Regex.Match(output, @"Prize has been selected\. Type: (\w+), value: (\d+)\.");
		int doubled = 2 * int.Parse(prize.Groups[2].Value);
		var expected = new Dictionary<string, string> { { "coin", "user_coins = " + doubled }, { "cash", "user_cash = " + doubled }, { "energy", "user_energy = " + doubled }, { "spin", "slot_spins = " + doubled } };
		Assert.Contains(expected[prize.Groups[1].Value], output);
		Assert.Contains("Double slot machine prize has been used.", output);
		Assert.Contains("slot_hasDoublePrize = 0", output);
	}

	[Fact]
	public void ACoinCostsByTheDaysCountAndNeedsTheCoins()
	{
		// The third coin of the day costs 1000; then 600 coins are too few for the next one, and
		// 5000 too few for the first energy pack: nothing is taken.
		string output = GameRun.Run(Economy.Player(new Dictionary<string, int> { { "user_coins", 1600 }, { "slot_coinsToday", 2 } }), Economy.ToMenu
			+ "tap GUIBarBottom SelectShop\nwait 1\nshow GUIScreenShop\ntap GUIScreenShop InsertCoin\nwait 1\npref user_coins\npref slot_spins\n"
			+ "tap GUIScreenShop InsertCoin\nwait 1\npref user_coins\npref slot_spins\ntap GUIScreenShop SelectEnergyShop\nwait 1\ntap GUIScreenShop BuyEnergy 1\nwait 1\npref user_coins\npref user_energy");
		Assert.Contains("spinCostText: 1000", output);
		Assert.Contains("Analytics event: Purchase / Slot_3", output);
		Assert.Equal(new[] { "user_coins = 600", "user_coins = 600", "user_coins = 600" }, GameRun.Lines(output, "user_coins ="));
		Assert.Equal(new[] { "slot_spins = 1", "slot_spins = 1" }, GameRun.Lines(output, "slot_spins ="));
		Assert.Contains("user_energy = (none)", output);
	}

	[Fact]
	public void TheStoreDeclinesAPackForRealMoneyAndNoReceiptIsChecked()
	{
		string output = GameRun.Run(Economy.Player(new Dictionary<string, int> { { "user_coins", 100 } }), Economy.ToMenu
			+ "tap GUIBarBottom SelectShop\nwait 1\ntap GUIScreenShop SelectCoinsShop\nwait 1\npress GUIScreenShop shopCoin/ShopEntry_coin_1\npress GUIScreenShop shopCoin/ShopEntry_coin_1\n"
			+ "wait 1\nshow GUICustomizablePopup\npref user_coins");
		GameRun.AssertInOrder(output, "[Shop] Attempting to purchase product id 'coin_1'...", "[Shop] Purchase failed. PaymentDeclined", "mainText: Purchase failed: PaymentDeclined");
		Assert.DoesNotContain("Now checking if receipt is valid", output);
		Assert.Contains("user_coins = 100", output);
	}

	[Fact]
	public void ARewardedAdWithNoAdShowsTheNoticeAndGrantsNothing()
	{
		string output = GameRun.Run(Economy.Player(new Dictionary<string, int> { { "user_coins", 100 } }), Economy.ToMenu
			+ "tap GUIBarBottom SelectShop\nwait 1\ntap GUIScreenShop BuyCoin coin_0\nwait 1\nshow GUICustomizablePopup\npress GUICustomizablePopup centerButton\nwait 1\nshow GUICustomizablePopup\n"
			+ "pref user_coins");
		Assert.Contains("mainText: No ads available right now.", output);
		Assert.Contains("centerTextObject: OK", output);
		Assert.Contains("GUICustomizablePopup is hidden", output);
		Assert.Contains("user_coins = 100", output);
	}

	[Fact]
	public void TheFuelBarShowsTanksRefillFreePlayAndHalfTime()
	{
		string output = GameRun.Run(Economy.Player(new Dictionary<string, int> { { "user_fuel", 3 } }), Economy.ToMenu
			+ "tap GUIBarTop SelectFuel\nwait 1.5\nshow GUIScreenShop\ntap FuelManager ActivateHalfTime 3600\nwait 1.5\nshow GUIScreenShop\ntap FuelManager ActivateFreePlay 900\nwait 1.5\nshow GUIScreenShop");
		// Three tanks of ten, the next back in 14 minutes (840 s less the seconds since the start),
		// then in half that; with free play the bar reads unlimited for its 15 minutes.
		Assert.Contains("valueText: 3 / 10", output);
		Assert.Matches(@"extraText: 13:\d\d\n(.|\n)*extraText: 06:\d\d\n(.|\n)*valueText: Unlimited\nextraText: 14:5\d\n", output.Replace("\r", ""));
	}
}
