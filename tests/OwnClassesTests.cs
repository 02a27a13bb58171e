/*
 * Exercises three game classes directly: TimeManager's clock against play time, a GUIInfo dialog
 * built by hand, and ENTRYChallenge's status and priority rules. The first two need Play.Launch;
 * the challenge test builds plain objects and passes the current time in, so it touches no scene.
 */
using System.Collections;
using UnityEngine;
using Xunit;

public class OwnClassesTests
{
    [Fact]
    public void ClockFollowsTheServerTimeWithTheGame()
    {
        Play.Launch();
        Assert.True(TimeManager.Instance.safeToAskTimestamp);
        int before = TimeManager.Instance.GetTimestamp();

        Play.Do("wait 30");

        // Thirty seconds of play must move the timestamp by 29 to 31, allowing for rounding and
        // frame timing; the DateTime form must count the same seconds from the Unix epoch.
        Assert.InRange(TimeManager.Instance.GetTimestamp() - before, 29, 31);
        Assert.Equal(TimeManager.Instance.GetTimestamp(), (int)(TimeManager.Instance.GetDateTime() - new System.DateTime(1970, 1, 1)).TotalSeconds);
    }

    [Fact]
    public void InfoDialogShowsItsPagesAndRunsOnCompleteWhenClosed()
    {
        Play.Launch();
        GUIInfo info = GameManager.Instance.guiElements.infoView;
        bool completed = false;

        // Pages are queued before Init shows the dialog; Close must run the callback and clear the
        // pages.
        info.AddPageTextImage("one", "", null, "");
        info.AddPageTextImage("two", "", null, "ok");
        info.Init(GUIInfo.Character.Mechanic, () => completed = true);
        Play.Do("wait 1");
        Assert.Equal(2, info.scroller.group.childCount);
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(info));

        Play.Do("call GUIInfo Close", "wait 1");
        Assert.True(completed);
        Assert.Equal(0, info.scroller.group.childCount);
    }

    [Fact]
    public void ChallengeRowStatusFollowsTheChallenge()
    {
        Challenge c = new Challenge { challengeStatusCode = 1, userIsPlayerOne = false, expireDate = 2000, rounds = new ArrayList() };
        // Expiry is inclusive: at time 1000 the request is received, and at exactly 2000, the
        // expireDate, it already counts as expired.
        Assert.Equal(ENTRYChallenge.ChallengeStatus.RequestReceived, ENTRYChallenge.GetStatus(c, 1000, false));
        Assert.Equal(ENTRYChallenge.ChallengeStatus.ExpiredWait, ENTRYChallenge.GetStatus(c, 2000, false));

        c.challengeStatusCode = 4;
        // With status 4 and one tied round the win goes to the opponent; the user is player two
        // here, and player two is faster in the next two rounds, which makes it the player's win.
        c.rounds.Add(new ChallengeRound { timePlayer1 = 40f, timePlayer2 = 40f });
        Assert.Equal(ENTRYChallenge.ChallengeStatus.WonOpponent, ENTRYChallenge.GetStatus(c, 1000, false));
        c.rounds.Add(new ChallengeRound { timePlayer1 = 41f, timePlayer2 = 39f });
        c.rounds.Add(new ChallengeRound { timePlayer1 = 42f, timePlayer2 = 38f });
        Assert.Equal(ENTRYChallenge.ChallengeStatus.WonPlayer, ENTRYChallenge.GetStatus(c, 1000, false));

        c.challengeStatusCode = 0;
        c.currentRound = 1;
        c.opponent = new ChallengeOpponent { id = "7" };
        // Status 0 in round 1 with an opponent set is the opponent's turn, and the player's turn
        // has the lower priority number.
        Assert.Equal(ENTRYChallenge.ChallengeStatus.TurnOpponent, ENTRYChallenge.GetStatus(c, 1000, false));
        Assert.True(ENTRYChallenge.GetPriority(ENTRYChallenge.ChallengeStatus.TurnPlayer) < ENTRYChallenge.GetPriority(ENTRYChallenge.ChallengeStatus.TurnOpponent));
    }
}
