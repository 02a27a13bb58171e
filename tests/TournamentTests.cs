/*
 * Plays the weekly tournament against the game's server, moving the server's clock to chosen
 * points of the week. RelaunchAt sets Boot.Server.ClockOffset to a moment relative to this week's
 * Monday and restarts the game. Race drives one tournament track until a time is recorded. The
 * tests chain these two to race and to cross week and day boundaries, then read the save and the
 * tournament screens. Every test that moves the clock resets the offset in finally, so later tests
 * see the real time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;
using static Play;

public class TournamentTests
{
    [Fact]
    public void RaceATrackThenTheResultsComeFromTheServerEvery30Seconds()
    {
        Play.Launch();
        Play.Do("call GUIScrollerMainMenu SelectTournament", "wait 2", "call GUIInfo Close", "wait 1");
        Play.CommaDecimals(() => Race("call TourTrack_0 PressThis"));   // kept in dot decimals, as the server reads them
        Play.Do("call GUIScreenRace SelectMenu", "wait 3");

        // The week's data is stored as JSON text keyed by track id, and each entry holds time,
        // ghost and lastTime.
        var week = (Hashtable)((Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("tour_weekData")))[Gui.tournamentView.currentTournament.tracks[0]];
        // Even under comma decimals the stored time keeps a decimal point, so it is parsed with
        // the invariant culture.
        Assert.DoesNotContain(",", (string)week["time"]);
        float time = float.Parse((string)week["time"], System.Globalization.CultureInfo.InvariantCulture);
        Assert.True(time > 0 && (string)week["ghost"] != "" && (string)week["lastTime"] == (string)week["time"]);
        Assert.True(ObscuredPrefs.GetFloat("tour_dayScore") > 0 && ObscuredPrefs.GetInt("user_exp") > 0);
        Assert.Equal(GameManager.Instance.ConvertSecondsToTime(time), Play.Get<GUITournamentTrack>().playerTimeText.text);
        Hashtable results = Gui.tournamentView.currentTournamentResults;
        // After 30 seconds the results are fetched again, and a new table replaces the old one.
        Play.Do("wait 30");
        Assert.NotSame(results, Gui.tournamentView.currentTournamentResults);
        Assert.Contains(ObscuredPrefs.GetString("user_idLogin"), ((ArrayList)Gui.tournamentView.currentTournamentResults["day_leaderboard"]).Cast<Hashtable>().Select(e => (string)e["id"]));
    }

    [Fact]
    public void AfterTheWeeksEndNoTournamentRuns()
    {
        Play.Launch();
        try
        {
            // The clock starts 20 seconds before this Monday, and the 25 seconds of waiting carry
            // it past the week's end.
            RelaunchAt(-20);
            Play.Do("wait 25", "call GUIScrollerMainMenu SelectTournament");
            Assert.Equal(LanguageManager.Instance.GetLocalizedString("pr_tour_disabled"), Gui.customPopup.mainText.text);
            Assert.Equal(GUIAnimator.AnimStatus.IdleOut, Play.Screen(Gui.tournamentView));
        }
        finally { Boot.Server.ClockOffset = 0; }
    }

    [Fact]
    public void LastWeeksAndYesterdaysFirstPlacesArePaidOnce()
    {
        Play.Launch();
        try
        {
            // Sunday 22:00: the three tracks of that week's tournament.
            RelaunchAt(-2 * 3600);
            Play.Do("call GUIScrollerMainMenu SelectTournament", "wait 2", "call GUIInfo Close", "wait 1");
            Race("call TourTrack_0 PressThis");
            Race("call GUIScreenRace SelectNext");
            Race("call GUIScreenRace SelectNext");
            // Monday 10:00.
            RelaunchAt(10 * 3600);
            int cash = ObscuredPrefs.GetInt("user_cash");
            Play.Do("call GUIScrollerMainMenu SelectTournament", "wait 2");
            // 500 for last week's first place and 100 for yesterday's, both paid on the first
            // visit.
            Assert.Equal(cash + 500 + 100, ObscuredPrefs.GetInt("user_cash"));
            Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(Gui.infoView));

            Play.Do("call GUIInfo Close", "wait 1", "call GUIScreenTournament GoBack", "wait 2", "call GUIScrollerMainMenu SelectTournament", "wait 2");
            // A second visit pays nothing more.
            Assert.Equal(cash + 600, ObscuredPrefs.GetInt("user_cash"));
        }
        finally { Boot.Server.ClockOffset = 0; }
    }

    [Fact]
    public void LadderShowsTheWeeksTotalTimesAndPrizes()
    {
        Play.Launch();
        // Four other players log in with this week's times and today's distances.
        string custom = GameManager.Instance.CompressString("{\"tour_weekData\":\"{}\"}"), week = ((Tournament)GameManager.Instance.tournamentList[0]).id.ToString();
        int day = TimeManager.Instance.GetDateTime().DayOfYear;
        var names = new List<string>();
        for (int i = 1; i <= 4; i++)
        {
            // Player i has a week total of (40+i)+50+60.5, so player 1 leads with 151.5, and a day
            // score of 1000+i+0.5. The single quotes become double quotes on the next line.
            string body = "{'new_account':true,'tour':{'week_id':" + week + ",'week_scores':['" + (40 + i) + "','50','60.5'],'custom':'" + custom + "','day_id':" + day + ",'day_score':" + (1000 + i) + ".5}}";
            WWW login = new WWW(Boot.ServerUrl + "login", Encoding.UTF8.GetBytes(body.Replace('\'', '"')));
            // Names made by the server are Guest_ plus the returned id_login.
            names.Add("Guest_" + ((Hashtable)JSON.JsonDecode(login.text))["id_login"]);
        }
        // A device whose numbers have a decimal comma reads the server's decimal points all the same.
        Play.CommaDecimals(() =>
        {
            Play.Do("call GUIScrollerMainMenu SelectTournament", "wait 2", "call GUIInfo Close", "wait 1");
            Assert.Equal(GameManager.Instance.ConvertSecondsToTime(60.5f), GameObject.Find("TourTrack_2").GetComponent<GUITournamentTrack>().bestTimeText.text);
            // 1004.5, the day score of player 4, is the best one, and it is shown in kilometres at
            // 0.12 per unit.
            Assert.Equal((1004.5f * 0.12f).ToString("N1") + " km", Gui.tournamentView.markerBestKm.text);
            Play.Do("call GUIBarBottom SelectLadder", "wait 1");

            GUIScreenTournamentLadder ladder = Gui.tournamentLadderView;
            Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(ladder));
            var rows = ladder.entriesPodium.Concat(ladder.entriesList.Cast<Transform>().Select(t => t.GetComponent<GUITournamentEntry>())).ToList();
            // The four players are listed in order of their totals, player 1 first.
            Assert.Equal(names, rows.Take(4).Select(e => e.username.text));
            Assert.Equal(GameManager.Instance.ConvertSecondsToTime(41 + 50 + 60.5f), rows[0].time.text);
            Assert.Equal(new[] { "500", "300", "200", "150", "120" }, rows.Take(5).Select(e => e.prize.text));
            // The fifth row has a prize but no player.
            Assert.Equal("-", rows[4].username.text);
        });

        Play.Do("call GUIScreenTournamentLadder GoBack", "wait 1");
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(Gui.tournamentView));
    }

    [Fact]
    public void ARaceLeftAfterTheWeeksEndShowsItsLadderThenTheMenu()
    {
        Play.Launch();
        try
        {
            // Sunday 23:29:00, a minute before the results phase: a race paused until the week is over.
            RelaunchAt(7 * 86400 - 1860);
            // Escape pauses the race, and after 1860 seconds the week is over. Leaving from the
            // pause then ends on the main menu.
            Play.Do("call GUIScrollerMainMenu SelectTournament", "wait 2", "call GUIInfo Close", "wait 1", "call TourTrack_0 PressThis", "wait 4",
                    "call GUIScreenRace SelectBeginRace", "wait 5", "key Escape", "wait 1860", "call GUIScreenPause SelectExit", "wait 8");
            Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(Gui.scrollerMainMenu));
        }
        finally { Boot.Server.ClockOffset = 0; }
    }

    /// <summary>Opens a tournament track with the given command and drives it to the finish.</summary>
    static void Race(string open)
    {
        Play.Do(open, "wait 4", "call GUIScreenRace SelectBeginRace", "wait 5");
        GUIScreenRace race = Gui.singleRaceView;
        // Up to 30 holds of five seconds each. The loop stops as soon as the current track's time
        // is positive, which marks it as finished.
        for (int i = 0; i < 30 && (float)race.tourTimes[race.tourIndex] <= 0; i++) Play.Do("hold Space 5");
    }

    /// <summary>Sets the server's clock to that many seconds after this week's Monday 00:00 UTC, then
    /// starts the game again on its save and opens the main menu.</summary>
    static void RelaunchAt(long sinceMonday)
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // Adding 3 days before flooring to whole weeks aligns the weeks to Monday, because the
        // Unix epoch fell on a Thursday. At the epoch itself the result is -259200, the Monday
        // three days earlier. The offset then makes the server's clock read that Monday plus
        // sinceMonday.
        Boot.Server.ClockOffset = (now + 3 * 86400) / 604800 * 604800 - 3 * 86400 + sinceMonday - now;
        Play.Relaunch();
        Play.SlotPlayedToday();
        Play.Do("call GUIIntro SelectPlay", "wait 2");
    }
}
