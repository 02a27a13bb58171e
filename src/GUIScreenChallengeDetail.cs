/*
 * Builds and animates a two-player challenge detail screen: the local player fills the left side,
 * the opponent the right, and challengeStatus plus viewMode decide which times, gaps, cups, round
 * dots, buttons and track bubble appear. FadeIn calls SetupChallengeAndInterface, which resets the
 * shared widgets first and then lets a status switch turn parts back on, calling SetupTimes and
 * SetupDots where round data exists. A fresh Init challenge runs MatchMakingSequence, which spins
 * an avatar roller, moves the status to a turn state and rebuilds. Race start, rematches and back
 * navigation go through GameManager, BackendManager and coin balances kept in ObscuredPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// challenge, challengeStatus and viewMode are public and are read afresh by each
/// SetupChallengeAndInterface call. A change to any of them shows only after the next rebuild,
/// which FadeIn, MatchMakingSequence and SentRematchRequest trigger.
/// </summary>
public class GUIScreenChallengeDetail : MonoBehaviour 
{
	[HideInInspector]
	public Challenge challenge;
	[HideInInspector]
	public ENTRYChallenge.ChallengeStatus challengeStatus =  ENTRYChallenge.ChallengeStatus.Init;
	[HideInInspector]
	public ViewMode viewMode;
	[HideInInspector]
	public ENTRYChallenge selectedChallengeEntry;
	[HideInInspector]
	public float prevScrollerPosition = 0f;
	
	[Header("Player 1 (left)")]
	public Text   P1_username;
	public Text   P1_totalTime;
	public Text   P1_timeLeft;
	public Text   P1_totalGap;
	public Text   P1_level;
	public Text   P1_bet;
	public Image  P1_betCrown;
	public Image  P1_timeBarFill;
	public RawImage P1_flag;
	public RawImage P1_avatar;
	
	public GameObject P1_cup;
	public GameObject P1_timeLeftObject;
	public GameObject P1_totalTimeObject;
	public GameObject P1_totalGapObject;
	
	[Header("Player 2 (right)")]
	public Text   P2_username;
	public Text   P2_totalTime;
	public Text   P2_timeLeft;
	public Text   P2_totalGap;
	public Text   P2_level;
	public Text   P2_bet;
	public Image  P2_betCrown;
	public Image  P2_timeBarFill;
	public RawImage P2_avatar;
	public RawImage P2_flag;
	public Texture2D P2_standardAvatar;

	public GameObject P2_timeLeftObject;
	public GameObject P2_cup;
	public GameObject P2_usernameContainer;
	public GameObject P2_levelStar;
	public GameObject P2_avatarQuestionMark;
	public GameObject P2_totalTimeObject;
	public GameObject P2_totalGapObject;

	[Header("Track Bubble")]
	public GUIItemPageManager pageManager;
	public Image bubbleBG;
	public Image bubbleFG;
	public Image bubbleShadow;
	public GameObject bubbleObject;

	[Header("Interface elements")]
	public Text challengeStatusText;
	public Text ribbonText;
	public GameObject avatarRoller;
	public GameObject fakeAvatar;
	public GameObject realAvatar;

	/// <summary>
	/// Round at index currentRound-1 of challenge.rounds, set at the start of each rebuild and read
	/// by SetupTimes and the track bubble section.
	/// </summary>
	ChallengeRound thisRound;
	/// <summary>
	/// Holds the 50 clones made in Awake. The fakeAvatar template is not in this list, so
	/// MatchMakingSequence retextures only the clones.
	/// </summary>
	List<RawImage> fakeAvatars = new List<RawImage>();
	/// <summary>
	/// Height of one avatar slot in UI units; the roller height and every roller offset are whole
	/// multiples of it.
	/// </summary>
	float avatarSize = 462.0f;
	float rollerY;
	/// <summary>
	/// Time.time when the roller spin began; SpinRoller measures its progress from here.
	/// </summary>
	float startTime;
	Vector3 VY;

	[Header("Dots")]
	public GameObject dotsGroup;
	public Sprite dotOff;
	public Sprite dotOn;
	public Sprite checkmarkWon;
	public Sprite checkmarkLose;
	
	[Header("Buttons")]
	public GameObject buttonLogin;
	public GameObject buttonRematch;
	public GameObject buttonLink;
	public Text rematchCostText;

	[Header("Texts")]
	public Text textRematch;

	[HideInInspector]
	public GameObject animationHandle;
	GUIAnimator animator;
	/// <summary>
	/// Runs once, before FadeIn is used. It caches the animator that later gates Escape and rematch
	/// handling, and fills the avatar roller.
	/// </summary>
	void Awake()
	{
		animationHandle = transform.FindChild("AnimationHandle").gameObject;
		animator = animationHandle.GetComponent<GUIAnimator>();

		// Each clone is parented to the roller with its scale reset to one so it matches the
		// template's size there.
		for (int i = 0; i<50; i++)
		{
			GameObject avatarObject = Instantiate(fakeAvatar);
			avatarObject.transform.SetParent(avatarRoller.transform);
			avatarObject.transform.localScale = Vector3.one;
			fakeAvatars.Add(avatarObject.GetComponent<RawImage>());
		}
		
		// Sizes the roller to hold every child one above another: with N children it becomes 462
		// wide and 462*N tall. The count includes the 50 clones plus whatever the roller already
		// held.
		avatarRoller.GetComponent<RectTransform>().sizeDelta = new Vector2(avatarSize,avatarSize*avatarRoller.transform.childCount);

		realAvatar.transform.SetAsFirstSibling();
		fakeAvatar.transform.SetAsLastSibling();
	}

	void Start()
	{
		Localize();
	}

	void Localize()
	{
		// Sets the rematch label once from LanguageManager; the other texts are localized each
		// time SetupChallengeAndInterface runs.
		textRematch.text = LanguageManager.Instance.GetLocalizedString("pr_chal_rematch");
	}

	/// <summary>
	/// Rebuilds the whole screen from challenge, challengeStatus and viewMode. Order matters:
	/// player info, link button, cups, timers, buttons and roller are reset first, the bet comes
	/// from the type, then the status switch re-enables only what that state needs. The bubble and
	/// Finish sections run last and override the switch. Each status change reaches the screen by
	/// calling this again.
	/// </summary>
	void SetupChallengeAndInterface()
	{
		#region REGULAR CHALLENGE
		try
		{
			// If rounds has no entry at currentRound-1, for example when currentRound is 0, the
			// exception is swallowed. thisRound then keeps its previous value, which is null
			// before any round was read.
			thisRound = (ChallengeRound)challenge.rounds[(int)challenge.currentRound-1];
		}
		catch
		{

		}
		
		challengeStatusText.text = string.Empty;
		
		// Cancels any cached update
		CancelInvoke("UpdateTime");

		// Load Player 1 Info (myself)
		P1_avatar.texture = GameManager.Instance.guiElements.bottomBar.playerAvatar.texture;
		// The local player's name and avatar are copied from the bottom bar, so they match
		// whatever that bar currently shows.
		P1_username.text = GameManager.Instance.guiElements.bottomBar.playerName.text;
		P1_level.text = GameManager.Instance.GetPlayerLevel().ToString();
		P1_flag.texture = BackendManager.Instance.GetPlayerFlag();
		
		// Load Player 2 info (opponent, if any)
		if (!string.IsNullOrEmpty(challenge.opponent.username) && challengeStatus !=  ENTRYChallenge.ChallengeStatus.Init)
		{
			P2_username.text = challenge.opponent.username;
			P2_level.text = challenge.opponent.level.ToString();
			P2_flag.texture = BackendManager.Instance.GetFlag(challenge.opponent.location);
			P2_avatarQuestionMark.SetActive(false);
		}
		else
		{
			P2_username.text = "-";
			P2_level.text = "-";
			P2_flag.texture = BackendManager.Instance.GetFlag("unknown");
			P2_avatarQuestionMark.SetActive(true);
		}
		
		// Unhide stats ("-" to hide them during initial matchmaking)
		P2_username.transform.parent.gameObject.SetActive(true);
		P2_flag.gameObject.SetActive(true);
		P2_levelStar.SetActive(true);
		P2_usernameContainer.SetActive(true);

		//reset
		buttonLink.SetActive(true);


		// The link button starts visible. It is hidden if the opponent id equals the userID of any
		// entry in either the linked or the playing friends list. Each id string is wrapped in
		// ObscuredString so it can be compared with the opponent's obscured id.
		foreach (Hashtable data in FriendsManager.Instance.linkedFriendsList)
		{
			string opponentID = (string)data["userID"];
			if ((ObscuredString)opponentID == challenge.opponent.id)
			{
				buttonLink.SetActive(false);
				break;
			}
		}
		foreach (Hashtable data in FriendsManager.Instance.playingFriendsList)
		{
			string opponentID = (string)data["userID"];
			if ((ObscuredString)opponentID == challenge.opponent.id)
			{
				buttonLink.SetActive(false);
				break;
			}
		}
		// Hide winner Cups
		P1_totalGapObject.SetActive(false);
		P2_totalGapObject.SetActive(false);
		P1_cup.SetActive(false);
		P2_cup.SetActive(false);
		
		// Reset timers
		P1_totalTime.text = "-'--\"---";
		P2_totalTime.text = "-'--\"---";
		P1_timeLeftObject.SetActive(false);
		P2_timeLeftObject.SetActive(false);

		// Common attributes
		bubbleObject.SetActive(true);
		dotsGroup.SetActive(true);
		
		// Hide all buttons. They will pop back as needed
		buttonRematch.SetActive(false);
		buttonLogin.SetActive(false);
		
		// Reset any animations made previously
		avatarRoller.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f,-(avatarSize*(avatarRoller.transform.childCount-1)));
		
		// challenge.type picks the crown tint and the bet label; a type outside 1 to 10 leaves
		// both as the previous rebuild set them. The label is then copied to the rematch cost and
		// to the opponent side, so both players show the same bet.
		switch((int)challenge.type)
		{
		case 1:
			P1_betCrown.color = GameManager.Instance.RGB(255, 255, 255);
			P1_bet.text = "50";
			break;
		case 2:
			P1_betCrown.color = GameManager.Instance.RGB(254, 197, 0);
			P1_bet.text = "200";
			break;
		case 3:
			P1_betCrown.color = GameManager.Instance.RGB(168, 255, 0);
			// Larger bets show a number plus the localized pr_label_k suffix in upper case.
			P1_bet.text = "1 " + LanguageManager.Instance.GetLocalizedString("pr_label_k").ToUpper();
			break;
		case 4:
			P1_betCrown.color = GameManager.Instance.RGB(0, 254, 120);
			P1_bet.text = "5 " + LanguageManager.Instance.GetLocalizedString("pr_label_k").ToUpper();
			break;
		case 5:
			P1_betCrown.color = GameManager.Instance.RGB(0, 188, 255);
			P1_bet.text = "10 " + LanguageManager.Instance.GetLocalizedString("pr_label_k").ToUpper();
			break;
		case 6:
			P1_betCrown.color = GameManager.Instance.RGB(168, 176, 255);
			P1_bet.text = "20 " + LanguageManager.Instance.GetLocalizedString("pr_label_k").ToUpper();
			break;
		case 7:
			P1_betCrown.color = GameManager.Instance.RGB(212, 32, 255);
			P1_bet.text = "100 " + LanguageManager.Instance.GetLocalizedString("pr_label_k").ToUpper();
			break;
		case 8:
			P1_betCrown.color = GameManager.Instance.RGB(252, 0, 113);
			P1_bet.text = "200 " + LanguageManager.Instance.GetLocalizedString("pr_label_k").ToUpper();
			break;
		case 9:
			P1_betCrown.color = GameManager.Instance.RGB(219, 0, 0);
			P1_bet.text = "1 " + LanguageManager.Instance.GetLocalizedString("pr_label_k").ToUpper();
			break;
		case 10:
			P1_betCrown.color = GameManager.Instance.RGB(25, 25, 25);
			P1_bet.text = "5 " + LanguageManager.Instance.GetLocalizedString("pr_label_k").ToUpper();
			break;
		}
		rematchCostText.text = P1_bet.text;
		P2_betCrown.color = P1_betCrown.color;
		P2_bet.text = P1_bet.text;
		
		// Depending on the status, load and set up interface elements accordingly
		switch(challengeStatus)
		{
		// INITIAL (NEED MATCHMAKING) --------------------------------------------------------
		case ENTRYChallenge.ChallengeStatus.Init:
			// Moves the roller to its start offset so MatchMakingSequence can spin it down from 0.
			avatarRoller.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f,0f);
			if (string.IsNullOrEmpty(challenge.opponent.id))
			{
				P2_avatarQuestionMark.SetActive(true);
			}
			bubbleObject.SetActive(false);
			buttonLink.SetActive(false);
			dotsGroup.SetActive(false);
			challengeStatusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_searchoppo");
			
			break;
		case ENTRYChallenge.ChallengeStatus.InitTurnPlayer:
			buttonLink.SetActive(false);
			P2_avatarQuestionMark.SetActive(true);
			SetupDots();
			// pr_chal_racexofy_2p is formatted with currentRound and rounds.Count; in round 2 of 3
			// its two placeholders receive 2 and 3.
			challengeStatusText.text = string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_racexofy_2p"),challenge.currentRound,challenge.rounds.Count) + " - " +LanguageManager.Instance.GetLocalizedString("pr_chal_youbegin");
			ribbonText.text = LanguageManager.Instance.GetLocalizedString("go").ToUpper();

			if (viewMode == ViewMode.Standard)
			{
				P1_timeLeftObject.SetActive(true);
				// Calls UpdateTime at once and then every second. The CancelInvoke before the
				// switch stops any earlier repetition, so repeated rebuilds never run two timers.
				InvokeRepeating("UpdateTime", 0f, 1f);
			}
			break;
		// Shows the recorded times and dots while the status text says an opponent is still being
		// searched; the bubble and link button stay hidden.
		case ENTRYChallenge.ChallengeStatus.InitTurnOpponent:
			bubbleObject.SetActive(false);
			buttonLink.SetActive(false);
			SetupTimes();
			SetupDots();
			challengeStatusText.text = string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_racexofy_2p"),challenge.currentRound,challenge.rounds.Count) + " - " + LanguageManager.Instance.GetLocalizedString("pr_chal_searchoppo");
			break;
			
			// FOR SPECIFIC CHALLENGES -----------------------------------------------------------
		case ENTRYChallenge.ChallengeStatus.RequestWait:
			bubbleObject.SetActive(false);
			dotsGroup.SetActive(false);
			challengeStatusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_waitanswer");
			break;
			// ********
		case ENTRYChallenge.ChallengeStatus.RequestReceived:
			// RequestReceived is the only request state that keeps the bubble visible. This lets
			// the bubble section fill it and lets PressBubbleButton charge the entry fee.
			dotsGroup.SetActive(false);
			challengeStatusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_startaccept");
			ribbonText.text = LanguageManager.Instance.GetLocalizedString("go").ToUpper();
			break;
			// ********
		case ENTRYChallenge.ChallengeStatus.RequestRefused:
			bubbleObject.SetActive(false);
			dotsGroup.SetActive(false);
			challengeStatusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_refused");
			ribbonText.text = string.Empty;
			break;
			
			// ONGOING CHALLENGE ------------------------------------------------------------------
		case ENTRYChallenge.ChallengeStatus.TurnPlayer:
			SetupTimes();
			SetupDots();
			challengeStatusText.text = string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_racexofy_2p"),challenge.currentRound,challenge.rounds.Count) + " - " +LanguageManager.Instance.GetLocalizedString("pr_chal_yourturn");
			ribbonText.text = LanguageManager.Instance.GetLocalizedString("go").ToUpper();
			if (viewMode == ViewMode.Standard)
			{
				P1_timeLeftObject.SetActive(true);
				InvokeRepeating("UpdateTime", 0f, 1f);
			}
			break;
		case ENTRYChallenge.ChallengeStatus.TurnOpponent:
			bubbleObject.SetActive(false);
			SetupTimes();
			SetupDots();
			challengeStatusText.text = string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_racexofy_2p"),challenge.currentRound,challenge.rounds.Count) + " - " + LanguageManager.Instance.GetLocalizedString("pr_chal_oppoturn");
			ribbonText.text = string.Empty;
			if (viewMode == ViewMode.Standard)
			{
				// On the opponent's turn the countdown appears under the right side instead.
				// UpdateTime writes both labels, so either side shows the current value.
				P2_timeLeftObject.SetActive(true);
				InvokeRepeating("UpdateTime", 0f, 1f);
			}
			break;
			
			// RESULTS ---------------------------------------------------------------------------
		case ENTRYChallenge.ChallengeStatus.WonPlayer:
			// Result states hide the bubble and show a cup on the winner's side. Only the won,
			// lost and retired states offer a rematch; the expired results do not.
			bubbleObject.SetActive(false);
			P1_cup.gameObject.SetActive(true);
			buttonRematch.SetActive(true);
			SetupTimes();
			SetupDots();
			challengeStatusText.text = LanguageManager.Instance.GetLocalizedString("you_won");
			break;
		case ENTRYChallenge.ChallengeStatus.WonOpponent:
			bubbleObject.SetActive(false);
			P2_cup.gameObject.SetActive(true);
			buttonRematch.SetActive(true);
			SetupTimes();
			SetupDots();
			challengeStatusText.text = LanguageManager.Instance.GetLocalizedString("you_lost");
			break; 
			
			// PLAYER RETIRED (Can only happen on last race)
		case ENTRYChallenge.ChallengeStatus.RetiredPlayer:
			bubbleObject.SetActive(false);
			P2_cup.gameObject.SetActive(true);
			buttonRematch.SetActive(true);
			SetupTimes();
			SetupDots();
			challengeStatusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_youretiredlost");
			break;
			
			// OPPONENT RETIRED (Can only happen on last race)
		case ENTRYChallenge.ChallengeStatus.RetiredOpponent:
			bubbleObject.SetActive(false);
			P1_cup.gameObject.SetActive(true);
			buttonRematch.SetActive(true);
			SetupTimes();
			SetupDots();
			challengeStatusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_oppoleftwon");
			break;
			
			// SPECIAL ------------------------------------------------------------------
		case ENTRYChallenge.ChallengeStatus.ExpiredWait:
			// Time has run out but no result is known yet, so no cup or rematch button appears.
			bubbleObject.SetActive(false);
			SetupTimes();
			SetupDots();
			challengeStatusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_timeup") + " - "+LanguageManager.Instance.GetLocalizedString("pr_chal_waitingserver");
			break;
		case ENTRYChallenge.ChallengeStatus.ExpiredWonPlayer:
			bubbleObject.SetActive(false);
			P1_cup.gameObject.SetActive(true);
			SetupTimes();
			SetupDots();

			challengeStatusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_timeup") + " - "+LanguageManager.Instance.GetLocalizedString("you_won");
			break;
		case ENTRYChallenge.ChallengeStatus.ExpiredWonOpponent:
			bubbleObject.SetActive(false);
			P2_cup.gameObject.SetActive(true);
			SetupTimes();
			SetupDots();
			challengeStatusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_timeup") + " - "+LanguageManager.Instance.GetLocalizedString("you_lost");
			break;
		}
		#endregion
		
		#region TRACK BUBBLE

		// Setup track bubble interface, if necessary
		if (thisRound != null)
		{
			// The bubble is still active only for InitTurnPlayer, RequestReceived and TurnPlayer,
			// because every other case hid it. In those states, in Standard mode, the round is
			// copied into the shared local challenge and the track is resolved.
			if (bubbleObject.activeSelf && viewMode == ViewMode.Standard)
			{
				// Setup local info
				GameManager.Instance.currentLocalChallenge.idChallenge = challenge.id;
				// GameManager.Instance.currentLocalChallenge is shared state; the Finish section
				// below later reads timePlayer and timeOpponent from it.
				GameManager.Instance.currentLocalChallenge.currentRound = challenge.currentRound;
				GameManager.Instance.currentLocalChallenge.totalRounds = challenge.rounds.Count;
				GameManager.Instance.currentLocalChallenge.obstacle = challenge.obstacle;
				GameManager.Instance.currentLocalChallenge.type = challenge.type;
				
				// The opponent is whichever of player 1 and player 2 the local user is not, so its
				// id, time and ghost come from the other slot.
				if (challenge.userIsPlayerOne)
				{
					GameManager.Instance.currentLocalChallenge.idOpponent = challenge.idPlayer2;
					GameManager.Instance.currentLocalChallenge.timeOpponent = thisRound.timePlayer2;
					GameManager.Instance.currentLocalChallenge.ghostOpponent = (string)thisRound.ghostPlayer2;
				}
				else
				{
					GameManager.Instance.currentLocalChallenge.idOpponent = challenge.idPlayer1;
					GameManager.Instance.currentLocalChallenge.timeOpponent = thisRound.timePlayer1;
					GameManager.Instance.currentLocalChallenge.ghostOpponent = (string)thisRound.ghostPlayer1;
				}
				
				// Track info
				ITEMTrack foundTrack = null;
				// Picks the first available track whose trackID matches the round's track.
				string trackID = (string)thisRound.track;
				
				// Set up scene
				foreach (ITEMTrack track in GameManager.Instance.availableTracks)
				{
					if (track.trackID == (ObscuredString)trackID)
					{
						foundTrack = track;
						break;
					}
				}
				
				// Fill track info
				GameManager.Instance.selectedTrack = foundTrack;
				bubbleBG.color = GameManager.Instance.selectedTrack.backgroundColor;
				bubbleFG.color = GameManager.Instance.selectedTrack.foregroundColor;
				bubbleFG.sprite = GameManager.Instance.selectedTrack.foreground.sprite;
				bubbleShadow.sprite = GameManager.Instance.selectedTrack.shadow.sprite;
				
				// Loads Page_ChallengeMain into the bubble's page manager and shows the track's
				// trackSequential number on it.
				GameObject page = pageManager.LoadFirstPage("Page_ChallengeMain");
				PAGEChallengeMain thisPage = page.GetComponent<PAGEChallengeMain>();
				
				thisPage.trackNumber.text = GameManager.Instance.selectedTrack.trackSequential.ToString();
			}
		}

		// Runs after the status switch and overrides it. Buttons, dots and bubble are hidden, and
		// the result comes from currentLocalChallenge, not from thisRound.
		if(viewMode == ViewMode.Finish)
		{
			bubbleObject.SetActive(false);
			buttonLink.SetActive(false);
			buttonRematch.SetActive(false);
			buttonLogin.SetActive(false);
			dotsGroup.SetActive(false);
			
			// A timeOpponent of 0 or less means the opponent has no time yet, so only the local
			// time and a waiting message are shown.
			if (GameManager.Instance.currentLocalChallenge.timeOpponent > 0 )
			{
				// A tie falls to the lost branch with a zero gap. Example: timePlayer 58.2 against
				// timeOpponent 60.0 wins, and the left gap reads - plus ConvertSecondsToGap(1.8).
				if (GameManager.Instance.currentLocalChallenge.timePlayer < GameManager.Instance.currentLocalChallenge.timeOpponent)
				{
					challengeStatusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_youwonthis");
					P1_totalGapObject.SetActive(true);
					P1_totalGap.text = "-" + GameManager.Instance.ConvertSecondsToGap((float)GameManager.Instance.currentLocalChallenge.timeOpponent - (float)GameManager.Instance.currentLocalChallenge.timePlayer);
				}
				else
				{
					challengeStatusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_youlostthis");
					P2_totalGapObject.SetActive(true);
					P2_totalGap.text = "-" + GameManager.Instance.ConvertSecondsToGap((float)GameManager.Instance.currentLocalChallenge.timePlayer - (float)GameManager.Instance.currentLocalChallenge.timeOpponent);
				}
				
				P1_totalTime.text = GameManager.Instance.ConvertSecondsToTime(GameManager.Instance.currentLocalChallenge.timePlayer);
				P2_totalTime.text = GameManager.Instance.ConvertSecondsToTime(GameManager.Instance.currentLocalChallenge.timeOpponent);
			}
			else
			{
				challengeStatusText.text = LanguageManager.Instance.GetLocalizedString("pr_chal_waitoppo");
				P1_totalTime.text = GameManager.Instance.ConvertSecondsToTime(GameManager.Instance.currentLocalChallenge.timePlayer);
			}
		}
		#endregion
	}

	/// <summary>
	/// Fills the two total-time labels from thisRound, mapping player 1 and player 2 to left and
	/// right by userIsPlayerOne, then shows the faster side's lead. A time of 0 or less counts as
	/// not yet raced and leaves the placeholder. It reads thisRound without a null check, so it
	/// must run after the round lookup has succeeded.
	/// </summary>
	void SetupTimes()
	{
		// Setup times
		if (challenge.userIsPlayerOne)
		{
			// Setup player1 time
			if (thisRound.timePlayer1 > 0)
			{
				P1_totalTime.text = GameManager.Instance.ConvertSecondsToTime(thisRound.timePlayer1);
			}
			
			// Setup player2 time
			if (thisRound.timePlayer2 > 0)
			{
				P2_totalTime.text = GameManager.Instance.ConvertSecondsToTime(thisRound.timePlayer2);
			}
		}
		else
		{
			// Setup player2 (myself) time
			if (thisRound.timePlayer2 > 0)
			{
				P1_totalTime.text = GameManager.Instance.ConvertSecondsToTime(thisRound.timePlayer2);
			}
			
			// Setup player1 (opponent) time
			if (thisRound.timePlayer1 > 0)
			{
				P2_totalTime.text = GameManager.Instance.ConvertSecondsToTime(thisRound.timePlayer1);
			}
		}
		
		// Show RED gap text
		if (thisRound.timePlayer1 > 0 && thisRound.timePlayer2 > 0 && thisRound.timePlayer1 != thisRound.timePlayer2)
		{
			// The gap goes under the lower, winning time. Example: the user is player 1 with 62.5
			// and the opponent has 60.0; player 1 is slower, so the right side shows - plus
			// ConvertSecondsToGap(2.5). Equal times show no gap.
			if (challenge.userIsPlayerOne)
			{
				if (thisRound.timePlayer1 > thisRound.timePlayer2)
				{
					P2_totalGapObject.SetActive(true);
					P2_totalGap.text = "-" + GameManager.Instance.ConvertSecondsToGap(thisRound.timePlayer1 - thisRound.timePlayer2);
				}
				else
				{
					P1_totalGapObject.SetActive(true);
					P1_totalGap.text = "-" + GameManager.Instance.ConvertSecondsToGap(thisRound.timePlayer2 - thisRound.timePlayer1);
				}
			}
			else
			{
				if (thisRound.timePlayer2 > thisRound.timePlayer1)
				{
					P2_totalGapObject.SetActive(true);
					P2_totalGap.text = "-" + GameManager.Instance.ConvertSecondsToGap(thisRound.timePlayer2 - thisRound.timePlayer1);
				}
				else
				{
					P1_totalGapObject.SetActive(true);
					P1_totalGap.text = "-" + GameManager.Instance.ConvertSecondsToGap(thisRound.timePlayer1 - thisRound.timePlayer2);
				}
			}
		}
	}

	/// <summary>
	/// Sets up to seven round dots. Finished rounds get dotOff with a won or lost checkmark, the
	/// current round gets dotOn, later rounds dotOff, and dots past totalRounds are hidden. The
	/// group must have at least seven children, each with a child Image for the checkmark.
	/// </summary>
	void SetupDots()
	{
		// In finished states every round below totalRounds gets a checkmark, including the one at
		// currentRound-1 that would otherwise count as current.
		bool isChallengeFinished = false;
		if (challengeStatus == ENTRYChallenge.ChallengeStatus.WonPlayer ||
		    challengeStatus == ENTRYChallenge.ChallengeStatus.WonOpponent ||
		    challengeStatus == ENTRYChallenge.ChallengeStatus.ExpiredWonOpponent ||
		    challengeStatus == ENTRYChallenge.ChallengeStatus.ExpiredWonPlayer ||
		    challengeStatus == ENTRYChallenge.ChallengeStatus.RetiredPlayer ||
		    challengeStatus == ENTRYChallenge.ChallengeStatus.RetiredOpponent)
		{
			isChallengeFinished = true;
		}

		// Always start with every dot visible and no checkmark
		for (int i = 0; i<7; i++)
		{
			dotsGroup.transform.GetChild(i).gameObject.SetActive(true);
			dotsGroup.transform.GetChild(i).GetChild(0).GetComponent<Image>().color = new Color(1f,1f,1f,0f);
			
			// Example: totalRounds 3, currentRound 2, TurnPlayer: dot 0 gets a checkmark, dot 1 is
			// dotOn, dot 2 is dotOff and dots 3 to 6 are hidden. In WonPlayer with currentRound 3,
			// dots 0 to 2 all get checkmarks.
			if (i < challenge.currentRound-1 || (isChallengeFinished && i < challenge.totalRounds))
			{
				// In finished states rounds[i] is read for every i below totalRounds, so rounds
				// must then hold totalRounds entries.
				ChallengeRound round = (ChallengeRound)challenge.rounds[i];
				
				// Show done dots
				dotsGroup.transform.GetChild(i).GetComponent<Image>().sprite = dotOff;
				// The lost checkmark is the default. It switches to the won one only when the
				// user's time is strictly lower, so tied rounds show as lost.
				dotsGroup.transform.GetChild(i).GetChild(0).GetComponent<Image>().sprite = checkmarkLose;
				
				// Show checkmark
				dotsGroup.transform.GetChild(i).GetChild(0).GetComponent<Image>().color = Color.white;
				if (challenge.userIsPlayerOne)
				{
					if (round.timePlayer1 < round.timePlayer2)
					{
						// Own checkmark (green)
						dotsGroup.transform.GetChild(i).GetChild(0).GetComponent<Image>().sprite = checkmarkWon;
					}
				}
				else
				{
					if (round.timePlayer2 < round.timePlayer1)
					{
						// Own checkmark (green)
						dotsGroup.transform.GetChild(i).GetChild(0).GetComponent<Image>().sprite = checkmarkWon;
					}
				}
			}
			else if (i == challenge.currentRound-1)
			{
				// Set current dot for enabled players only
				if (isChallengeFinished)
				{
					// A finished state reaches this branch only when currentRound-1 is at or past
					// totalRounds, because lower indices took the branch above.
					dotsGroup.transform.GetChild(i).GetComponent<Image>().sprite = dotOff;
				}
				else
				{
					dotsGroup.transform.GetChild(i).GetComponent<Image>().sprite = dotOn;
				}
			}
			else if (i < challenge.totalRounds)
			{
				// Show "future" dots
				dotsGroup.transform.GetChild(i).GetComponent<Image>().sprite = dotOff;
			}
			else
			{
				// Inexistant dots (hide)
				dotsGroup.transform.GetChild(i).gameObject.SetActive(false);
			}

			// If this is a RetiredOpponent or RetiredPlayer challenges, hide dots still in state "future"
			if (challengeStatus == ENTRYChallenge.ChallengeStatus.RetiredOpponent ||
			    challengeStatus == ENTRYChallenge.ChallengeStatus.RetiredPlayer)
			{
				// Example: RetiredPlayer at currentRound 2 of 3: dot 0 keeps its checkmark, while
				// dots 1 and 2 keep dotOff but their checkmarks turn transparent.
				if (i >= challenge.currentRound-1)
				{
					dotsGroup.transform.GetChild(i).GetChild(0).GetComponent<Image>().color = new Color(1f,1f,1f,0f);
				}
			}
		}
	}

	/// <summary>
	/// Shows the time to expiry on both sides and shrinks both time bars. Remaining time is
	/// expireDate minus the current timestamp; the full span is expireDate minus updateDate. When
	/// the fraction reaches 0 the screen leaves through GoBack, whose FadeOut cancels this
	/// repetition.
	/// </summary>
	void UpdateTime()
	{
		float timeLeft = (int)challenge.expireDate - TimeManager.Instance.GetTimestamp();
		float totalTime = (int)challenge.expireDate - (int)challenge.updateDate;
		P1_timeLeft.text = GameManager.Instance.ConvertSecondsToRemainingTime(timeLeft);
		P2_timeLeft.text = P1_timeLeft.text;

		// Example: updateDate 400, expireDate 1000, now 700 gives timeLeft 300, totalTime 600 and
		// a fill of 0.5. Past expiry timeLeft is negative, and Clamp01 holds the fill at 0.
		float remainingFraction = Mathf.Clamp01((1f)/(totalTime)*(timeLeft));
		P1_timeBarFill.fillAmount = remainingFraction;
		P2_timeBarFill.fillAmount = remainingFraction;

		if (remainingFraction <= 0f)
		{
			GoBack();
		}
	}

	/// <summary>
	/// Timeline: block input, wait 0.5 s, texture the clones, wait 0.3 s, spin the roller with
	/// sound for 5 s, then switch to a turn status and rebuild. While the input blocker is active,
	/// Update ignores Escape, so the player can't leave mid-spin.
	/// </summary>
	IEnumerator MatchMakingSequence()
	{
		// Temporarily block inputs during matchmaking
		GameManager.Instance.guiElements.inputBlocker.SetActive(true);
		
		yield return new WaitForSeconds(0.5f);
		
		// Take note of the initial offset
		int startingRandomIndex = Random.Range(0,1000);
		
		// Pick 50 random avatars
		int i = 0;
		foreach(RawImage avatarImage in fakeAvatars)
		{
			// 20% chance of loading generic avatar
			if (Random.Range(0,5) != 0)
			{
				// The index walks forward from a random offset and wraps with Mathf.Repeat over
				// Length. Example: with 20 textures and offset 37, avatar 0 gets index 37 mod 20
				// = 17.
				avatarImage.texture = AvatarManager.Instance.fakeRollerAvatars[(int)Mathf.Repeat(startingRandomIndex+i,AvatarManager.Instance.fakeRollerAvatars.Length)];
			}
			else
			{
				// Random.Range(0,5) on ints yields 0 to 4, so one value in five, 0, lands here. i
				// still advances, which keeps the texture index tied to the clone's position.
				avatarImage.texture = AvatarManager.Instance.genericRollerAvatar;
			}
			i++;
		}
		
		yield return new WaitForSeconds(0.3f);
		
		startTime = Time.time;
		AkSoundEngine.PostEvent("roller_start", GameManager.Instance.gameObject);
		// SpinRoller runs at the physics step interval, Time.fixedDeltaTime, until the
		// CancelInvoke after the 5 s wait.
		InvokeRepeating("SpinRoller", 0f,Time.fixedDeltaTime);
		
		// Simulates the wait for finding an opponent
		yield return new WaitForSeconds(5f);
		
		// Stop roller
		AkSoundEngine.PostEvent("roller_stop", GameManager.Instance.gameObject);
		CancelInvoke("SpinRoller");
		
		// Setup status to pretend to be server-driven
		if (string.IsNullOrEmpty(challenge.opponent.id))
		{
			// With no opponent id the screen goes to InitTurnPlayer, otherwise to TurnPlayer.
			// Either way the rebuild below shows the player's turn and, in Standard mode, starts
			// the countdown.
			challengeStatus = ENTRYChallenge.ChallengeStatus.InitTurnPlayer;
		}
		else
		{
			challengeStatus = ENTRYChallenge.ChallengeStatus.TurnPlayer;
		}

		SetupChallengeAndInterface();

		// Input is unblocked only after the rebuild, so the new state is in place before the
		// player can act.
		GameManager.Instance.guiElements.inputBlocker.SetActive(false);
	}

	/// <summary>
	/// Progress t runs from 0 at startTime to 1 after 5 s, matching the wait in
	/// MatchMakingSequence. SmoothStep clamps t and eases the roller from 0 down to the parked
	/// offset that SetupChallengeAndInterface also uses.
	/// </summary>
	void SpinRoller()
	{
		float t = (Time.time - startTime) / 5f;
		rollerY = Mathf.SmoothStep(0,-(avatarSize*(avatarRoller.transform.childCount-1)),t);
		avatarRoller.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f,rollerY);

		// Setup audio parameter related to roller speed
		float roller_speed = Mathf.Abs(Mathf.Sin(t * (180) * Mathf.Deg2Rad));
		// roller_speed is the absolute sine of t times 180 degrees: 0 at the start, 1 at t 0.5 and
		// back to 0 at t 1, roughly following how fast the eased roller moves. At t 0.25 it is
		// about 0.71.
		AkSoundEngine.SetRTPCValue("roller_speed",roller_speed);
	}

	/// <summary>
	/// Sets the opponent's avatar texture; no other code in this class assigns P2_avatar.
	/// </summary>
	public void ReceiveAvatar(Texture2D avatar)
	{
		// Set other avatar
		P2_avatar.texture = avatar;
	}

	/// <summary>
	/// Only a RequestReceived challenge is charged here, from the user_coins balance in
	/// ObscuredPrefs; other statuses start the race without a charge. With too few coins the coin
	/// selection opens and the race does not start.
	/// </summary>
	public void PressBubbleButton()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		if (challengeStatus == ENTRYChallenge.ChallengeStatus.RequestReceived)
		{
			if (ObscuredPrefs.GetInt("user_coins") < BackendManager.Instance.GetChallengeValue(challenge.type))
			{
				GameManager.Instance.guiElements.topBar.SelectCoins();
				return;
			}
			else
			{
				// Charge for entry coins
				ObscuredPrefs.SetInt("user_coins",ObscuredPrefs.GetInt("user_coins")-BackendManager.Instance.GetChallengeValue(challenge.type));
				GameManager.Instance.guiElements.topBar.RefreshCoins();
			}
		}

		// Started by name, so it runs as a coroutine on this component.
		StartCoroutine("StartChallengeRace");
	}

	/// <summary>
	/// Stops the list's RefreshList repetition and switches the game mode to Challenge. It then
	/// fades the menus and this screen and waits for DoLoadLevel on the selected track before
	/// opening the race screen in its Begin view.
	/// </summary>
	public IEnumerator StartChallengeRace()
	{
		// Stop calling list update
		GameManager.Instance.guiElements.challengeView.CancelInvoke("RefreshList");

		// GameMode definition
		GameManager.Instance.currentGameMode = GameManager.GameMode.Challenge;
		
		AkSoundEngine.PostEvent("menu_end", GameManager.Instance.gameObject);
		AkSoundEngine.PostEvent("environment_on", GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.topBar.FadeOut();
		GameManager.Instance.guiElements.bottomBar.FadeOut();
		GameManager.Instance.guiElements.effectsCheckboard.FadeOut();
		GameManager.Instance.guiElements.effectsVignette.FadeOut();
		GameManager.Instance.guiElements.effectsBGSolid.FadeOut();
		
		FadeOut();
		
		// selectedTrack was set by the bubble section of SetupChallengeAndInterface. The race
		// screen opens only after the level load finishes.
		yield return StartCoroutine(GameManager.Instance.DoLoadLevel(GameManager.Instance.selectedTrack.trackID,false,true,true));
		GameManager.Instance.CloseLoadingScreen(true);

		GUIScreenRace singleRace = GameManager.Instance.guiElements.singleRaceView;

		// Setup view mode at InGame
		singleRace.viewMode = GUIScreenRace.ViewMode.Begin;
		
		// Open Single Race menu
		singleRace.FadeIn();
	}

	/// <summary>
	/// Shows a popup built from pr_friend_notavailable; it does not add the friend.
	/// </summary>
	public void AddFriend()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_friend_notavailable"),true);
	}

	/// <summary>
	/// Hides the link button and closes the popup. It then registers the opponent as a linked
	/// friend with a display name from GetUsername, plus the opponent's location, ids and level.
	/// </summary>
	void DoAddFriend()
	{
		buttonLink.SetActive(false);
		GameManager.Instance.guiElements.customPopup.FadeOut();

		string opponentUsername = GameManager.Instance.GetUsername(challenge.opponent.firstName,challenge.opponent.lastName,challenge.opponent.id);
		FriendsManager.Instance.AddLinkedFriend(opponentUsername,challenge.opponent.location,challenge.opponent.id.ToString(),challenge.opponent.idFB.ToString(),challenge.opponent.level.ToString());
	}

	/// <summary>
	/// Checks the balance against the challenge value but does not charge it; SentRematchRequest
	/// makes the charge. The direct challenge goes to the other player's id with idSystem, or "0"
	/// when that is null, and a popup then shows pr_chal_rematch_ask.
	/// </summary>
	public void Rematch()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		// Check for available funds/lives as needed
		int challengeValue = BackendManager.Instance.GetChallengeValue(challenge.type);
		
		if (ObscuredPrefs.GetInt("user_coins") < challengeValue)
		{
			GameManager.Instance.guiElements.topBar.SelectCoins();
			return;
		}

		if (challenge.userIsPlayerOne)
		{
			if (challenge.idSystem != null)
			{
				BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_DirectChallenge(challenge.idPlayer2.ToString(),challenge.type,challenge.idSystem.ToString(),challenge.opponent.level));
			}
			else
			{
				BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_DirectChallenge(challenge.idPlayer2.ToString(),challenge.type,"0",challenge.opponent.level));
			}
		}
		else
		{
			if (challenge.idSystem != null)
			{
				BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_DirectChallenge(challenge.idPlayer1.ToString(),challenge.type,challenge.idSystem.ToString(),challenge.opponent.level));
			}
			else
			{
				BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_DirectChallenge(challenge.idPlayer1.ToString(),challenge.type,"0",challenge.opponent.level));
			}
		}

		GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_chal_rematch_ask"),false);

		// Log number of rematches
		ObscuredPrefs.SetInt("log_challengeRematch",ObscuredPrefs.GetInt("log_challengeRematch")+1);
	}

	/// <summary>
	/// Ignored unless the screen's animation rests at its target. Order matters: the wait layout is
	/// built while challenge is still the old one, NET_CloseChallenge gets the old id, and only
	/// then is challenge replaced. The fee and the log therefore use the new challenge's type.
	/// </summary>
	public void SentRematchRequest(Challenge newChallenge)
	{
		if (animator.animStatus != GUIAnimator.AnimStatus.IdleTarget)
		{
			return;
		}

		// Setup status to pretend to be server-driven
		challengeStatus = ENTRYChallenge.ChallengeStatus.RequestWait;
		SetupChallengeAndInterface();

		GameManager.Instance.guiElements.customPopup.FadeOut();
		
		// Ends this challenge
		BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_CloseChallenge(challenge.id,selectedChallengeEntry));

		// Shows new challenge
		challenge = newChallenge;

		// Charge for entry coins
		int challengeValue = BackendManager.Instance.GetChallengeValue(challenge.type);
		// Rematch compared the balance with the value; here the value is subtracted and also added
		// to log_challengeBetAbs.
		ObscuredPrefs.SetInt("user_coins",ObscuredPrefs.GetInt("user_coins")-challengeValue);

		// Log coins used for entry
		ObscuredPrefs.SetInt("log_challengeBetAbs",ObscuredPrefs.GetInt("log_challengeBetAbs")+challengeValue);

		GameManager.Instance.guiElements.topBar.RefreshCoins();
	}

	/// <summary>
	/// Rebuilds the layout first, so the screen animates in already filled. It then saves the
	/// list's scroll position, takes over the top bar's back button and, in Init, starts the
	/// matchmaking sequence.
	/// </summary>
	public void FadeIn()
	{
		SetupChallengeAndInterface();
		
		// Store current scroll position
		prevScrollerPosition = GameManager.Instance.guiElements.challengeView.scroller.verticalNormalizedPosition;

		// Handlers
		GameManager.Instance.guiElements.lastOpenedPage = gameObject;
		
		GameManager.Instance.guiElements.topBar.FadeIn();
		GameManager.Instance.guiElements.bottomBar.FadeOut();
		GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
		GameManager.Instance.guiElements.topBar.EnableBackButton();

		GameManager.Instance.guiElements.topBar.EnableBackButton();
		// Clearing the listeners first keeps repeated FadeIn calls from stacking back handlers.
		// The button calls GoBack on the challengeDetailView held by guiElements.
		GameManager.Instance.guiElements.topBar.backButton.onClick.RemoveAllListeners();
		GameManager.Instance.guiElements.topBar.backButton.onClick.AddListener(delegate {GameManager.Instance.guiElements.challengeDetailView.GoBack();} );
		
		if (viewMode == ViewMode.Finish)
		{
			GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
			GameManager.Instance.guiElements.effectsVignette.FadeIn();
		}
		
		// Animation section

		animationHandle.SetActive(true);
		animator.DoFadeIn();

		// If this is a fresh matchmaking view, run matchmaking and roller animations
		if (challengeStatus == ENTRYChallenge.ChallengeStatus.Init)
		{
			// Coins are refreshed after 0.5 s, and the sequence runs by name as a coroutine on
			// this component.
			StartCoroutine("MatchMakingSequence");
			GameManager.Instance.guiElements.topBar.Invoke("RefreshCoins",0.5f);
		}
	}

	/// <summary>
	/// Cancels the countdown so it can't call GoBack after the screen has left, then animates out.
	/// The top bar fades only in Finish mode; in Standard mode GoBack fades it in just before this
	/// call.
	/// </summary>
	public void FadeOut()
	{
		// Don't disable topbar when in landing
		if (viewMode == ViewMode.Finish)
		{
			GameManager.Instance.guiElements.topBar.FadeOut();
		}
		
		CancelInvoke("UpdateTime");
		animator.DoFadeOut();
	}

	/// <summary>
	/// Standard mode returns straight to the challenge list. Finish mode clears the saved scroll
	/// position, fades the in-game view and loads a random racetrack through DoSelectMenu before
	/// the list reappears. UpdateTime also calls this on expiry, and Update calls it on Escape.
	/// </summary>
	public void GoBack()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		// Check if we are from challengeView or singleRace landing
		if (viewMode == ViewMode.Standard)
		{
			GameManager.Instance.guiElements.challengeView.FadeIn();
			GameManager.Instance.guiElements.topBar.FadeIn();
			GameManager.Instance.guiElements.bottomBar.FadeOut();
			FadeOut();
		}
		else if (viewMode == ViewMode.Finish)
		{
			// Disable this
			FadeOut();

			// Reset
			prevScrollerPosition = 0f;
			
			GameManager.Instance.guiElements.inGameView.FadeOut();
			StartCoroutine("DoSelectMenu");
		}
	}

	IEnumerator DoSelectMenu()
	{
		yield return StartCoroutine(GameManager.Instance.DoLoadLevel(GameManager.Instance.GetRandomRacetrack(),true,true,false));
		GameManager.Instance.CloseLoadingScreen(false);
		AkSoundEngine.PostEvent("menu_start", GameManager.Instance.gameObject);

		// viewMode is checked again after the load, so the list and effects appear only if it is
		// still Finish by then.
		if (viewMode == ViewMode.Finish)
		{
			GameManager.Instance.guiElements.topBar.FadeIn();
			GameManager.Instance.guiElements.challengeView.FadeIn();
			GameManager.Instance.guiElements.effectsVignette.FadeIn();
			GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
		}
	}

	/// <summary>
	/// Escape acts as the back button only while the screen is shown, its animation rests at its
	/// target and the input blocker is off, which excludes the matchmaking spin.
	/// </summary>
	void Update()
	{
		if (animationHandle.activeInHierarchy)
		{
			if (animator.animStatus == GUIAnimator.AnimStatus.IdleTarget)
			{
				if (Input.GetKeyDown(KeyCode.Escape) && !GameManager.Instance.guiElements.inputBlocker.activeSelf)
				{
					GoBack();
				}
			}
		}
	}

	[HideInInspector]
	public enum ViewMode
	{
		Standard,
		Finish
	}
}
