/*
 * Drives the garage, the race repair panel, tuning, the car shop and the profile through Play
 * command strings, then checks saved prefs and screen texts. Each test calls Play.Launch and sets
 * its prefs before opening the screen it checks. Wear writes to the selected car's hashtable and
 * Value reads from it, while Centre scrolls the car list to one entry.
 */
using System.Collections;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;
using static Play;

public class GarageTests
{

    static Hashtable Car() { return GameManager.Instance.GetSelectedCar(); }

    /// <summary>
    /// Assumes the entry is a boxed double: unboxing it straight to int would throw
    /// InvalidCastException, so it is unboxed as double and then truncated, e.g. 10.0 gives 10.
    /// </summary>
    static int Value(string key) { return (int)(double)Car()[key]; }

    /// <summary>Wear as races leave it, saved the way the game saves the car.</summary>
    static void Wear(int grip, int speed)
    {
        Hashtable car = Car();
        car["usage_grip"] = grip;
        car["usage_speed"] = speed;
        GameManager.Instance.SaveCar(car);
    }

    /// <summary>What a swipe of the car list does: centres entry k.</summary>
    static void Centre(int k)
    {
        // The list's vertical normalized position is 1 at the top and 0 at the bottom, so entry k
        // of n sits at 1 - k/(n-1): with four entries, k = 1 gives 0.667.
        float last = Gui.userView.carScroller.transform.childCount - 1;
        // The invariant culture keeps a dot in the command text whatever the current culture is.
        Play.Do("call snap set_verticalNormalizedPosition " + (1f - k / last).ToString(System.Globalization.CultureInfo.InvariantCulture), "wait 0.5");
    }

    [Fact]
    public void RepairPaysByWearAndZeroesThePartOrIsRefused()
    {
        Play.Launch();
        ObscuredPrefs.SetInt("tutorial_garage", 1);
        ObscuredPrefs.SetInt("user_coins", 100);
        Wear(10, 50);
        Play.Do("call GUIBarBottom SelectGarage", "wait 1");
        Assert.Equal("91%", Gui.garageView.gripText.text);
        Assert.Equal("148", Gui.garageView.speedCostText.text);

        // Grip is repaired first for 100 - 82 = 18 coins; the 148 for speed is more than the 82
        // left, so that repair is refused and usage_speed stays 50.
        Play.Do("call GUIScreenGarage RepairGrip", "wait 0.5", "call GUIScreenGarage RepairSpeed", "wait 0.5");
        Assert.Equal(82, ObscuredPrefs.GetInt("user_coins"));
        Assert.Equal(0, Value("usage_grip"));
        Assert.Equal(50, Value("usage_speed"));
        Assert.Equal("100%", Gui.garageView.gripText.text);
    }

    [Fact]
    public void RepairAllAfterARacePaysEveryPart()
    {
        Play.Launch();
        ObscuredPrefs.SetInt("user_coins", 1000);
        Wear(20, 80);
        ToTrack101();
        Assert.Equal("577", Gui.singleRaceView.repairCost.text);

        // Exactly the shown 577 is taken, leaving 423 coins, and both usage values go back to
        // zero.
        Play.Do("call GUIScreenRace RepairAll", "wait 3");
        Assert.Equal(1000 - 577, ObscuredPrefs.GetInt("user_coins"));
        Assert.Equal(0, Value("usage_grip") + Value("usage_speed"));
        Assert.Equal("100%", Gui.singleRaceView.repairStatus.text);
    }

    [Fact]
    public void TuneWithEnergyReachesTheRaceAndDrains()
    {
        Play.Launch();
        Play.Do("call GUIBarBottom SelectGarage", "wait 4", "call GUIScreenGarage GripUp");
        Assert.Equal(0, ObscuredPrefs.GetInt("user_energy"));
        Assert.Equal(1, Value("setup_grip"));

        Play.Do("call GUIInfo Close", "wait 1", "call GUIScreenGarage GripUp", "call GUIScreenGarage GripUp", "call GUIScreenGarage SpeedDown");
        // The expected energy is 3, less one per GripUp, plus one back for the SpeedDown, giving
        // 2; grip setup reaches 3 and speed setup 0.
        Assert.Equal(3 - 2 + 1, ObscuredPrefs.GetInt("user_energy"));
        Assert.Equal(3, Value("setup_grip"));
        Assert.Equal(0, Value("setup_speed"));

        Play.Do("call GUIScreenGarage GoBack", "wait 1", "call GUIScrollerMainMenu SelectSingle", "wait 2", "call ITEMScenery SelectThis", "wait 2",
                "call ITEMTrack SelectThis", "wait 5");
        Assert.Equal(3f, (float)GameObject.Find("Car_HUMAN").GetComponent<CarPerformance>().gripSetup);
        Play.Do("call GUIScreenRace SelectBeginRace", "wait 5", "hold Space 50", "wait 3");
        // After the race grip energy is down to 0.8 and speed energy stays at 1.0, both to three
        // decimals, and one unit of brake wear has been added.
        Assert.Equal(0.8, (double)Car()["leftEnergy_grip"], 3);
        Assert.Equal(1.0, (double)Car()["leftEnergy_speed"], 3);
        Assert.Equal(1, Value("usage_brake"));
    }

    [Fact]
    public void BuyAShopCarChooseAnOwnedOneOrBeRefused()
    {
        Play.Launch();
        ObscuredPrefs.SetInt("tutorial_user", 1);
        ObscuredPrefs.SetInt("user_coins", 2500);
        Play.Do("call GUIBarBottom SelectUser", "wait 2");
        Centre(1);
        Assert.Equal("2,000", Gui.userView.price.text);

        // 2500 - 2000 leaves 500 coins; the bought car becomes the selected one and the owned
        // count goes to 2.
        Play.Do("call GUIScreenUser AskPurchase", "wait 0.5", "call GUIScreenUser PurchaseCar", "wait 1");
        Assert.Equal(500, ObscuredPrefs.GetInt("user_coins"));
        Assert.Equal(201, ObscuredPrefs.GetInt("user_selectedCar"));
        Assert.Equal("2", Gui.userView.ownedCars.text);
        Assert.True(Gui.userView.buttonSelected.activeSelf);

        Centre(0);
        Play.Do("call GUIScreenUser SelectCar");
        Assert.Equal(101, ObscuredPrefs.GetInt("user_selectedCar"));

        Centre(3);
        // Entry 3 is refused with 500 coins: nothing is taken, car 301 stays unpurchased and the
        // shop screen is shown instead.
        Play.Do("call GUIScreenUser AskPurchase", "wait 0.5", "call GUIScreenUser PurchaseCar", "wait 1");
        Assert.Equal(500, ObscuredPrefs.GetInt("user_coins"));
        Assert.Equal("0", (string)GameManager.Instance.GetUserCarByID("301")["purchased"]);
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(Gui.shopView));

        // Every car owned and the last one selected: the list opens centred on it.
        Play.Do("call GUIScreenShop GoBack", "wait 1", "call GUIScreenUser GoBack", "wait 1");
        foreach (GameObject car in GameManager.Instance.availableCars) Gui.userView.AddCar(car.GetComponent<Car>().ID, 1, 0);
        Hashtable cars = (Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("user_cars"));
        foreach (Hashtable car in cars.Values) car["purchased"] = "1";
        ObscuredPrefs.SetString("user_cars", JSON.JsonEncode(cars));
        GameManager.Instance.UpdateCarList();
        Play.Do("wait 0.1");
        ObscuredPrefs.SetInt("user_selectedCar", int.Parse(Gui.userView.carScroller.GetComponentsInChildren<ENTRYUserCar>().Last(c => c.playerCar).selectedCarID));
        Play.Do("call GUIBarBottom SelectUser", "wait 2");
        Assert.True(Gui.userView.buttonSelected.activeSelf);
    }

    [Fact]
    public void ProfileShowsTheStatistics()
    {
        Play.Launch();
        ObscuredPrefs.SetInt("tutorial_user", 1);
        ObscuredPrefs.SetInt("user_exp", 300);
        ObscuredPrefs.SetFloat("user_kms", 1000f);
        ObscuredPrefs.SetInt("user_wonRaces", 7);
        ObscuredPrefs.SetString("user_lastRaces", "1,1,1,1,1,0.9,0.9,0.9,0.9,0.9");
        PlayerPrefs.SetString("country", "IT");
        Play.Do("call GUIBarBottom SelectUser", "wait 2");
        GUIScreenUser user = Gui.userView;
        Assert.Equal("ID: " + ObscuredPrefs.GetString("user_idLogin"), user.userID.text);
        Assert.Equal("Level 2 - Rookie 2", user.levelDescription.text);
        Assert.Equal("50 / 300", user.expCounter.text);
        Assert.Equal("120.0 km", user.totalKms.text);
        Assert.Equal("7", user.wonRacesSingle.text);
        Assert.Equal("it", user.userFlag.texture.name);
        Assert.Same(user.statArrow_1, user.statArrowImage.sprite);
        // A race's performance kept and read back on a device whose numbers have a decimal comma.
        Play.CommaDecimals(() => GameManager.Instance.UpdatePlayerPerformance(0.3f));
        // The oldest of the ten results is dropped and 0.3 is appended, still written with dots
        // under the comma culture.
        Assert.Equal("1,1,1,1,0.9,0.9,0.9,0.9,0.9,0.3", ObscuredPrefs.GetString("user_lastRaces"));
        // 0.88 is the mean of the ten: (4 × 1 + 5 × 0.9 + 0.3) / 10 = 0.88, read back correctly
        // while commas are the decimal mark.
        Play.CommaDecimals(() => Assert.Equal(0.88f, user.CalculatePlayerPerformance(false), 3));

        ObscuredPrefs.SetInt("settings_miles", 1);
        Play.Do("call GUIScreenUser GoBack", "wait 1", "call GUIBarBottom SelectUser", "wait 1");
        // With miles on, the same 120.0 km shows as 120 / 1.609344 = 74.56, rounded to 74.6; the
        // screen is left and reopened before the text is read.
        Assert.Equal("74.6 mi", user.totalKms.text);
    }
}
