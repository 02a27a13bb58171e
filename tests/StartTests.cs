using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstLaunchLoadsTheTutorialTrackWithTheIntroOpen()
    {
        Play.Launch(tutorialDone: false);

        Assert.Equal(GameManager.GameMode.Tutorial, GameManager.Instance.currentGameMode);
        Assert.Equal("101", (string)GameManager.Instance.selectedTrack.trackID);
        Assert.Equal(30, GameManager.Instance.availableTracks.Count);
        Assert.True(Play.Get<GUIIntro>().gameObject.activeInHierarchy);
    }

    [Fact]
    public void LaterLaunchReachesTheMainMenuAndKeepsTheSave()
    {
        Play.Launch();
        string id = ObscuredPrefs.GetString("user_idLogin");

        Assert.Equal(GameManager.GameMode.Demo, GameManager.Instance.currentGameMode);
        Assert.Equal(GUIAnimator.AnimStatus.IdleTarget, Play.Screen(GameManager.Instance.guiElements.scrollerMainMenu));

        Play.Relaunch();
        Assert.Equal(id, ObscuredPrefs.GetString("user_idLogin"));
    }
}
