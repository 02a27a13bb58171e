using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>BackendManager's round trips with the game server's stand-in (issue 4), called as the game calls them.
/// Each test has a server of its own: the scores sent here must not show in the other tests' boards.</summary>
public class BackendTests : System.IDisposable
{
    /// <summary>
    /// xUnit makes a new instance of the class for every test, so this initializer gives each test
    /// a freshly started server.
    /// </summary>
    readonly GameServer.Server server = GameServer.Server.Start();
    /// <summary>
    /// Field initializers run before the constructor body, so this holds the URL in use before it
    /// is replaced, for Dispose to restore.
    /// </summary>
    readonly string shared = Boot.ServerUrl;

    public BackendTests() { Boot.ServerUrl = server.Url; }

    public void Dispose()
    {
        Boot.ServerUrl = shared;
        server.Stop();
    }


    static BackendManager Backend { get { return BackendManager.Instance; } }

    static int Coins { get { return ObscuredPrefs.GetInt("user_coins"); } }

    /// <summary>Runs a server call as the game does (a coroutine of BackendManager) and the frames it takes.</summary>
    static void Run(IEnumerator call)
    {
        Backend.StartCoroutine(call);
        // Assertions that follow Run read the results at once, so each call has to complete within
        // this 0.1 s of game time.
        Play.Do("wait 0.1");
    }

    [Fact]
    public void StartUpLogsInAndKeepsTheServersData()
    {
        // Set before launch so that the start-up login sees a server version one above the game's.
        // That value is then stored in settings_netVersion and makes the challenge menu ask for an
        // update.
        server.NetVersion = GameManager.Instance.netVersion + 1;
        Play.Launch();

        Assert.Matches("^[0-9]+$", ObscuredPrefs.GetString("user_idLogin"));
        Assert.Equal(1, ObscuredPrefs.GetInt("user_lastLoginCompleted"));
        Assert.Equal(GameManager.Instance.netVersion + 1, ObscuredPrefs.GetInt("settings_netVersion"));
        Assert.Single(GameManager.Instance.tournamentList);
        var tour = (Tournament)GameManager.Instance.tournamentList[0];
        Assert.Equal(3, tour.tracks.Length);
        Assert.InRange(TimeManager.Instance.GetDateTime(), tour.startDate, tour.endDate);
        Assert.Equal(20, GameManager.Instance.weeklyPrizesList.Count);
        Assert.True(TimeManager.Instance.safeToAskTimestamp);
        // A newer network version on the server closes the online modes.
        Play.Do("call GUIScrollerMainMenu SelectChallenge", "wait 1");
        Assert.Equal(LanguageManager.Instance.GetLocalizedString("pr_chal_update"), Gui.customPopup.mainText.text);
    }

    [Fact]
    public void BestTimeSentHeadsTheTrackLeaderboard()
    {
        Play.Launch();
        // Raised to 1 first, so the next check proves that a successful send clears the flag for
        // track 101.
        ObscuredPrefs.SetInt("trk_101_update", 1);
        Run(Backend.NET_SendScore("101", 20.5f, "ghost"));
        Assert.Equal(0, ObscuredPrefs.GetInt("trk_101_update"));

        // On a device whose numbers have a decimal comma.
        Play.CommaDecimals(() => ToTrack101());
        GUIScreenRace race = Gui.singleRaceView;
        Assert.Equal("101", (string)GameManager.Instance.selectedTrack.trackID);
        Assert.Equal(GameManager.Instance.GetPlayerUsername(), race.firstName.text);
        Assert.Equal(GameManager.Instance.ConvertSecondsToTime(20.5f), race.firstTime.text);
        Assert.False(race.noConnection.enabled);
    }

    [Fact]
    public void ChallengeRoundsAgainstTheStandInOpponentEndInItsPrize()
    {
        Play.Launch();
        int coins = Coins;
        // The new challenge is charged at once: the checks show this bet costs 10000 coins and
        // leaves the row in Init.
        Run(Backend.NET_NewChallenge(5));
        ENTRYChallenge row = Gui.challengeView.challengeList.GetComponentsInChildren<ENTRYChallenge>().Single();
        Assert.Equal(coins - 10000, Coins);
        Assert.Equal(ENTRYChallenge.ChallengeStatus.Init, row.challengeStatus);

        LocalChallengeData local = GameManager.Instance.currentLocalChallenge;
        local.idChallenge = row.challenge.id;
        // Each pass sends a 40 s player time for rounds 1 to 3 of the challenge tied to the row,
        // and the opponent's reply must fall within 2 s of it.
        for (local.currentRound = 1; local.currentRound <= 3; local.currentRound++)
        {
            Run(Backend.NET_UpdateChallenge(40f, "", null));
            Assert.InRange((float)local.timeOpponent, 38f, 42f);
        }
        bool won = row.challengeStatus == ENTRYChallenge.ChallengeStatus.WonPlayer;
        Assert.True(won || row.challengeStatus == ENTRYChallenge.ChallengeStatus.WonOpponent);
        Assert.True(row.challenge.opponent.fake);
        // A win pays back twice the bet, 20000 coins, leaving the balance 10000 above where it
        // started; a loss leaves it 10000 below.
        Assert.Equal(coins - 10000 + (won ? 20000 : 0), Coins);
        Assert.Equal(won ? 1 : 0, ObscuredPrefs.GetInt("user_wonChallenges"));

        Run(Backend.NET_CloseChallenge(row.challenge.id, row));
        Run(Backend.NET_RefreshChallenges());
        Assert.Empty(Gui.challengeView.challengeList.GetComponentsInChildren<ENTRYChallenge>());
    }

    [Fact]
    public void TournamentScoresGoUpWithTheLoginAndComeBackInTheResults()
    {
        Play.Launch();
        var tour = (Tournament)GameManager.Instance.tournamentList[0];
        var week = new Hashtable();
        // Three of the tournament's tracks get numbers 1 to 3 and times 10.5, 11.5 and 12.5,
        // stored as strings.
        for (int i = 0; i < 3; i++) week[tour.tracks[i]] = new Hashtable { { "number", i + 1 }, { "time", (10 + i) + ".5" }, { "lastTime", "0" }, { "ghost", "g" + i } };
        ObscuredPrefs.SetString("tour_weekData", JSON.JsonEncode(week));
        ObscuredPrefs.SetInt("tour_lastWeekID", tour.id);
        ObscuredPrefs.SetInt("tour_lastDayID", TimeManager.Instance.GetDateTime().DayOfYear);
        ObscuredPrefs.SetFloat("tour_dayScore", 1e7f);

        Run(Backend.NET_Login(false, false));
        Run(Backend.NET_GetTournamentResults(true));
        Hashtable results = Gui.tournamentView.currentTournamentResults;
        // Compared as a boxed double, so the decoded results must hold this number as a double; an
        // int 1 would not be equal.
        Assert.Equal(1.0, results["day_position"]);
        Hashtable mine = ((ArrayList)results["week_leaderboard"]).Cast<Hashtable>().Single(e => (string)e["id"] == ObscuredPrefs.GetString("user_idLogin"));
        Assert.Equal(new[] { 10.5f, 11.5f, 12.5f }, new[] { 1, 2, 3 }.Select(n => float.Parse((string)mine["week_score_" + n], System.Globalization.CultureInfo.InvariantCulture)));
        // The custom field comes back compressed and URL-escaped; undoing both in turn must give
        // exactly the week data stored before the login.
        var custom = (Hashtable)JSON.JsonDecode(WWW.UnEscapeURL(GameManager.Instance.DecompressString((string)mine["custom"])));
        Assert.Equal(JSON.JsonEncode(week), custom["tour_weekData"]);
    }

    [Fact]
    public void AServerThatIsNotThereEndsInTheErrorPaths()
    {
        Play.Launch();
        string id = ObscuredPrefs.GetString("user_idLogin");
        int coins = Coins;
        // Binding to port 0 lets the system pick a free port. Stopping the listener straight after
        // leaves that port with nothing listening, so every call fails to connect.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Backend.serverUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();

        var clock = System.Diagnostics.Stopwatch.StartNew();
        Run(Backend.NET_GetLeaderboard("101", -1));
        Assert.True(Gui.singleRaceView.noConnection.enabled);
        Run(Backend.NET_Login(false, false));
        // After a failed login the busy flag must be cleared, no completed login recorded, and the
        // stored id left as it was.
        Assert.False(Backend.doingLogin);
        Assert.Equal(0, ObscuredPrefs.GetInt("user_lastLoginCompleted"));
        Assert.Equal(id, ObscuredPrefs.GetString("user_idLogin"));
        Run(Backend.NET_NewChallenge(1));
        Assert.Equal(LanguageManager.Instance.GetLocalizedString("pr_label_noconnection"), Gui.customPopup.mainText.text);
        // The failed new challenge must not take any coins, and the whole run of failures must end
        // within 5 s.
        Assert.Equal(coins, Coins);
        Assert.InRange(clock.Elapsed.TotalSeconds, 0, 5);
    }
}
