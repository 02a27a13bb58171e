/*
 * Shows the player's name, avatar, level progress, selected car and garage status, and a timer
 * fill for the latest challenge, with buttons that open other views. Refresh reads these from
 * GameManager, AvatarManager and obscured prefs on each FadeIn, while the timer is polled every
 * second from Awake on.
 */
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

public class GUIBarBottom : MonoBehaviour {
    [Header("Player group")]
    public UnityEngine.UI.Image playerTimer;
    public UnityEngine.UI.RawImage playerAvatar;
    public UnityEngine.UI.Image playerLevelBar;
    public UnityEngine.UI.Text playerLevel;
    public UnityEngine.UI.Text playerName;

    [Header("Garage group")]
    public UnityEngine.UI.Image garageBar;
    public UnityEngine.UI.Text garageText;

    [Header("Link group")]
    public GameObject linkButtonObject;
    public UnityEngine.UI.Button linkButton;

    [Header("Ladder group")]
    public GameObject ladderButtonObject;
    public UnityEngine.UI.Button ladderButton;

    private GameObject animationHandle;
    private GUIAnimator animator;

    #region STARTING METHODS
    private void Awake ()
    {
        // Assumes a child named "AnimationHandle" with a GUIAnimator; without it Awake throws.
        animationHandle = transform.FindChild("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent <GUIAnimator>();

        // Runs at once and every second after, even while the bar is hidden.
        InvokeRepeating("UpdateLastChallengeTime", 0.0f, 1f);
    }
    #endregion

    #region UPDATE INFORMATION
    public void Refresh ()
    {
        playerName.text = GameManager.Instance.GetPlayerUsername();
        // Passes this bar to the avatar manager; ReceiveAvatar sets whatever texture is handed
        // back.
        AvatarManager.Instance.GetPlayerAvatar(this);

        // The repair update runs 0.02 s later, so the fill read on the next line is the value from
        // before it.
        GameManager.Instance.guiElements.garageView.Invoke("UpdateRepairData", 0.02f);
        garageBar.fillAmount = GameManager.Instance.guiElements.garageView.totalStatusPercent;

        string carID = ObscuredPrefs.GetInt("user_selectedCar").ToString();
        // Matches the stored car number, as a string, against each car's ID; the last match wins
        // and no match leaves the text as it was.
        foreach(GameObject car in GameManager.Instance.availableCars) {
            if ((ObscuredString)carID == car.GetComponent<Car>().ID)
                garageText.text = car.GetComponent <Car>().title;
        }

        // The float cast avoids integer division: 250 of 1000 experience gives 0.25, and Clamp01
        // keeps the bar within 0 to 1.
        playerLevelBar.fillAmount = Mathf.Clamp01((float)GameManager.Instance.GetCurrentLevelExperience() / GameManager.Instance.GetExperienceNeeded());
        playerLevel.text = GameManager.Instance.GetPlayerLevel().ToString();
    }

    public void ReceiveAvatar (Texture2D avatar)
    {
        playerAvatar.texture = avatar;
    }

    private void UpdateLastChallengeTime ()
    {
        // The bar reads empty when the clock is not yet usable or the challenge list has no
        // children.
        if (!TimeManager.Instance.safeToAskTimestamp || GameManager.Instance.guiElements.challengeView.challengeList.transform.childCount == 0) {
            playerTimer.fillAmount = 0.0f;
            return;
        }
        
        float difference = (ObscuredPrefs.GetInt("user_lastChallangeExpire") - TimeManager.Instance.GetTimestamp());
        // Fill is the share of the duration still left: with duration 3600 and 900 to go, 1/3600 ×
        // 900 = 0.25; past expiry the negative value clamps to 0.
        float fill = Mathf.Clamp01((1.0f / ObscuredPrefs.GetInt("user_lastChallangeDuration")) * difference);

        playerTimer.fillAmount = fill;
    }
    #endregion

    #region TRANSITIONS
    public void FadeIn ()
    {
        Refresh();

        animationHandle.gameObject.SetActive(true);
        animator.DoFadeIn();
    }

    public void FadeOut ()
    {
        animator.DoFadeOut();
    }

    public void EnableLinkButton ()
    {
        // The ladder button fades out as the link button fades in; EnableLadderButton does the
        // reverse.
        ladderButtonObject.GetComponent<GUIAnimator>().DoFadeOut();

        linkButtonObject.GetComponent<GUIAnimator>().DoFadeIn();
        linkButton.gameObject.SetActive(true);
    }

    public void EnableLadderButton ()
    {
        linkButtonObject.GetComponent<GUIAnimator>().DoFadeOut();

        ladderButtonObject.GetComponent<GUIAnimator>().DoFadeIn();
        ladderButton.gameObject.SetActive(true);
    }
    #endregion

    #region BUTTON ACTIONS
    public void SelectUser ()
    {
        // Each button action plays the click event on the GameManager object, then opens its view.
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        GameManager.Instance.guiElements.userView.FadeIn();
    }

    public void SelectShop ()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        GameManager.Instance.guiElements.shopView.FadeIn(false);
    }

    public void SelectGarage ()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        GameManager.Instance.guiElements.garageView.FadeIn();
    }

    public void SelectFriends ()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        GameManager.Instance.guiElements.friendListView.FadeIn();
    }

    public void SelectLadder ()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        GameManager.Instance.guiElements.tournamentLadderView.FadeIn();
    }
    #endregion
}
