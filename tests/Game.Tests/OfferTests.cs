// Shop offers, run from the start: the day's offer that the boot makes (PurchaseManager.EvaluateOffers),
// its bundle pages and menu bubble counting down to midnight, the instant offer, its pack sold by the store.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

public class OfferTests
{
	static int Now { get { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

	static int Seconds(string clock)
	{
		return (int)TimeSpan.Parse(clock.Substring(clock.IndexOf(": ") + 2)).TotalSeconds;
	}

	[Fact]
	public void TheDaysOfferCountsDownInTheShopAndIsSoldByTheStore()
	{
		string output = GameRun.Run(Economy.Player(new Dictionary<string, int>()), Economy.ToMenu
			+ "pref shop_offersId\nshow GUIScrollerMainMenu\ntap GUIScrollerMainMenu SelectOffer\nwait 1\nshow GUIScreenShop\nwait 3\nshow GUIScreenShop\n"
			+ "tap GUIBundlePage BuyThis\nwait 1\npref user_coins\npref shop_offersId");
		// Three to five offers of the first discount step (the small packs), the owl pack always.
		int count = int.Parse(Regex.Match(output, @"(\d) new offers have been enabled\.").Groups[1].Value);
		Assert.InRange(count, 3, 5);
		string ids = GameRun.Lines(output, "shop_offersId =")[0];
		Assert.Equal(count, ids.Split(',').Length);
		Assert.Contains("201", ids);
		Assert.Equal(2, GameRun.Lines(output, "title: Owl Pack (S)").Count);
		Assert.Contains("contentTextA: 100 Cash", output);
		// The menu bubble and the pages count down to the day's end.
		Assert.Single(GameRun.Lines(output, "offerTime: "));
		List<string> timers = GameRun.Lines(output, "timer: ");
		Assert.Equal(2 * count, timers.Count);
		Assert.InRange(Seconds(timers[0]) - Seconds(timers[timers.Count - 1]), 3, 4);
		Assert.Matches(@"\[Shop\] Attempting to purchase product id '(sparrow|owl|hawk|wolf|bull|tiger)_\d\d'\.\.\.", output);
		Assert.Contains("user_coins = (none)", output);
		Assert.Equal(ids, GameRun.Lines(output, "shop_offersId =")[1]);
	}

	[Fact]
	public void OffersAreLoadedBackUntilTheirEndThenWaitDays()
	{
		string menu = Economy.ToMenu + "show GUIScrollerMainMenu\npref shop_offerNextDate";
		string running = GameRun.Run(Economy.Player(new Dictionary<string, int> { { "shop_offerEndDate", Now + 3540 } }, new Dictionary<string, string> { { "shop_offersId", "101,201,301" } }), menu);
		Assert.Contains("3 offers have been loaded back.", running);
		// 59 minutes less the run's seconds: 58 and some.
		Assert.Matches(@"offerTime: 00:58:\d\d", running);

		string ended = GameRun.Run(Economy.Player(new Dictionary<string, int> { { "shop_offerEndDate", Now - 10 } }, new Dictionary<string, string> { { "shop_offersId", "101" } }), menu);
		Assert.Contains("Shop offers disabled.", ended);
		Assert.DoesNotContain("offerTime:", ended);
		int next = int.Parse(GameRun.Lines(ended, "shop_offerNextDate =")[0].Split(" = ")[1]);
		// Two or three days from the game's clock, which runs ahead of the real one by the run's waits.
		Assert.InRange(next - Now, 2 * 86400 - 60, 3 * 86400 + 60);

		string waiting = GameRun.Run(Economy.Player(new Dictionary<string, int> { { "shop_offerNextDate", Now + 7130 } }), menu);
		Assert.Contains("No offers active in this moment; next offer in 1h 58m.", waiting);
		Assert.DoesNotContain("offerTime:", waiting);
	}

	[Fact]
	public void TheInstantOfferIsAnOtherPackThenTheRemoveAdsPage()
	{
		// Its bundle page buys as the shop's does (TheDaysOfferCountsDownInTheShopAndIsSoldByTheStore).
		string trigger = "tap PurchaseManager TriggerInstantOffer true\nwait 1\nshow GUIInfo\n";
		string output = GameRun.Run(Economy.Player(new Dictionary<string, int> { { "settings_showOffer", 1 } }), Economy.ToMenu + trigger
			+ "tap GUIInfo Close\nwait 1\n" + trigger);
		Assert.Matches(@"titleText: Special offer!\ncloseText: Close\ntitle: \w+ Pack \((S|M|L|XL)\)\ndiscount: -\d\d%", output.Replace("\r", ""));
		Assert.Contains("titleText: Remove ads", output);

		// Without offers of the day there is no instant offer either.
		string none = GameRun.Run(Economy.Player(new Dictionary<string, int> { { "settings_showOffer", 1 }, { "shop_offerNextDate", Now + 7200 } }), Economy.ToMenu + trigger);
		Assert.Contains("GUIInfo is hidden", none);
	}
}
