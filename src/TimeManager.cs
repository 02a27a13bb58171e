#region Using Directives

using UnityEngine;
using System;

#endregion

/// <summary>
/// Singleton clock of the game. Once BackendManager has read the server's time (NET_GetTimestamp
/// calls SetServerTimestamp), it counts on from there with the game's unscaled clock; before that
/// it reports the device clock. All values are UTC: Unix seconds, and DateTimes of kind Utc (the
/// tournament dates from the server and the file times of AvatarManager are compared with them).
/// </summary>
public class TimeManager : MonoBehaviour {

  #region Fields

  /// <summary>
  /// Static so a second copy created by a later scene load can see that one already exists and
  /// destroy itself.
  /// </summary>
  private static bool _instantiated = false;

  [HideInInspector]
  public static TimeManager Instance = null;

  /// <summary>
  /// Start of Unix time; BackendManager also reads the server's dates from it.
  /// </summary>
  public static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

  /// <summary>
  /// The server's Unix time when it was received, and the unscaled game time at that moment.
  /// </summary>
  private int serverTimestamp;
  private float serverTimeReceived;

  #endregion

  #region Properties

  /// <summary>
  /// True once the server's time is known; until then GetTimestamp follows the device clock, which
  /// the player may have changed.
  /// </summary>
  public bool safeToAskTimestamp { get; private set; }

  #endregion

  #region Private methods, designed by Unity

  /// <summary>
  /// Initializes this instance.
  /// </summary>
  private void Awake()
  {
    if (_instantiated)
    {
      Destroy(this.gameObject);
      return;
    }
    _instantiated = true;
    Instance = this;
  }

  #endregion

  #region Methods

  /// <summary>
  /// Called by BackendManager with the server's Unix time in seconds.
  /// </summary>
  public void SetServerTimestamp(int timestamp)
  {
    this.serverTimestamp = timestamp;
    this.serverTimeReceived = Time.unscaledTime;
    this.safeToAskTimestamp = true;
  }

  /// <summary>
  /// Current Unix time in seconds: the server's time plus the unscaled seconds played since it
  /// came, or the device clock while the server's time is unknown.
  /// </summary>
  public int GetTimestamp()
  {
    if (!this.safeToAskTimestamp)
    {
      return (int)(DateTime.UtcNow - epoch).TotalSeconds;
    }
    return this.serverTimestamp + (int)(Time.unscaledTime - this.serverTimeReceived);
  }

  /// <summary>
  /// GetTimestamp as a UTC DateTime; e.g. 86400 gives 1970-01-02 00:00:00.
  /// </summary>
  public DateTime GetDateTime()
  {
    return epoch.AddSeconds(this.GetTimestamp());
  }

  #endregion
}
