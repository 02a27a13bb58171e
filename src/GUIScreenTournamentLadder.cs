/*
 * Runs a weekly tournament ladder screen whose behaviour turns on a 1800-second (15*60*2)
 * threshold of remaining time. FadeIn takes the current tournament and its remaining seconds from
 * the tournament view. It then starts a once-per-second countdown, plus either result refreshes
 * every 10 seconds or a single refresh with the fireworks coroutine. FillLeaderboardData maps up
 * to 20 ranked rows onto three podium entries and a list of instantiated entries, with dash
 * placeholders where rows are missing. When the countdown reaches zero it schedules CleanLadder
 * and GoBack, and GoBack uses the same threshold to choose which screen to restore.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Globalization;

public class GUIScreenTournamentLadder : MonoBehaviour
{
    [Header("Ladder entries")]
    public GUITournamentEntry[] entriesPodium;
    public Transform entriesList;
    public GameObject threeDots;
    public GameObject ladderEntry;

    [Header("Info groups")]
    public GameObject tournamentCurrentGroup;
    public GameObject tournamentResultGroup;
    public GameObject tournamentNextGroup;

    [Header("Info texts")]
    public Text currentTour;
    public Text currentTime;
    public Text resultTour;
    public Text resultTime;

    private GameObject animationHandle;
    private GUIAnimator animator;
    private int secondsLeft;
    private Tournament currentTournament;
    /// <summary>
    /// Total ranks shown: the first 3 go to entriesPodium and the remaining 17 are instantiated
    /// under entriesList.
    /// </summary>
    private int ladderLength = 20;

    void Awake()
    {
        animationHandle = transform.FindChild("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent<GUIAnimator>();
    }

    void Localize()
    {
        
    }

    public void FillLeaderboardData(Hashtable data)
    {
        // List rows are created only while entriesList is empty, so repeated fills reuse them;
        // CleanLadder destroys them so the next fill rebuilds 17.
        if (entriesList.childCount == 0)
        {
            for (int i = 0; i < ladderLength - 3; i++)
            {
                GameObject go = Instantiate(ladderEntry);
                go.transform.SetParent(entriesList);
                go.transform.localScale = Vector3.one;
            }
        }

        ArrayList weekleaderboard = (ArrayList)data["week_leaderboard"];
        
        for (int i = 0; i < ladderLength; i++)
        {
            string username = "-";
            string time = "-'--\"---";
            string level = "-";
            string prize = "-";
            Texture flag = BackendManager.Instance.GetFlag("unknown");
            GUITournamentEntry entryGUI = null;

            // Index mapping: ranks 0–2 use the podium array, and later ranks map to list child
            // i-3, so i=5 uses child 2.
            if (i < 3)
            {
                entryGUI = entriesPodium[i];
            }
            else
            {
                Transform t = entriesList.GetChild(i - 3);
                entryGUI = t.GetComponent<GUITournamentEntry>();
            }

            Hashtable entryData = null;

            // An index past the end of the leaderboard, or a non-Hashtable row, throws here and is
            // swallowed, so entryData stays null and the entry keeps its placeholders.
            try
            {
                entryData = (Hashtable)weekleaderboard[i];
            }
            catch
            {
                
            }
            
            if (entryData != null)
            {
                // Weekly time is the sum of three invariant-culture scores, so "61.5" + "60" +
                // "62.25" gives 183.75 seconds, which is then formatted.
                float secondsCount = float.Parse((string)entryData["week_score_1"], CultureInfo.InvariantCulture) + 
                    float.Parse((string)entryData["week_score_2"], CultureInfo.InvariantCulture) + 
                        float.Parse((string)entryData["week_score_3"], CultureInfo.InvariantCulture);
                time = GameManager.Instance.ConvertSecondsToTime(secondsCount);

                // The row whose id_fb matches the stored user id shows the local player's own
                // username instead of one built from the name fields.
                if ((string)entryData["id_fb"] == ObscuredPrefs.GetString("user_fbId"))
                {
                    username = GameManager.Instance.GetPlayerUsername();
                }
                else
                {
                    username = GameManager.Instance.GetUsername((string)entryData["fb_first_name"], (string)entryData["fb_last_name"], (string)entryData["id"]);
                }
                
                level = (string)entryData["level"];
                flag = BackendManager.Instance.GetFlag((string)entryData["fb_location"]);

                string uid = string.Empty;

                // A failed cast leaves uid empty and FbId unchanged, so no id is recorded in
                // usedFbIDs below.
                try
                {
                    uid = (string)entryData["id_fb"];
                    entryGUI.FbId = uid;
                }
                catch
                {

                }
                
                if (!string.IsNullOrEmpty(uid))
                {
                    BackendManager.Instance.usedFbIDs.Add(uid);
                }

                if ((string)entryData["id_fb"] == ObscuredPrefs.GetString("user_fbId"))
                {
                    AvatarManager.Instance.GetPlayerAvatar(entryGUI);
                }
                else
                {
                    AvatarManager.Instance.GetAvatarByID(uid, entryGUI);
                }
            }

            // Prizes are matched by rank index; ranks beyond weeklyPrizesList.Count keep "-".
            if (i < GameManager.Instance.weeklyPrizesList.Count)
            {
                prize = GameManager.Instance.weeklyPrizesList[i].ToString();
            }
            
            // Every one of the 20 entries is initialised each call, with its displayed rank being
            // i+1.
            entryGUI.Init(i + 1, username, time, level, prize, flag);
        }
    }

    /// <summary>
    /// Resets the ladder: list rows are destroyed, and the podium entries get ranks 1, 2, 3 with
    /// dashes, no flag and the generic avatar.
    /// </summary>
    public void CleanLadder()
    {
        foreach (Transform t in entriesList)
        {
            Destroy(t.gameObject);
        }

        int rank = 1;
        foreach (GUITournamentEntry podiumEntry in entriesPodium)
        {
            podiumEntry.Init(rank, "-", "-", "-", "-", null);
            podiumEntry.ReceiveAvatar(AvatarManager.Instance.genericAvatar);
            rank++;
        }
    }

    void UpdateTournamentData()
    {
        StartCoroutine(BackendManager.Instance.NET_GetTournamentResults(true));
    }

    void UpdateCurrentTourInfo()
    {
        // Above 1800 seconds the current-tour group shows the time left minus 1800, so secondsLeft
        // 5400 displays 3600 seconds remaining.
        if (secondsLeft > (15 * 60 * 2))
        {
            tournamentCurrentGroup.SetActive(true);
            tournamentResultGroup.SetActive(false);
            tournamentNextGroup.SetActive(false);

            currentTour.text = string.Format(LanguageManager.
                Instance.GetLocalizedString("pr_tour_week_1p"), currentTournament.id);
            currentTime.text = GameManager.Instance.ConvertSecondsToRemainingTime(secondsLeft - (15 * 60 * 2));
        }
        else
        {
            tournamentCurrentGroup.SetActive(false);
            tournamentResultGroup.SetActive(true);
            tournamentNextGroup.SetActive(true);

            // In the final 1800 seconds, the result and next-tour groups show the countdown to
            // zero.
            resultTour.text =
                string.Format(LanguageManager.
                Instance.GetLocalizedString("pr_tour_weekresult_1p"), GameManager.Instance.guiElements.tournamentView.currentTournament.id);
            resultTime.text =
                string.Format(LanguageManager.
                Instance.GetLocalizedString("pr_tour_nextin_1p"), GameManager.Instance.ConvertSecondsToRemainingTime(secondsLeft));

            // At zero the ticking stops and, one second later, the ladder is cleaned and the
            // screen closes.
            if (secondsLeft <= 0)
            {
                CancelInvoke("UpdateCurrentTourInfo");
                Invoke("CleanLadder", 1);
                Invoke("GoBack", 1);
            }
        }

        // Decrement happens after display and is clamped so secondsLeft never goes below 0.
        secondsLeft--;
        secondsLeft = (int)Mathf.Clamp(secondsLeft, 0f, Mathf.Infinity);
    }
    
    /// <summary>
    /// Re-requests avatars for every list and podium entry using the FbId stored during
    /// FillLeaderboardData.
    /// </summary>
    void UpdateAvatars()
    {
        foreach (Transform t in entriesList)
        {
            GUITournamentEntry entryGUI = t.GetComponent<GUITournamentEntry>();
            AvatarManager.Instance.GetAvatarByID(entryGUI.FbId, entryGUI);
        }

        foreach (GUITournamentEntry entryGUI in entriesPodium)
        {
            AvatarManager.Instance.GetAvatarByID(entryGUI.FbId, entryGUI);
        }
    }

    /// <summary>
    /// Waits one second and then only writes a log line.
    /// </summary>
    IEnumerator DoFireworks()
    {
        yield return new WaitForSeconds(1f);
        GameManager.Instance.Log("Firing fireworks. Yuppie!");
    }

    public void FadeIn()
    {
        currentTournament = GameManager.Instance.guiElements.tournamentView.currentTournament;

        GameManager.Instance.guiElements.topBar.FadeOut();
        GameManager.Instance.guiElements.bottomBar.FadeOut();
        GameManager.Instance.guiElements.effectsBGWindow.FadeIn();
        // DontRequireReceiver lets the previous page lack a FadeOut method without an error.
        GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeOut", SendMessageOptions.DontRequireReceiver);

        secondsLeft = (int)GameManager.Instance.guiElements.tournamentView.span.TotalSeconds;

        // With more than 1800 seconds left, results refresh every 10 seconds starting after 10;
        // otherwise they are fetched once and the fireworks coroutine runs.
        if (secondsLeft > (15 * 60 * 2))
        {
            InvokeRepeating("UpdateTournamentData", 10, 10);
        }
        else
        {
            UpdateTournamentData();
            StartCoroutine("DoFireworks");
        }

        // The first tick runs immediately so the info texts are filled before the fade-in
        // animation shows them.
        InvokeRepeating("UpdateCurrentTourInfo", 0, 1);
        
        animationHandle.SetActive(true);
        animator.DoFadeIn();
    }

    public void GoBack()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        // All repeating invokes are cancelled so countdown and refresh do not keep running after
        // the screen closes.
        CancelInvoke("UpdateTournamentData");
        CancelInvoke("UpdateCurrentTourInfo");
        CancelInvoke("UpdateNextTourInfo");

        // Near or at the end of the tournament it returns to the main menu scroller; otherwise it
        // reopens the page that was open before FadeIn.
        if (secondsLeft <= (15 * 60 * 2))
        {
            AkSoundEngine.PostEvent("environment_on", GameManager.Instance.gameObject);
            GameManager.Instance.guiElements.scrollerMainMenu.FadeIn(2);
            GameManager.Instance.guiElements.bottomBar.EnableLinkButton();
            GameManager.Instance.guiElements.effectsBGSolid.FadeOut();
        }
        else
        {
            GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeIn", SendMessageOptions.DontRequireReceiver);
        }

        GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
        FadeOut();
    }

    void FadeOut()
    {
        animator.DoFadeOut();
    }

    void Update()
    {
        // Escape closes the screen only while the animator is active and idle at its target, and
        // the input blocker is inactive, so it cannot interrupt a fade.
        if (animator.gameObject.activeInHierarchy &&
            animator.animStatus == GUIAnimator.AnimStatus.IdleTarget &&
            Input.GetKeyDown(KeyCode.Escape) &&
            !GameManager.Instance.guiElements.inputBlocker.activeSelf)
        {
            GoBack();
        }
    }
}
