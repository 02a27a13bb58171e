#region Using Directives

using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

#endregion

/// <summary>
/// One row of the challenge list (GUIScreenChallenge). The backend fills challenge after
/// GUIScreenChallenge.AddNewChallenge; Refresh reads the status from it and the clock, and the
/// press opens GUIScreenChallengeDetail on it.
///
/// Server codes read here (Challenge.challengeStatusCode): 0 open (random challenge, the opponent
/// may be unknown yet), 1 request (direct challenge waiting for player 2 to accept), 2 refused
/// (player 2 declined), 3 running, 4 finished, 5 retired, 6 expired (settled by the server).
/// For 5 and 6, Challenge.clientStatusCode is the player (1 or 2) who retired or let the time run
/// out. While the challenge is not settled, the player whose time in the current round is still 0
/// has to race.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class ENTRYChallenge : MonoBehaviour {

  #region Enums

  /// <summary>
  /// The challenge as the local player sees it.
  /// </summary>
  public enum ChallengeStatus {
    Init, InitTurnPlayer, InitTurnOpponent,
    RequestWait, RequestReceived, RequestRefused,
    TurnPlayer, TurnOpponent,
    WonPlayer, WonOpponent, RetiredPlayer, RetiredOpponent,
    ExpiredWait, ExpiredWonPlayer, ExpiredWonOpponent
  }

  #endregion

  #region Fields

  /// <summary>
  /// Language keys of the status line, one per ChallengeStatus value, as in the detail screen.
  /// </summary>
  private static readonly string[] statusKeys = {
    "pr_chal_searchoppo", "pr_chal_youbegin", "pr_chal_searchoppo",
    "pr_chal_waitanswer", "pr_chal_startaccept", "pr_chal_refused",
    "pr_chal_yourturn", "pr_chal_oppoturn",
    "you_won", "you_lost", "pr_chal_youretiredlost", "pr_chal_oppoleftwon",
    "pr_chal_timeup", "you_won", "you_lost"
  };

  /// <summary>
  /// The challenge shown, set by the backend.
  /// </summary>
  [HideInInspector]
  public Challenge challenge;

  [HideInInspector]
  public ChallengeStatus challengeStatus = ChallengeStatus.Init;

  /// <summary>
  /// Sort rank: GUIScreenChallenge.SortList puts the lowest value on top. 0 the player must act,
  /// 1 ended, 2 waiting for the opponent or the server.
  /// </summary>
  [HideInInspector]
  public int priority;

  // Texts
  [Header("Texts")]
  public Text textUsername;
  public Text textBet;
  public Text textStatus;

  /// <summary>
  /// Set once the matchmaking of a new challenge has been shown, so it is not shown again.
  /// </summary>
  private bool matchmakingShown;

  private CanvasGroup canvas;

  #endregion

  #region Private methods, designed by Unity

  /// <summary>
  /// Raises the row's alpha after FadeIn, over a quarter of a second.
  /// </summary>
  private void Update()
  {
    if (this.canvas != null && this.canvas.alpha < 1f)
    {
      this.canvas.alpha = Mathf.Clamp01(this.canvas.alpha + Time.unscaledDeltaTime * 4f);
    }
  }

  #endregion

  #region Methods

  /// <summary>
  /// Fades in this instance (called when the row is added, before it has a challenge).
  /// </summary>
  public void FadeIn()
  {
    this.canvas = this.GetComponent<CanvasGroup>();
    this.canvas.alpha = 0f;
  }

  /// <summary>
  /// Reads the status and priority again and refreshes the texts.
  /// </summary>
  public void Refresh()
  {
    if (this.challenge == null)
    {
      return;
    }

    this.challengeStatus = GetStatus(this.challenge, TimeManager.Instance.GetTimestamp(), this.matchmakingShown);
    this.priority = GetPriority(this.challengeStatus);

    this.textUsername.text = (this.challenge.opponent == null || string.IsNullOrEmpty(this.challenge.opponent.username)) ? "-" : (string)this.challenge.opponent.username;
    this.textBet.text = BackendManager.Instance.GetChallengeValue(this.challenge.type).ToString();
    this.textStatus.text = LanguageManager.Instance.GetLocalizedString(statusKeys[(int)this.challengeStatus]);
  }

  /// <summary>
  /// The row's press: opens the detail screen on this challenge.
  /// </summary>
  public void PressThis()
  {
    AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
    this.Refresh();

    GUIScreenChallengeDetail detail = GameManager.Instance.guiElements.challengeDetailView;
    detail.challenge = this.challenge;
    detail.challengeStatus = this.challengeStatus;
    detail.selectedChallengeEntry = this;
    detail.viewMode = GUIScreenChallengeDetail.ViewMode.Standard;

    // The detail screen runs the matchmaking for Init and then goes on locally.
    if (this.challengeStatus == ChallengeStatus.Init)
    {
      this.matchmakingShown = true;
    }

    GameManager.Instance.guiElements.challengeView.FadeOut();
    detail.FadeIn();
  }

  /// <summary>
  /// The status of a challenge for the local player at Unix time now. matchmakingShown: whether
  /// the matchmaking of a new challenge has already been shown.
  /// </summary>
  public static ChallengeStatus GetStatus(Challenge challenge, int now, bool matchmakingShown)
  {
    int code = challenge.challengeStatusCode;
    int atFault = challenge.clientStatusCode;
    int expireDate = challenge.expireDate;
    int currentRound = challenge.currentRound;
    bool playerOne = challenge.userIsPlayerOne;
    int me = playerOne ? 1 : 2;
    // An expire date of 0 means none was given.
    bool expired = expireDate > 0 && now >= expireDate;

    switch (code)
    {
      case 1:
        if (expired) return ChallengeStatus.ExpiredWait;
        return playerOne ? ChallengeStatus.RequestWait : ChallengeStatus.RequestReceived;
      case 2:
        return ChallengeStatus.RequestRefused;
      case 4:
        return CountWins(challenge) ? ChallengeStatus.WonPlayer : ChallengeStatus.WonOpponent;
      case 5:
        return atFault == me ? ChallengeStatus.RetiredPlayer : ChallengeStatus.RetiredOpponent;
      case 6:
        return atFault == me ? ChallengeStatus.ExpiredWonOpponent : ChallengeStatus.ExpiredWonPlayer;
    }

    if (expired)
    {
      return ChallengeStatus.ExpiredWait;
    }

    // Times of the current round (0 = not raced)
    float mine = 0f;
    int round = currentRound - 1;
    if (challenge.rounds != null && round >= 0 && round < challenge.rounds.Count)
    {
      ChallengeRound current = (ChallengeRound)challenge.rounds[round];
      mine = playerOne ? current.timePlayer1 : current.timePlayer2;
    }
    bool opponentKnown = challenge.opponent != null && !string.IsNullOrEmpty(challenge.opponent.id);

    if (mine <= 0f)
    {
      if (code == 0 && currentRound <= 1 && !matchmakingShown) return ChallengeStatus.Init;
      return opponentKnown ? ChallengeStatus.TurnPlayer : ChallengeStatus.InitTurnPlayer;
    }
    return opponentKnown ? ChallengeStatus.TurnOpponent : ChallengeStatus.InitTurnOpponent;
  }

  /// <summary>
  /// True when the local player won more rounds than the opponent. A round is won with a time
  /// strictly lower than the opponent's, or by being the only one who raced it; so a tie is lost.
  /// </summary>
  private static bool CountWins(Challenge challenge)
  {
    int won = 0;
    int lost = 0;
    if (challenge.rounds != null)
    {
      foreach (ChallengeRound round in challenge.rounds)
      {
        float mine = challenge.userIsPlayerOne ? round.timePlayer1 : round.timePlayer2;
        float theirs = challenge.userIsPlayerOne ? round.timePlayer2 : round.timePlayer1;
        if (mine > 0f && (theirs <= 0f || mine < theirs)) won++;
        else if (theirs > 0f) lost++;
      }
    }
    return won > lost;
  }

  /// <summary>
  /// Sort rank of a status: 0 the player must act, 1 ended, 2 waiting.
  /// </summary>
  public static int GetPriority(ChallengeStatus status)
  {
    switch (status)
    {
      case ChallengeStatus.Init:
      case ChallengeStatus.InitTurnPlayer:
      case ChallengeStatus.RequestReceived:
      case ChallengeStatus.TurnPlayer:
        return 0;
      case ChallengeStatus.InitTurnOpponent:
      case ChallengeStatus.RequestWait:
      case ChallengeStatus.TurnOpponent:
      case ChallengeStatus.ExpiredWait:
        return 2;
      default:
        return 1;
    }
  }

  #endregion
}
