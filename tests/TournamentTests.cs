using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

public class TournamentTests
{
    [Fact]
    public void EnterTournamentAndRaceATrack()
    {
        Play.Launch();
        Play.Do("call GUIScrollerMainMenu SelectTournament", "wait 2", "show GUIScreenTournament", "show GUIInfo", "show GUICustomPopup");
        Play.Do("call TourTrack_0 PressThis", "wait 4", "show GUIScreenRace");
        Play.Do("call GUIScreenRace SelectBeginRace", "wait 5", "hold Space 60", "wait 5", "show GUIScreenRace");
        System.Console.WriteLine("weekData " + ObscuredPrefs.GetString("tour_weekData") + " day " + ObscuredPrefs.GetFloat("tour_dayScore") + " exp " + ObscuredPrefs.GetInt("user_exp"));
    }
}
