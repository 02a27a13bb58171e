/*
 * Plays whole race flows, all driven through Play command strings from Play.Launch: the first-run
 * tutorial, the post-race buttons, ghost choice, leaderboard states, pausing, level-up prizes and
 * cash unlocks. Race starts a race, holds Space and waits. Page reads the first info page, so
 * tutorial steps can be compared with the localized strings from Text. ExpFor turns a level into
 * the total experience at its start; the level tests write that total into ObscuredPrefs before a
 * race or a LevelUp call.
 */
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;
using static Play;

public class RaceJobsTests
{
    static void Race()
    {
        Play.Do("call GUIScreenRace SelectBeginRace", "wait 5", "hold Space 50", "wait 3");
    }

    /// <summary>The upper text of the info dialog's first page.</summary>
    static string Page()
    {
        // The predicate uses Unity's implicit bool on objects, so the first page component that is
        // not destroyed is taken; First throws if there is none.
        return Play.Get<GUIInfo>().scroller.group.GetComponentsInChildren<INFO_TextImage>().First(p => p).upperText.text;
    }

    /// <summary>
    /// Comparing with localized text keeps the assertions valid in whatever language is set.
    /// </summary>
    static string Text(string id) { return LanguageManager.Instance.GetLocalizedString(id); }

    [Fact]
    public void FirstRunTutorialRepeatsWhenSlowThenPaysTheSlotAndOpensTheMenu()
    {
        Play.Launch(tutorialDone: false);
        // Waiting 30 seconds before driving makes the first tutorial race slow enough for the fail
        // page; the retry drives at once and reaches the seventh page.
        Play.Do("call GUIIntro SelectPlay", "wait 2", "call GUIInfo Close", "wait 30", "hold Space 50", "wait 3");
        Assert.Equal(Text("pr_tut_intro_fail"), Page());
        Play.Do("call GUIInfo Close", "wait 6", "hold Space 50", "wait 3");
        Assert.Equal(Text("pr_tut_intro_7"), Page());

        int cash = ObscuredPrefs.GetInt("user_cash");
        Play.Do("call GUIInfo Close", "wait 1", "call GUIInfo Close", "wait 2", "call GUIScreenShop SpinSlot", "wait 8");
        // The slot spin at the end of the tutorial pays exactly 20 cash.
        Assert.Equal(cash + 20, ObscuredPrefs.GetInt("user_cash"));
        Play.Do("call GUIInfo Close", "wait 6");
        Assert.StartsWith(Text("pr_tut_main_1"), Page());
        Play.Do("call GUIInfo Close", "wait 1");
        // Closing the last page marks the first-time tutorial done and leaves the main menu shown.
        Assert.Equal(1, ObscuredPrefs.GetInt("tutorial_firstTime"));
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(Gui.scrollerMainMenu));
    }

    [Fact]
    public void AfterARaceRetryNextPreviousAndMenu()
    {
        Play.Launch();
        ToTrack101();
        Race();
        // A second start on the same track loads the ghost saved by the first race.
        Play.Do("call GUIScreenRace SelectBeginRace", "wait 8");
        var ghost = GameObject.Find("Ghost").GetComponent<GhostBehavior>();
        Assert.True(GameManager.Instance.pauseManager.canPause);
        Assert.True(ghost.posList.Length > 100 && ghost.mainColor == new Color(1f, 0.66f, 0f, 1f));   // the saved ghost (LocalBest)

        // SelectNext moves from 101 to 102 and SelectPrevious back, each landing in the Begin
        // view; SelectMenu returns to Demo mode on the track chooser.
        Play.Do("hold Space 50", "wait 3", "call GUIScreenRace SelectNext", "wait 6");
        Assert.Equal("102", (string)GameManager.Instance.selectedTrack.trackID);
        Play.Do("call GUIScreenRace SelectPrevious", "wait 6");
        Assert.Equal("101", (string)GameManager.Instance.selectedTrack.trackID);
        Assert.Equal(GUIScreenRace.ViewMode.Begin, Gui.singleRaceView.viewMode);
        Play.Do("call GUIScreenRace SelectMenu", "wait 6");
        Assert.Equal(GameManager.GameMode.Demo, GameManager.Instance.currentGameMode);
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(Gui.scrollerSelectTrack));
    }

    [Fact]
    public void GhostChoiceCyclesAndTheNextRaceRunsTheWorldBestFromTheLeaderboard()
    {
        // On a device with decimal commas the ghost is still recorded, sent and read back in dot decimals.
        Play.CommaDecimals(() =>
        {
            Play.Launch();
            ToTrack101();
            Race();
            Play.Launch();
            GameManager.Instance.previousProbability = 0.99f;   // the roll, above every column of the difficulty line
            ToTrack101();
        });
        GUIScreenRace race = Gui.singleRaceView;
        // After the relaunch the leaderboard's first row is shown, so the first launch's race
        // reached it.
        Assert.True(race.firstData.activeSelf);

        var seen = new System.Collections.Generic.List<string>();
        // Five presses walk the four-way cycle once plus one step, so the fifth choice repeats the
        // first.
        for (int i = 0; i < 5; i++)
        {
            Play.Do("call GUIScreenRace SwitchGhost");
            seen.Add(ObscuredPrefs.GetString("settings_ghostSelection"));
        }
        Assert.Equal(new[] { "WorldBest", "Next", "Off", "LocalBest", "WorldBest" }, seen);
        Play.CommaDecimals(() => Play.Do("call GUIScreenRace SelectBeginRace", "wait 2"));
        // With that roll no AI car is given a malus.
        Assert.DoesNotContain(GameObject.Find("StartGrid").GetComponent<RaceManager>().carScripts, c => c.hasMalus);
        var ghost = GameObject.Find("Ghost").GetComponent<GhostBehavior>();
        Assert.True(ghost.posList.Length > 100 && ghost.mainColor == Color.red);   // WorldBest
        Assert.InRange(ghost.posList.Max(), 2f, 4f);   // three laps of spline progress
    }

    [Fact]
    public void LeaderboardShowsEmptyAndNoConnection()
    {
        Play.Launch();
        ToTrack101();
        // A new server holds no times, so the next track's leaderboard must show the empty state
        // and neither a first row nor the no-connection notice.
        GameServer.Server fresh = GameServer.Server.Start();
        GUIScreenRace race = Gui.singleRaceView;
        Play.Do("set BackendManager serverUrl " + fresh.Url, "call GUIScreenRace SelectNext", "wait 6");
        Assert.True(race.emptyLeaderboard.enabled);
        Assert.False(race.firstData.activeSelf || race.noConnection.enabled);

        // An unreachable address makes the previous track's leaderboard show no connection
        // instead.
        Play.Do("set BackendManager serverUrl http://offline.example/", "call GUIScreenRace SelectPrevious", "wait 6");
        Assert.True(race.noConnection.enabled);
        Assert.False(race.emptyLeaderboard.enabled);
        fresh.Stop();
    }

    [Fact]
    public void PauseStopsTimeAndContinueRestartExitWork()
    {
        Play.Launch();
        ToTrack101();
        Play.Do("call GUIScreenRace SelectBeginRace", "wait 5", "hold Space 5", "call GUIScreenPause EnterPause");
        string shown = Gui.inGameView.raceTime.text;
        Play.Do("hold Space 10");
        // While paused, time scale is 0, so holding Space leaves the shown race time unchanged.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(shown, Gui.inGameView.raceTime.text);
        Play.Do("call GUIScreenPause SelectContinue", "wait 1");
        Assert.Equal(1f, Time.timeScale);
        // Continue restores time scale 1, and the car has booked the paused stretch, between 10
        // and 11 seconds.
        Assert.InRange(GameObject.Find("Car_HUMAN").GetComponent<CarBehavior>().totalPauseTime, 10f, 11f);

        // Escape pauses as well; Restart returns to the Begin view with time running, and Exit
        // returns to Demo mode on the track chooser.
        Play.Do("key Escape", "wait 1");
        Assert.True(GameManager.Instance.pauseManager.isPaused);
        Play.Do("call GUIScreenPause SelectRestart", "wait 5");
        Assert.Equal(GUIScreenRace.ViewMode.Begin, Gui.singleRaceView.viewMode);
        Assert.Equal(1f, Time.timeScale);
        Play.Do("call GUIScreenRace SelectBeginRace", "wait 5", "key Escape", "wait 1", "call GUIScreenPause SelectExit", "wait 5");
        Assert.Equal(GameManager.GameMode.Demo, GameManager.Instance.currentGameMode);
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(Gui.scrollerSelectTrack));
    }

    /// <summary>Experience at the start of a level: the needs of the levels below it added up.</summary>
    static int ExpFor(int level)
    {
        int exp = 0;
        // Sums the first level - 1 entries: level 1 gives 0, level 2 gives entry 0, level 3
        // entries 0 and 1.
        for (int i = 0; i < level - 1; i++) exp += (int)GameManager.Instance.expNeededPerLevel[i];
        return exp;
    }

    [Fact]
    public void ExperiencePastALevelGivesItsPrize()
    {
        Play.Launch();
        // One point short of level 2, so the race's experience crosses it.
        ObscuredPrefs.SetInt("user_exp", ExpFor(2) - 1);
        int spins = ObscuredPrefs.GetInt("slot_spins");
        ToTrack101();
        Race();
        Play.Do("wait 10");
        Assert.Equal(2, GameManager.Instance.GetPlayerLevel());
        Assert.Equal("2", Gui.singleRaceView.starLevel.text);
        Assert.Equal(spins + 3, ObscuredPrefs.GetInt("slot_spins"));   // levelValues line 1: slot,3

        // Past every level's threshold the player stays at the last level.
        ObscuredPrefs.SetInt("user_exp", ExpFor(GameManager.Instance.expNeededPerLevel.Count + 1));
        Assert.Equal(101, GameManager.Instance.GetPlayerLevel());   // levelValues has 101 lines
    }

    [Fact]
    public void EveryPrizeTypeOfTheLevelTableIsGiven()
    {
        Play.Launch();
        ToTrack101();
        // Levels whose prize (levelValues line level - 1) is energy 2, coin 700, unlock 5, cash 6, half 24, fuel 24, car 805.
        (int level, string key, int gain)[] prizes = { (3, "user_energy", 2), (4, "user_coins", 700), (5, "", 0), (9, "user_cash", 6), (13, "", 0), (17, "", 0), (22, "", 0) };
        foreach (var p in prizes)
        {
            int before = ObscuredPrefs.GetInt(p.key);
            // Each level's starting experience is written and LevelUp is called directly, one
            // level after another in the table's order.
            ObscuredPrefs.SetInt("user_exp", ExpFor(p.level));
            Play.Do("call GUIScreenRace LevelUp", "wait 8");
            Assert.Equal(before + p.gain, ObscuredPrefs.GetInt(p.key));
        }
        // Prizes without a counter are checked here: the car IDs must appear in the saved car list
        // and both timestamps must have been set.
        Assert.Contains("\"501\"", ObscuredPrefs.GetString("user_cars"));
        Assert.Contains("\"805\"", ObscuredPrefs.GetString("user_cars"));
        Assert.True(ObscuredPrefs.GetInt("fuel_halfTimeTimestamp") > 0 && ObscuredPrefs.GetInt("user_freePlayTimestamp") > 0);
    }

    [Fact]
    public void UnlockWithCashTwoPressesOrTheCashShop()
    {
        Play.Launch();
        ObscuredPrefs.SetInt("trk_101_stars", 1);
        ObscuredPrefs.SetInt("trk_110_stars", 1);
        ObscuredPrefs.SetInt("trk_210_stars", 1);
        ObscuredPrefs.SetInt("user_cash", 100);
        Play.Do("call GUIScrollerMainMenu SelectSingle", "wait 2", "call ITEMScenery SelectThis", "wait 2");
        Assert.Equal("70", Play.Get<GUIScrollerSelectTrack>().unlockBubbleCircuit.priceText.text);   // 90 - 10 for each starred track
        int cash = ObscuredPrefs.GetInt("user_cash");
        // Cash is checked only after the second press: exactly the shown 70 is taken and scenery
        // 100 is unlocked.
        Play.Do("call unlockBubbleCircuit PressThis", "wait 0.5", "call unlockBubbleCircuit PressThis", "wait 2");
        Assert.Equal(cash - 70, ObscuredPrefs.GetInt("user_cash"));
        Assert.Equal(1, ObscuredPrefs.GetInt("scn_100_unlocked"));

        Play.Do("call GUIScrollerSelectTrack GoBack", "wait 2");
        Assert.Equal("280", Gui.scrollerSelectScenery.unlockBubble.priceText.text);   // 380 - 90 (scenery 100) - 10 (track 210)
        ObscuredPrefs.SetInt("user_cash", 50);
        // With 50 cash against a price of 280 the unlock is refused: the flag stays 0 and the shop
        // opens.
        Play.Do("call unlockBubble PressThis", "wait 2");
        Assert.Equal(0, ObscuredPrefs.GetInt("scn_all_unlocked"));
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(Gui.shopView));
    }
}
