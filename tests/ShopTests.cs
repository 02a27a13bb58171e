/*
 * Exercises the shop screens on a fresh save: store purchases, ad rewards, energy bought with
 * cash, the slot machine and the timed fuel refill. Launch marks the shop tutorial as seen, Tap
 * sends an entry's two presses and Page moves between pages through the main page. Most tests
 * therefore read the prefs and the page visibility right after these helpers' waits, through
 * ObscuredPrefs, the same store the game writes to.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static Play;

public class ShopTests
{

    static int Pref(string key) { return ObscuredPrefs.GetInt(key); }

    /// <summary>
    /// Localized text, so the expected messages follow the active language.
    /// </summary>
    static string Text(string key) { return LanguageManager.Instance.GetLocalizedString(key); }

    /// <summary>A new save, the main menu open, the shop seen before (no shop tutorial).</summary>
    static void Launch()
    {
        Play.Launch();
        // Without this flag, the first visit to the shop opens the tutorial over the pages.
        ObscuredPrefs.SetInt("tutorial_shop", 1);
    }

    /// <summary>A shop entry's two taps: the first arms it, the second buys.</summary>
    static void Tap(string entry) { Play.Do("call " + entry + " PressThis", "call " + entry + " PressThis", "wait 1"); }

    /// <summary>From one shop page to another, through the main page.</summary>
    static void Page(string select) { Play.Do("call GUIScreenShop SelectMainShop", "wait 1", "call GUIScreenShop " + select, "wait 1"); }

    [Fact]
    public void StorePurchasesPayNothingWithoutAValidReceipt()
    {
        Launch();
        int coins = Pref("user_coins");
        Play.Do("call GUIBarTop SelectCoins", "wait 1");
        Assert.Equal("$0.99", Program.Find("entry_coin_1").GetComponent<GUIShopEntry>().priceText.text);   // the store's price

        // Without a paying store the purchase fails, and the popup shows the reason formatted into
        // the failure text.
        Tap("entry_coin_1");
        Assert.Equal(string.Format(Text("pr_shop_failed_1p"), "PaymentDeclined"), Gui.customPopup.mainText.text);

        // The store now pays, but the receipt it returns does not validate. The finally block
        // resets the flag so that a failing call cannot leave it on for later tests.
        UnityPurchasing.testPays = true;
        try { Tap("entry_coin_6"); }
        finally { UnityPurchasing.testPays = false; }
        Assert.Equal(Text("pr_shop_invalid"), Gui.customPopup.mainText.text);
        // A rejected receipt pays no coins and logs no coin purchase.
        Assert.Equal(coins, Pref("user_coins"));
        Assert.Equal(0, Pref("log_shopBuyCoin"));
    }

    [Fact]
    public void FinishedAdsPayCoinsCashAndAFuelTank()
    {
        Launch();
        int coins = Pref("user_coins"), cash = Pref("user_cash");
        // Emptied first, so that the ad's reward shows as exactly one tank.
        ObscuredPrefs.SetInt("user_fuel", 0);
        Play.Do("call GUIBarTop SelectCoins", "wait 1");
        Tap("entry_coin_0");
        Page("SelectCashShop");
        Tap("entry_buck_0");
        Page("SelectFuelShop");
        Tap("entry_fuel_0");
        Assert.Equal(coins + 50, Pref("user_coins"));
        Assert.Equal(cash + 1, Pref("user_cash"));
        Assert.Equal(1, Pref("user_fuel"));

        // GO on the race view without fuel: the first press shows the fuel page, the second the ad.
        ObscuredPrefs.SetInt("user_fuel", 0);
        Play.Do("call GUIScreenShop GoBack", "wait 1");
        ToTrack101();
        Play.Do("call GUIScreenRace SelectBeginRace", "wait 1", "call GUIScreenRace SelectBeginRace", "wait 1");
        Assert.Equal(1, Pref("user_fuel"));
        // Three ads in the shop plus the one from the race view make four.
        Assert.Equal(4, Pref("log_adsAbsolute"));
    }

    [Fact]
    public void EnergyCostsCashAndShortOfCashTheCashPageOpens()
    {
        Launch();
        ObscuredPrefs.SetInt("user_cash", 30);
        int energy = Pref("user_energy");
        Play.Do("call GUIBarBottom SelectShop", "wait 1", "call GUIScreenShop SelectEnergyShop", "wait 1");
        Tap("entry_1");
        Assert.Equal(energy + 5, Pref("user_energy"));
        // The first energy pack costs 23 cash, so 30 leaves 7.
        Assert.Equal(7, Pref("user_cash"));

        // The second pack costs more than the 7 that are left, so nothing is bought and the cash
        // page opens instead.
        Tap("entry_2");
        Assert.Equal(energy + 5, Pref("user_energy"));
        Assert.True(Gui.shopView.shopCash.activeSelf);
        Assert.False(Gui.shopView.shopEnergy.activeSelf);
        // The input blocker is released again after the page switch.
        Assert.False(Gui.inputBlocker.activeSelf);
    }

    [Fact]
    public void BarsOpenTheShopPagesAndBackReturnsToTheMenu()
    {
        Play.Launch();
        GUIScreenShop shop = Gui.shopView;
        // This test does not set the tutorial flag, so the tutorial shows in the info view and
        // then sets the flag itself.
        Play.Do("call GUIBarBottom SelectShop", "wait 2");   // first visit: the shop's tutorial
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(shop));
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(Gui.infoView));
        Assert.Equal(1, Pref("tutorial_shop"));
        Play.Do("call GUIInfo Close", "wait 1", "call GUIScreenShop GoBack", "wait 1");
        Assert.Equal(GUIAnimator.AnimStatus.IdleOut, Play.Screen(shop));
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(Gui.scrollerMainMenu));

        Play.Do("call GUIBarTop SelectFuel", "wait 1");
        Assert.True(shop.shopFuel.activeSelf && shop.fuelBar.activeSelf);
        Page("SelectEnergyShop");
        Assert.True(shop.shopEnergy.activeSelf && shop.cashBar.activeSelf && !shop.shopFuel.activeSelf);
        Play.Do("call GUIScreenShop SelectMainShop", "wait 1");
        Assert.Equal(GUIAnimator.AnimStatus.IdleOut, shop.backButton.animStatus);
    }

    [Fact]
    public void CoinsBuySpinsAtARisingPriceAndTheLeverPaysAPrize()
    {
        Launch();
        ObscuredPrefs.SetInt("user_coins", 1000);
        Play.Do("call GUIBarBottom SelectShop", "wait 1", "call GUIScreenShop InsertCoin", "call GUIScreenShop InsertCoin", "wait 1");
        // Two spins cost 750 together, which leaves 250 of the 1000.
        Assert.Equal(250, Pref("user_coins"));
        Assert.Equal(2, Pref("slot_spins"));
        // The next spin costs 1000, more than the 250 that are left.
        Assert.Equal("1000", Gui.shopView.spinCostText.text);
        Play.Do("call GUIScreenShop InsertCoin", "wait 1");
        Assert.True(Gui.shopView.shopCoin.activeSelf);   // short of coins: the coins page

        Play.Do("call GUIScreenShop SelectMainShop", "wait 1", "call GUIScreenShop TouchLever", "call GUIScreenShop UntouchLever", "wait 6");
        // The lever uses one spin, so slot_spins minus 1 counts the spins won. Any prize makes the
        // sum positive.
        int won = Pref("log_slotWonCoins") + Pref("log_slotWonCash") + Pref("log_slotWonEnergy") + Pref("log_slotWonFuel") + Pref("slot_spins") - 1;
        Assert.True(won > 0);
        Assert.Equal(250 + Pref("log_slotWonCoins"), Pref("user_coins"));
        Assert.NotEqual("", Gui.shopView.prizeValue.text);
    }

    [Fact]
    public void TanksRefillOverTimeBoughtHalfTimeAndFreePlayHold()
    {
        Play.Launch();
        ObscuredPrefs.SetInt("fuel_refillTime", 20);
        Play.Do("call FuelManager ConsumeFuel", "call FuelManager ConsumeFuel", "wait 1.5");
        // Two of ten tanks are used, and the timer row shows while the tank is not full.
        Assert.Equal("8 / 10", Gui.topBar.fuelQuantites[0].text);
        Assert.True(Gui.topBar.fuelTimers[0].transform.parent.gameObject.activeSelf);
        // Every 20 seconds adds one tank, so 40 seconds refill both.
        Play.Do("wait 20");
        Assert.Equal(9, Pref("user_fuel"));
        Play.Do("wait 20");
        Assert.Equal("10 / 10", Gui.topBar.fuelQuantites[0].text);
        Assert.False(Gui.topBar.fuelTimers[0].transform.parent.gameObject.activeSelf);

        ObscuredPrefs.SetInt("user_fuelHalfTime", 1);   // bought: half the refill time for good
        // With half time a tank refills in 10 seconds, so 11 seconds are enough.
        Play.Do("call FuelManager ConsumeFuel", "wait 11");
        Assert.Equal(10, Pref("user_fuel"));
        ObscuredPrefs.SetInt("user_fuelFreePlay", 1);   // bought: unlimited fuel
        // With free play, consuming fuel takes nothing and a text replaces the count.
        Play.Do("call FuelManager ConsumeFuel", "wait 1");
        Assert.Equal(10, Pref("user_fuel"));
        Assert.Equal(Text("pr_shop_unlimited"), Gui.topBar.fuelQuantites[0].text);
    }
}
