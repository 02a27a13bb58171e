/*
 * Drives the player's car on track 101 through the real game loop and checks what a race writes to
 * the save: fuel, coins, stars, best time, ghost and the result screen. Each test starts from
 * Play.Launch, reaches the race view with ToTrack101 and then feeds timed input through Play.Do,
 * so every assertion reads state only after the waits have passed.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;
using static Play;

public class RaceTests
{
    [Fact]
    public void SingleRaceRunsAlongTheSplineToAPlacedResultAndReleasingSpaceIsSlower()
    {
        Play.Launch();
        // Taken before the race so that rewards and fuel use are checked as differences.
        int coins = ObscuredPrefs.GetInt("user_coins"), fuel = ObscuredPrefs.GetInt("user_fuel");
        ToTrack101();
        // 25 seconds of throttle puts the car in the middle of its second lap.
        Play.Do("call GUIScreenRace SelectBeginRace", "hold Space 25");

        // Mid-race: the player's car moved by its rigidbody near the racing line, laps counted at the line.
        var spline = GameObject.Find("TrackSpline").GetComponent<Spline>();
        Transform car = GameObject.Find("Car_HUMAN").transform;
        Assert.Equal(4, GameObject.Find("StartGrid").GetComponent<RaceManager>().carScripts.Length);
        Assert.True(car.GetComponent<Rigidbody>().velocity.magnitude > 30);
        Assert.True(Vector3.Distance(car.position, spline.GetPositionOnSpline(spline.GetClosestPointParam(car.position, 3))) < 15);
        Assert.Equal("2", Gui.inGameView.currentLaps.text);
        // Starting the race takes exactly one unit of fuel.
        Assert.Equal(fuel - 1, ObscuredPrefs.GetInt("user_fuel"));

        // 65 more seconds, 90 in total, carry the car over the finish line.
        Play.Do("hold Space 65");
        int pos = GameManager.Instance.lastRacePos;
        float time = GameManager.Instance.lastRaceTime;
        GUIScreenRace race = Gui.singleRaceView;
        Assert.Equal(4, GameManager.Instance.finishGrid.Count);
        Assert.InRange(time, (float)GameManager.Instance.selectedTrack.minimumValidTime, 60f);
        Assert.Equal(time, ObscuredPrefs.GetFloat("trk_101_time"));
        Assert.NotEqual("", ObscuredPrefs.GetString("ghost_101"));
        Assert.Equal(0, ObscuredPrefs.GetInt("trk_101_update"));   // the score reached the server
        // The coin prize depends on the place: second place adds 200, fourth adds nothing.
        Assert.Equal(coins + new[] { 500, 200, 100, 0 }[pos - 1], ObscuredPrefs.GetInt("user_coins"));
        // Stars are 4 minus the place, never below 0, so first place gives 3.
        Assert.Equal(System.Math.Max(0, 4 - pos), ObscuredPrefs.GetInt("trk_101_stars"));
        Assert.True(ObscuredPrefs.GetInt("user_exp") > 0);
        Assert.Equal(GUIScreenRace.ViewMode.Finish, race.viewMode);
        // The player's row sits among its siblings at the index of its place.
        Assert.Equal(race.entryPlayer.transform, race.entryPlayer.transform.parent.GetChild(pos - 1));
        Assert.Equal(GameManager.Instance.ConvertSecondsToTime(time), race.entryPlayerTime.text);

        // Retry with Space held every other second: slower, still finished, the record kept.
        Play.Do("call GUIScreenRace SelectBeginRace");
        // 45 cycles of one second on and one second off.
        for (int i = 0; i < 45; i++) Play.Do("hold Space 1", "wait 1");
        Assert.True(GameManager.Instance.lastRaceTime > time + 10);
        Assert.Equal(time, ObscuredPrefs.GetFloat("trk_101_time"));
    }

    [Fact]
    public void WithoutFuelGoShowsTheFuelPageInsteadOfRacing()
    {
        Play.Launch();
        ObscuredPrefs.SetInt("user_fuel", 0);
        ToTrack101();
        Play.Do("call GUIScreenRace SelectBeginRace", "wait 1.5");
        Assert.NotNull(Gui.singleRaceView.pageManager.currentPage.GetComponent<PAGESingleFuelAd>());
        // Eight more seconds pass, and the car still may not drive.
        Play.Do("wait 8");
        Assert.False(GameObject.Find("Car_HUMAN").GetComponent<CarBehavior>().canDrive);
        Assert.Equal(0, ObscuredPrefs.GetInt("user_fuel"));

        // A camera zone asking for the angle the view already has, the car standing: the view stays.
        Play.Do("call ChaseCamera StartRotationTowards 0", "wait 1");
        Assert.Equal(0f, GameObject.Find("ChaseCamera").transform.localEulerAngles.y);
    }
}
