using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Class <c>GUIScreenFriendList</c> defines how the player friends list GUI screen works.
/// </summary>
public class GUIScreenFriendList : MonoBehaviour
{

    [Header("Interface")]
    public GameObject FBFriendsGroup;
    public GameObject FBConnectButton;
    public GameObject FBSendButton;
    public Transform connectedFriendsList;
    public Transform facebookFriendsList;

    [Header("Scroll items")]
    public ScrollRect fbScroller;
    public GameObject fbScrollbar;
    public ScrollRect linkScroller;
    public GameObject linkScrollbar;

    [Header("Entries")]
    public GameObject connectedFriend;
    public GameObject facebookFriend;

    [Header("Texts")]
    public Text textTitle;
    public Text textInvite;
    public Text textSend;

    [HideInInspector]
    public GameObject animationHandle;
    private GUIAnimator animator;
    public ArrayList ids = new ArrayList();

    /// <summary>
    /// This method initializes all necessary components before starting a scene.
    /// </summary>
    void Awake()
    {
        // The screen expects a child named "AnimationHandle"; without it this line throws and
        // every later call on animator fails.
        animationHandle = transform.FindChild("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent<GUIAnimator>();
    }

    /// <summary>
    /// This method starts a scene.
    /// </summary>
    void Start()
    {
        Localize();
    }

    /// <summary>
    /// This method localizes all text elements in the UI window.
    /// </summary>
    void Localize()
    {
        textTitle.text = LanguageManager.Instance.GetLocalizedString("friends").ToUpper();
        textInvite.text = LanguageManager.Instance.GetLocalizedString("pr_friend_invite").ToUpper();
        textSend.text = LanguageManager.Instance.GetLocalizedString("send").ToUpper();
    }

    /// <summary>
    ///  Fixed update function which is called a finite number of times per seconds. This is
    ///  from this update that this script handles beahavior update.
    /// </summary>
    void FixedUpdate()
    {
        // Skips the scroll checks while the window is closed, so hidden lists are not reconfigured
        // every physics step.
        if (!animator.gameObject.activeInHierarchy) return;

        // Up to four invitable friends fit without scrolling; from the fifth entry the scrollbar
        // appears and the list can be dragged vertically.
        if ((facebookFriendsList.childCount > 4f))
        {
            fbScrollbar.SetActive(true);
            fbScroller.movementType = ScrollRect.MovementType.Elastic;
            fbScroller.vertical = true;
        }
        else
        {
            fbScrollbar.SetActive(false);
            fbScroller.movementType = ScrollRect.MovementType.Clamped;
            fbScroller.vertical = false;
        }

        // The connected list fits five entries; a sixth turns on its scrollbar and vertical
        // elastic scrolling.
        if ((connectedFriendsList.childCount > 5f))
        {
            linkScrollbar.SetActive(true);
            linkScroller.movementType = ScrollRect.MovementType.Elastic;
            linkScroller.vertical = true;
        }
        else
        {
            linkScrollbar.SetActive(false);
            linkScroller.movementType = ScrollRect.MovementType.Clamped;
            linkScroller.vertical = false;
        }
    }

    /// <summary>
    /// This method is called every time the player logins to Facebook.
    /// </summary>
    public void FBLoggedIn()
    {
        // Order matters: the login state and invite selection are refreshed first, then old rows
        // are destroyed before new ones are added.
        CheckLogin();
        DeleteOldEntries();
        GenerateList();
    }

    /// <summary>
    /// This method checks if the player has logged in.
    /// </summary>
    private void CheckLogin()
    {
        // Selected ids from a previous session are dropped so no stale invite can be sent after
        // logging in again.
        ids.Clear();

        if (FacebookManager.Instance.IsLoggedIn())
        {
            FBFriendsGroup.SetActive(true);
            FBConnectButton.SetActive(false);

            FacebookManager.Instance.GetInvitableFriends();
        }
        else
        {
            FBFriendsGroup.SetActive(false);
            FBConnectButton.SetActive(true);
        }

        VerifyInviteSelection();
    }

    /// <summary>
    /// This method deletes the previously created player list.
    /// </summary>
    private void DeleteOldEntries()
    {
        // Destroy only takes effect at the end of the frame, so the old rows still count in
        // childCount until then.
        foreach (Transform row in connectedFriendsList.transform)
        {
            Destroy(row.gameObject);
        }

        foreach (Transform row in facebookFriendsList.transform)
        {
            Destroy(row.gameObject);
        }
    }

    /// <summary>
    /// This method generates the player list depending on the players facebook connected friend
    /// and playing friends. This list is mandatory because when a challenge is not ended yet
    /// we need both lists.
    /// </summary>
    private void GenerateList()
    {
        ArrayList allFriends;
        // The linked list is cloned so that appending playing friends below does not change the
        // list held by FriendsManager.
        allFriends = (ArrayList)FriendsManager.Instance.linkedFriendsList.Clone();
        foreach (Hashtable friend in FriendsManager.Instance.playingFriendsList)
        {
            allFriends.Add(friend.Clone());
        }

        foreach (Hashtable friend in allFriends)
        {
            GameObject row = Instantiate(connectedFriend);

            // Rows are parented through the global friend list view rather than the local field,
            // so both must point at the same transform.
            row.transform.SetParent(GameManager.Instance.guiElements.friendListView.connectedFriendsList);
            row.transform.localScale = Vector3.one;

            ENTRYConnectedFriend friendRow = row.GetComponent<ENTRYConnectedFriend>();
            friendRow.username = (string)friend["username"];
            friendRow.location = (string)friend["location"];
            friendRow.userID = (string)friend["userID"];
            friendRow.fbID = (string)friend["fbID"];
            friendRow.level = (string)friend["level"];

            // Any type other than "linked", including a missing one, is shown as a playing friend.
            if ((string)friend["type"] == "linked")
            {
                friendRow.type = ENTRYConnectedFriend.Type.linked;
            }
            else
            {
                friendRow.type = ENTRYConnectedFriend.Type.playing;
            }

            friendRow.Refresh();
        }
    }

    /// <summary>
    /// This method shares an invite to other facebook friends.
    /// </summary>
    public void SendInvites()
    {
        // Sends the ids gathered by the last VerifyInviteSelection call; an empty selection sends
        // an empty array.
        FacebookManager.Instance.SendRequest((string[])ids.ToArray(typeof(string)));
    }

    /// <summary>
    /// This method checks all selectable invites for the players to send.
    /// </summary>
    public void VerifyInviteSelection()
    {
        // Rebuilt from scratch on each call, so ids always mirrors the rows that are currently
        // ticked.
        ids = new ArrayList();
        foreach (Transform row in facebookFriendsList)
        {
            ENTRYFacebookFriend friendRow = row.GetComponent<ENTRYFacebookFriend>();
            if (friendRow.selected) ids.Add(friendRow.fbID);
        }

        // The send button only shows while at least one friend is selected.
        if (ids.Count > 0)
        {
            FBSendButton.SetActive(true);
        }
        else
        {
            FBSendButton.SetActive(false);
        }
    }

    /// <summary>
    /// This method displays a GUI popup to notify the player if the request dialog has been sent.
    /// </summary>
    public void SentRematchRequest()
    {
        // Ignored while the window is still animating, so a popup is never opened over a half-open
        // screen.
        if (animator.animStatus != GUIAnimator.AnimStatus.IdleTarget) return;

        GameManager.Instance.guiElements.customPopup.Init(delegate
        {
            GameManager.Instance.guiElements.customPopup.FadeOut();
        },
        LanguageManager.Instance.GetLocalizedString("ok"),
        LanguageManager.Instance.GetLocalizedString("pr_friend_request_sent"),
        false);
    }

    /// <summary>
    /// This method fades in the GUI window.
    /// </summary>
    public void FadeIn()
    {
        // This screen is not opened here; a "not available" popup is shown in its place.
        GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_friend_notavailable"), true);
    }

    /// <summary>
    /// This method fades out the GUI window.
    /// </summary>
    public void FadeOut()
    {
        GameManager.Instance.guiElements.effectsBGWindow.FadeOut();

        // Reopens the page this screen was entered from and returns its carousel to the saved
        // position.
        GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeIn", SendMessageOptions.DontRequireReceiver);
        GameManager.Instance.guiElements.lastOpenedPage.SendMessage("SetScrollerPosition", (int)GameManager.Instance.guiElements.lastScrollerPosition, SendMessageOptions.DontRequireReceiver);
        animator.DoFadeOut();
    }

    /// <summary>
    /// Update function which is called every frame. This is
    /// from this update that this script handles the behavior update.
    /// </summary>
    void Update()
    {
	    // The back key only acts once the window has finished opening, and never while the input
	    // blocker is up.
	    if (animator.gameObject.activeInHierarchy && animator.animStatus == GUIAnimator.AnimStatus.IdleTarget) {
		    if (Input.GetKeyDown(KeyCode.Escape)) {
                if (!GameManager.Instance.guiElements.inputBlocker.activeSelf)
                {
                    FadeOut();
                }
            }
        }
    }
}
