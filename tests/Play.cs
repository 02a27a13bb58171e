// Test helper: launches the game as the start does (its own boot scene builder and player loop), on a
// save of its own, and runs the start's commands.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public static class Play
{
    /// <summary>A new save; with the tutorial done the game boots to the intro over a demo track and
    /// the intro's button opens the main menu.</summary>
    public static void Launch(bool tutorialDone = true, [CallerFilePath] string here = "")
    {
        Directory.SetCurrentDirectory(Path.GetDirectoryName(Path.GetDirectoryName(here)));
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", Directory.CreateTempSubdirectory("game").FullName);
        PlayerPrefs.Reload();
        if (tutorialDone)
        {
            ObscuredPrefs.SetInt("user_beganNewGame", 1);
            ObscuredPrefs.SetInt("tutorial_firstTime", 1);
        }
        Relaunch();
        if (tutorialDone)
        {
            SlotPlayedToday();
            Do("call GUIIntro SelectPlay", "wait 2");
        }
    }

    /// <summary>Saves today, by the game's clock, as the slot's day, so that GO gives no daily spin.</summary>
    public static void SlotPlayedToday()
    {
        DateTime today = TimeManager.Instance.GetDateTime();
        ObscuredPrefs.SetString("slot_playDays", (today.Year * 365 + today.DayOfYear).ToString());
    }

    /// <summary>Starts the game again on the same save.</summary>
    public static void Relaunch()
    {
        Boot.Start();
        PlayerLoop.Run(12);
    }

    public static GameManager.GuiElements Gui { get { return GameManager.Instance.guiElements; } }

    /// <summary>Main menu, scenery 100, track 101: the track scene loads and the race view opens.</summary>
    public static void ToTrack101()
    {
        Do("call GUIScrollerMainMenu SelectSingle", "wait 2", "call 100 SelectThis", "wait 2", "call 101 SelectThis", "wait 5");
    }

    public static void Do(params string[] commands)
    {
        foreach (string c in commands) Program.Run(c.Split(' ', StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>Where a screen's fade stands: IdleTarget is open.</summary>
    public static GUIAnimator.AnimStatus Screen(Component screen)
    {
        return screen.transform.FindChild("AnimationHandle").GetComponent<GUIAnimator>().animStatus;
    }

    /// <summary>Runs the steps on a device whose numbers have a decimal comma (German).</summary>
    public static void CommaDecimals(Action steps)
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { steps(); }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    public static T Get<T>() where T : Component { return (T)Program.Find(typeof(T).Name).GetComponent(typeof(T)); }
}
