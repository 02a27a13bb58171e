/*
 * Checks what a launch sets up: the tutorial on the first start, the main menu and an unchanged
 * login id on later starts, and the slot machine's daily reset once the server's clock has moved a
 * day ahead.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstLaunchLoadsTheTutorialTrackWithTheIntroOpen()
    {
        Play.Launch(tutorialDone: false);

        // A first start runs the tutorial on track 101 with all 30 tracks loaded.
        Assert.Equal(GameManager.GameMode.Tutorial, GameManager.Instance.currentGameMode);
        Assert.Equal("101", (string)GameManager.Instance.selectedTrack.trackID);
        Assert.Equal(30, GameManager.Instance.availableTracks.Count);
        Assert.True(Play.Get<GUIIntro>().gameObject.activeInHierarchy);
        // The starting balances of a new save.
        Assert.Equal(2300, ObscuredPrefs.GetInt("user_coins"));
        Assert.Equal(0, ObscuredPrefs.GetInt("user_cash"));
    }

    [Fact]
    public void LaterLaunchReachesTheMainMenuAndKeepsTheSave()
    {
        Play.Launch();
        string id = ObscuredPrefs.GetString("user_idLogin");

        Assert.Equal(GameManager.GameMode.Demo, GameManager.Instance.currentGameMode);
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(GameManager.Instance.guiElements.scrollerMainMenu));

        Play.Relaunch();
        // The same login id after the relaunch shows that the save was kept.
        Assert.Equal(id, ObscuredPrefs.GetString("user_idLogin"));
    }

    [Fact]
    public void ANewDayOpensTheSlotWithTheDailySpinAndTheFirstPriceAgain()
    {
        Play.Launch();
        ObscuredPrefs.SetInt("slot_coinsToday", 3);
        int spins = ObscuredPrefs.GetInt("slot_spins");
        try
        {
            // The server's clock is set one day ahead. The finally block sets it back so that
            // later tests see the real time.
            Boot.Server.ClockOffset = 86400;
            Play.Relaunch();
            Play.Do("call GUIIntro SelectPlay", "wait 2");
        }
        finally { Boot.Server.ClockOffset = 0; }

        GUIScreenShop shop = GameManager.Instance.guiElements.shopView;
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(shop));
        Assert.Equal(LanguageManager.Instance.GetLocalizedString("pr_shop_dailyspin"), shop.prizeValue.text);
        Assert.Equal(spins + 1, ObscuredPrefs.GetInt("slot_spins"));
        // The spin price is back at its first step.
        Assert.Equal("250", shop.spinCostText.text);
    }
}
