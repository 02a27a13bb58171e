/*
 * Plays through the challenge, friends and Facebook flows the way a player would. It uses Play.Do
 * scripts of GUI calls ("call Type Method"), field sets, held keys and waits in game seconds. It
 * then checks coins in ObscuredPrefs, the rows of the challenge list and which screen is open, a
 * screen counting as open when Play.Screen reports GUIAnimator.AnimStatus.IdleTarget. NewPlayer
 * followed by a second Play.Launch gives two players on separate saves, so one can send a direct
 * challenge to the other. One test returns to the first save through its GAME_DATA_PATH and
 * PlayerPrefs.Reload.
 */
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>Challenges, friends and the Facebook login (J16-J20). Every test bets its own type: the server
/// stand-in is shared by all the launches of a run, and an open challenge of a bet pairs with the next one.</summary>
public class ChallengeTests
{

    static string Text(string id) { return LanguageManager.Instance.GetLocalizedString(id); }

    static int Coins { get { return ObscuredPrefs.GetInt("user_coins"); } }

    /// <summary>
    /// Rows come in the list's child order; the tests treat index 0 as the newest, top row.
    /// </summary>
    static ENTRYChallenge[] Rows() { return Gui.challengeView.challengeList.GetComponentsInChildren<ENTRYChallenge>(); }

    /// <summary>Main menu to the challenge list, its first-visit tutorial closed.</summary>
    static void ToChallenges() { Play.Do("call GUIScrollerMainMenu SelectChallenge", "wait 2", "call GUIInfo Close", "wait 1"); }

    /// <summary>A new player on a new save (the main menu open) whose login id is returned.</summary>
    static string NewPlayer() { Play.Launch(); return ObscuredPrefs.GetString("user_idLogin"); }

    /// <summary>Throttle held until the round's time is in (the track is the server's pick: one lap or three), then
    /// the results hand over to the challenge detail.</summary>
    static void RaceToTheEnd()
    {
        // At most 40 tries of holding Space, so a race that never records a player time ends the
        // loop instead of hanging.
        for (int i = 0; i < 40 && (float)GameManager.Instance.currentLocalChallenge.timePlayer == 0; i++) Play.Do("hold Space 10");
        Play.Do("wait 15");
    }

    [Fact]
    public void BetChallengeFromTheMenuIsAddedAboveWaitingOnes()
    {
        string rival = NewPlayer();
        Play.Launch();
        // The second player sends a direct challenge to the first; the coroutine runs during the
        // waits that follow.
        BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_DirectChallenge(rival, 2, "0", 1));
        // The menu answers with the unavailable popup here, which has to be closed before
        // ToChallenges can enter the list.
        Play.Do("set GUIScreenChallenge firstInit false", "call GUIScrollerMainMenu SelectChallenge", "wait 1");
        Assert.Equal(Text("pr_chal_unavailable"), Gui.customPopup.mainText.text);
        Play.Do("call GUICustomizablePopup Close");
        ToChallenges();
        Assert.Equal(ENTRYChallenge.ChallengeStatus.RequestWait, Rows().Single().challengeStatus);

        int coins = Coins;
        // One coin short of the 5M bet, so it cannot be paid and the shop opens instead; the real
        // balance is put back before the 50 bet.
        ObscuredPrefs.SetInt("user_coins", 4999999);
        Play.Do("call GUIScreenChallenge NewChallenge5M", "wait 1");
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(Gui.shopView));
        Play.Do("call GUIScreenShop GoBack", "wait 1");
        ObscuredPrefs.SetInt("user_coins", coins);
        Play.Do("call GUIScreenChallenge NewChallenge50", "wait 1");

        // The 50 bet costs 50 coins, and its row goes above the waiting one. The detail view opens
        // on the new row, searching for an opponent.
        Assert.Equal(coins - 50, Coins);
        Assert.Equal(2, Rows().Length);
        Assert.Equal(ENTRYChallenge.ChallengeStatus.Init, Rows()[0].challengeStatus);
        Assert.Same(Rows()[0], Gui.challengeDetailView.selectedChallengeEntry);
        Assert.Equal(Text("pr_chal_searchoppo"), Gui.challengeDetailView.challengeStatusText.text);
    }

    [Fact]
    public void ChallengeRoundIsRacedAmongObstaclesAndItsWinnerShown()
    {
        Play.Launch();
        // The first visit's tutorial pages: slid on by the page's button, then swiped back to the first.
        Play.Do("call GUIScrollerMainMenu SelectChallenge", "wait 2", "call INFO_TextImage PressForceSlide", "wait 1");
        GUISnapScroller pages = Play.Get<GUIInfo>().scroller;
        Assert.Equal(1, pages.currentIndex);
        // Scrolling back to the start must move the snap scroller's page to 0 after a second.
        pages.scroller.horizontalNormalizedPosition = 0f;
        Play.Do("wait 1");
        Assert.Equal(0, pages.currentIndex);
        Play.Do("call GUIInfo Close", "wait 1");
        Play.Do("call GUIScreenChallenge NewChallenge200", "wait 7");
        GUIScreenChallengeDetail detail = Gui.challengeDetailView;
        Assert.Equal(ENTRYChallenge.ChallengeStatus.InitTurnPlayer, detail.challengeStatus);
        // Round 1's track is kept, to check that the race loads the same track.
        string track = (string)((ChallengeRound)detail.challenge.rounds[0]).track;

        Play.Do("call GUIScreenChallengeDetail PressBubbleButton", "wait 5");
        Assert.Equal(GameManager.GameMode.Challenge, GameManager.Instance.currentGameMode);
        Assert.Equal(track, (string)GameManager.Instance.selectedTrack.trackID);
        Assert.NotNull(GameObject.Find("StartGrid").GetComponent<ObstaclesManager>());
        Assert.NotEmpty(Object.FindObjectsOfType(typeof(CarObstacle)));
        // The rival's ghost (red); the rival has not raced this round yet, so it has no data and leaves at the start.
        Assert.Equal(new Color(1f, 0f, 0f, 1f), GameObject.Find("Ghost").GetComponent<GhostBehavior>().mainColor);

        Play.Do("call GUIScreenRace SelectBeginRace", "wait 7");
        RaceToTheEnd();
        LocalChallengeData local = GameManager.Instance.currentLocalChallenge;
        Assert.True(local.timeOpponent > 0f);   // the server's stand-in opponent raced it after the player
        // The lower time wins, so the status text must match that comparison of the two times.
        Assert.Equal(Text(local.timePlayer < local.timeOpponent ? "pr_chal_youwonthis" : "pr_chal_youlostthis"), detail.challengeStatusText.text);
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(detail));
        // One finished round moves the challenge on to round 2.
        Assert.Equal(2, (int)Rows().Single().challenge.currentRound);
    }

    [Fact]
    public void AcceptingAReceivedChallengeTakesTheBet()
    {
        // The first player's data path is kept, since the second launch runs on another save.
        string me = NewPlayer(), save = System.Environment.GetEnvironmentVariable("GAME_DATA_PATH");
        Play.Launch();
        BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_DirectChallenge(me, 3, "0", 1));
        Play.Do("wait 1");
        // Restoring the path and reloading prefs before Relaunch brings the game back as the first
        // player, who now holds the received challenge.
        System.Environment.SetEnvironmentVariable("GAME_DATA_PATH", save);
        PlayerPrefs.Reload();
        Play.Relaunch();
        Play.Do("call GUIIntro SelectPlay", "wait 2");
        ToChallenges();
        Challenge received = Rows().Single().challenge;
        int coins = Coins;

        Play.Do("call ENTRYChallenge PressThis", "wait 1");
        Assert.Equal(ENTRYChallenge.ChallengeStatus.RequestReceived, Gui.challengeDetailView.challengeStatus);
        Play.Do("call GUIScreenChallengeDetail PressBubbleButton", "wait 5");
        // Accepting costs this bet 1000 coins and starts its first round on the track the
        // challenge was sent with.
        Assert.Equal(coins - 1000, Coins);
        Assert.Equal((string)((ChallengeRound)received.rounds[0]).track, (string)GameManager.Instance.selectedTrack.trackID);
        Assert.Equal(GameManager.GameMode.Challenge, GameManager.Instance.currentGameMode);
    }

    [Fact]
    public void RetiringFromTheRaceThenRematchClosesTheOldChallenge()
    {
        // Retired before any opponent joined: the stand-in opponent takes the win and the rematch.
        Play.Launch();
        // 10000 coins is exactly two 5K bets: the challenge takes 5000, retiring gives nothing
        // back, and the rematch takes the other 5000.
        ObscuredPrefs.SetInt("user_coins", 10000);
        ToChallenges();
        int coins = Coins;
        Play.Do("call GUIScreenChallenge NewChallenge5K", "wait 1", "call GUIScreenChallengeDetail PressBubbleButton", "wait 5");
        // Starts the race, holds the throttle briefly, pauses with Escape and chooses exit, which
        // asks whether to retire.
        Play.Do("call GUIScreenRace SelectBeginRace", "wait 7", "hold Space 3", "key Escape", "wait 1", "call GUIScreenPause SelectExit", "wait 1");
        Assert.Equal(Text("pr_chal_askretire"), Gui.customPopup.mainText.text);
        // The popup's left button confirms the retire, leaving the row as RetiredPlayer on the
        // challenge list.
        Play.Do("call leftButton onClick", "wait 6");
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(Gui.challengeView));
        Assert.Equal(ENTRYChallenge.ChallengeStatus.RetiredPlayer, Rows().Single().challengeStatus);

        string opponent = Rows().Single().challenge.opponent.id;
        // The rematch removes the old row, opens a new challenge to the same opponent that waits
        // for an answer, and counts one rematch in log_challengeRematch.
        Play.Do("call ENTRYChallenge PressThis", "wait 1", "call GUIScreenChallengeDetail Rematch", "wait 1");
        Assert.Empty(Rows());
        Assert.Equal(coins - 2 * 5000, Coins);
        Assert.Equal(1, ObscuredPrefs.GetInt("log_challengeRematch"));
        Assert.Equal(ENTRYChallenge.ChallengeStatus.RequestWait, Gui.challengeDetailView.challengeStatus);
        Assert.Equal(opponent, (string)Gui.challengeDetailView.challenge.opponent.id);
    }

    [Fact]
    public void FriendsShowTheNotAvailablePopup()
    {
        Play.Launch();
        Play.Do("call GUIBarBottom SelectFriends", "wait 1");
        Assert.Equal(Text("pr_friend_notavailable"), Gui.customPopup.mainText.text);
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(Gui.customPopup));
        // AddFriend from the challenge detail also answers with the popup; no friend is linked and
        // the friend list stays closed.
        Play.Do("call GUICustomizablePopup Close", "wait 1", "call GUIScreenChallengeDetail AddFriend", "wait 1");
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(Gui.customPopup));
        Assert.Empty(FriendsManager.Instance.linkedFriendsList);
        Assert.NotEqual(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(Gui.friendListView));
    }

    [Fact]
    public void FacebookLoginFromTheMenuBubbleSavesTheUser()
    {
        Play.Launch();
        int coins = Coins;
        // The connecting popup is checked after 0.2 s, while the login is still going; the
        // remaining checks come after 2 more seconds.
        Play.Do("call FacebookManager Login GUIScrollerMainMenu", "wait 0.2");
        Assert.Equal(Text("pr_login_connecting"), Gui.customPopup.mainText.text);
        Play.Do("wait 2");

        Assert.Equal("100000000000001", ObscuredPrefs.GetString("user_fbId"));
        Assert.Equal("Sam Rivers", ObscuredPrefs.GetString("user_fbFirstName") + " " + ObscuredPrefs.GetString("user_fbLastName"));
        Assert.Equal("30", ObscuredPrefs.GetString("user_loginType"));
        // The Facebook login grants 1000 coins on top of the balance held before it.
        Assert.Equal(coins + 1000, Coins);
        // Once the login ends, the menu's Facebook bubble is gone and the popup is closed.
        Assert.True(Gui.scrollerMainMenu.fbBubble == null);
        Assert.NotEqual(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(Gui.customPopup));
    }
}
