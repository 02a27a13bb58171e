/*
 * Covers the options screen, info pages, the back key, outside links, the save reset, the AI
 * simulation, debug keys, lighting switches and the scene-building editor tools, each test
 * starting from Play.Launch. Output captures what a batch of commands prints, so Debug.Log and
 * OpenURL lines can be searched. Screen states come from Play.Screen: in these tests a shown
 * screen reads IdleTarget and a closed one IdleOut. Several checks read scene objects only after
 * waits, because the game rebuilds them on the next frames.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;
using static Play;

public class OptionsTests
{

    /// <summary>What the commands print (Debug.Log, OpenURL).</summary>
    static string Output(params string[] commands)
    {
        // Console.Out is process-wide; the assembly disables test parallelization, so no other
        // test writes into this capture.
        TextWriter was = Console.Out;
        var printed = new StringWriter();
        Console.SetOut(printed);
        // The old writer is restored in finally, so a command that throws does not leave later
        // output going into this buffer.
        try { Play.Do(commands); }
        finally { Console.SetOut(was); }
        return printed.ToString();
    }

    [Fact]
    public void OptionsAreSavedLanguageRelocalizesAndQualityAppliesOnClose()
    {
        Play.Launch();
        Play.Do("call GUIBarTop SelectHome", "wait 1", "call GUIIntro SelectSettings", "wait 1");
        var options = Play.Get<GUIScreenOptions>();
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(options));

        Play.Do("call GUIScreenOptions SwitchBGM", "call GUIScreenOptions SwitchSFX", "call GUIScreenOptions SwitchLengthUnit",
            "call GUIScreenOptions SwitchGraphicsQuality");
        // One press of each switch turns music and sound to 0, miles to 1 and graphics quality to
        // 3, each saved at once.
        Assert.Equal(new[] { 0, 0, 1, 3 }, new[] { "settings_music", "settings_sound", "settings_miles", "settings_graphicQuality" }.Select(k => ObscuredPrefs.GetInt(k)));
        Assert.Equal("MILES", options.lengthText.text);

        Play.Do("call GUIScreenOptions SwitchLanguage", "call GUIScreenOptions SwitchLanguage", "call GUIScreenOptions SwitchLanguage", "call GUIScreenOptions SwitchLanguage");
        // After four presses of the language switch, the setting is Italian, and the switch's
        // label, its caption and the intro's settings button are all relocalized.
        Assert.Equal("it", ObscuredPrefs.GetString("settings_language"));
        Assert.Equal(new[] { "ITALIANO", "LINGUA", "IMPOSTAZIONI" }, new[] { options.languageText.text, options.textLanguage.text, Play.Get<GUIIntro>().textSettings.text });

        string links = Output("call GUIScreenOptions SelectPrivacyPolicy", "call GUIScreenOptions SelectContactUs");
        Assert.Contains("OpenURL: http://www.studio.example/privacy-policy", links);
        Assert.Contains("OpenURL: http://www.studio.example/contact-us/", links);

        // The new quality is saved by the switch but not applied: the level stays 2 until Close
        // applies 3 and sets vegetationMultiplier to 0.8.
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        Play.Do("call GUIScreenOptions Close", "wait 3");
        Assert.Equal(3, QualitySettings.GetQualityLevel());
        Assert.Equal(0.8f, GameManager.Instance.vegetationMultiplier);
        Assert.Equal(4, GameObject.Find("Elements_Cones").transform.childCount);   // placed anew at the new density
        Assert.Equal(GUIAnimator.AnimStatus.IdleOut, Play.Screen(options));
    }

    [Fact]
    public void InfoPagesSlideCloseAndReopenFromTheTopBar()
    {
        Play.Launch();
        Play.Do("call GUIScrollerMainMenu SelectSingle", "wait 2");
        var info = Play.Get<GUIInfo>();
        Assert.Equal(2, info.scroller.group.childCount);

        // PressForceSlide moves to the second page, index 1; PressButton there closes the dialog
        // and removes its pages, and the top bar rebuilds both.
        Play.Do("call INFO_TextImage PressForceSlide", "wait 1");
        Assert.Equal(1, info.scroller.currentIndex);
        Play.Do("call INFO_TextImage PressButton", "wait 1");
        Assert.Equal(GUIAnimator.AnimStatus.IdleOut, Play.Screen(info));
        Assert.Equal(0, info.scroller.group.childCount);

        Play.Do("call GUIBarTop SelectInfo", "wait 1");
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(info));
        Assert.Equal(2, info.scroller.group.childCount);
    }

    [Fact]
    public void EscapeGoesBackScreenByScreen()
    {
        Play.Launch();
        Play.Do("call GUIScrollerMainMenu SelectSingle", "wait 2", "call GUIInfo Close", "wait 1", "key Escape", "wait 1");
        // The first Escape hides the scenery chooser and shows the main menu; the second hides the
        // menu and shows the intro.
        Assert.Equal(GUIAnimator.AnimStatus.IdleOut, Play.Screen(Play.Get<GUIScrollerSelectScenery>()));
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(Gui.scrollerMainMenu));

        Play.Do("key Escape", "wait 1");
        Assert.Equal(GUIAnimator.AnimStatus.IdleOut, Play.Screen(Gui.scrollerMainMenu));
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(Gui.introView));

        // The back key closes as the close button does: a new quality is applied.
        Play.Do("call GUIIntro SelectSettings", "wait 1", "call GUIScreenOptions SwitchGraphicsQuality", "key Escape", "wait 3");
        Assert.Equal(GUIAnimator.AnimStatus.IdleOut, Play.Screen(Gui.optionsView));
        Assert.Equal(3, QualitySettings.GetQualityLevel());
    }

    [Fact]
    public void RateUsAndMoreGamesOpenTheirAddresses()
    {
        Play.Launch();
        // Lines are split on newline and trimmed at the end so a trailing carriage return cannot
        // spoil the prefix and exact matches.
        string[] lines = Output("call GUIScrollerMainMenu SelectRateUs", "call GUIScrollerMainMenu SelectMoreGames").Split('\n').Select(l => l.TrimEnd()).ToArray();
        Assert.Contains(lines, l => l.StartsWith("OpenURL: market://details?id="));
        Assert.Contains("OpenURL:", lines);
    }

    [Fact]
    public void ResetWipesTheSaveThenCrashes()
    {
        Play.Launch();
        Assert.True(PlayerPrefs.HasKey("user_idLogin"));
        string log = Output("call GUIBarBottom SelectUser", "wait 1", "call GUIScreenUser DoReset", "wait 0.5");
        // Prefs are reloaded before the checks so the keys are looked up again after the reset;
        // the login, IDFV and car list must all be gone.
        PlayerPrefs.Reload();
        Assert.False(PlayerPrefs.HasKey("user_idLogin") || PlayerPrefs.HasKey("IDFV") || PlayerPrefs.HasKey("user_cars"));
        Assert.Contains("NullReferenceException", log);
    }

    [Fact]
    public void SimulationRacesTheAIAndCollectsItsTimes()
    {
        Play.Launch();
        // Two AI cars are simulated, and after 45 seconds the first attempt must be recorded.
        Play.Do("set SimulationSystem cars 2", "call SimulationSystem StartSimulation", "wait 45");
        var sim = Play.Get<SimulationSystem>();
        Assert.Equal(GameManager.GameMode.Simulation, GameManager.Instance.currentGameMode);
        Assert.Equal(1, sim.attempt);
        // totalText is private, so it is read by reflection; if the field were renamed, GetField
        // would return null and the call would fail.
        string total = (string)typeof(SimulationSystem).GetField("totalText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sim);
        // The attempt number 1 must be followed by exactly three times, each a dash, a non-zero
        // leading digit and three decimals after a dot, e.g. 1-41.250-40.875-42.003.
        Assert.Matches(@"^1(-[1-9]\d*\.\d{3}){3}$", total);
    }

    [Fact]
    public void DebugKeysDamageAndRefreshAndTheLightingSwitches()
    {
        Play.Launch();
        Play.Do("call GUIScrollerMainMenu SelectSingle", "wait 2", "call GUIInfo Close", "wait 1", "call ITEMScenery SelectThis", "wait 2", "call ITEMTrack SelectThis", "wait 5");
        var race = Play.Get<GUIScreenRace>();
        Assert.Equal("100%", race.repairStatus.text);
        // Ten presses of F4 leave usage_grip at 10.0.
        Play.Do(Enumerable.Repeat("key F4", 10).ToArray());
        Assert.Equal(10.0, (double)GameManager.Instance.GetSelectedCar()["usage_grip"]);
        Play.Do("key F6", "wait 0.5");
        // F6 refreshes the race screen's repair status, which must equal the garage's total status
        // as a whole percent, e.g. 0.934 becomes 93%.
        Assert.Equal((Gui.garageView.totalStatusPercent * 100f).ToString("F0") + "%", race.repairStatus.text);
        Assert.NotEqual("100%", race.repairStatus.text);

        var lighting = GameObject.Find("LightingManager").GetComponent<LightingManager>();
        // Both enums are read as ints before switching so the wrap-around can be computed, e.g. 3
        // goes to 0.
        int time = (int)lighting.dayTime, season = (int)lighting.season;
        Play.Do("call GUISwitchLighting SwitchTime", "call GUISwitchLighting SwitchSeason");
        Assert.Equal((time + 1) % 4, (int)lighting.dayTime);     // both enums are in cycle order
        Assert.Equal((season + 1) % 4, (int)lighting.season);
        Assert.Equal("2", Play.Get<GUISwitchLighting>().seasonTitle.text);
    }

    [Fact]
    public void EditorToolsRunOnTheirCommandFlags()
    {
        Play.Launch();
        Transform cones = GameObject.Find("Elements_Cones").transform;
        Assert.Equal(3, cones.childCount);   // 6 lines thinned by the quality's 0.55
        Assert.Equal(new Vector3(34.055f, 0, -13.622f), cones.GetChild(0).localPosition);
        // clean removes every placed cone, and execute rebuilds the same count with the same first
        // position.
        Play.Do("set Elements_Cones clean true", "wait 0.1");
        Assert.Equal(0, cones.childCount);
        Play.CommaDecimals(() => Play.Do("set Elements_Cones execute true", "wait 0.1"));   // decimal commas: the file's dots still read
        Assert.Equal(3, cones.childCount);
        Assert.Equal(new Vector3(34.055f, 0, -13.622f), cones.GetChild(0).localPosition);

        // Locators place a cone child at world (0, 0, 20), and the ground marker ends at height 0
        // to three decimals.
        Play.Do("set Elements_Locators execute true", "set Ground_Marker execute true", "wait 0.1");
        Transform locator = GameObject.Find("Elements_Locators").transform.GetChild(0);
        Assert.Equal("cone", locator.GetChild(0).name);
        Assert.Equal(new Vector3(0, 0, 20), locator.GetChild(0).position);
        Assert.Equal(0, GameObject.Find("Ground_Marker").transform.position.y, 3);

        GameObject pieces = GameObject.Find("Scenery_Combine");
        var big = new GameObject("Big");   // one mesh above the 24000-vertex limit makes a piece of its own
        big.transform.SetParent(pieces.transform);
        big.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new Vector3[24001] };
        // Combining runs on a background thread with a 10-second join, so a combine that never
        // returns fails the assert instead of blocking, and the stray thread cannot keep the
        // process alive.
        var combine = new System.Threading.Thread(() => Play.Do("call CombineChildren ExecuteCombine", "wait 0.1")) { IsBackground = true };
        combine.Start();
        Assert.True(combine.Join(10000));
        // Unity's == reports a destroyed object as null, so this checks that the original
        // Scenery_Combine object is gone.
        Assert.True(pieces == null);
        Transform racetrack = GameObject.Find("Racetrack").transform;
        // The remaining meshes combine into an 8-vertex Scenery_Combine under Racetrack, and the
        // oversized mesh becomes the last child, keeping all 24001 vertices.
        Assert.Equal(8, racetrack.FindChild("Scenery_Combine").GetComponent<MeshFilter>().mesh.vertexCount);
        Assert.Equal(24001, racetrack.GetChild(racetrack.childCount - 1).GetComponent<MeshFilter>().mesh.vertexCount);
    }
}
