/*
 * Shows one friend row with name, level, avatar and flag, and animates its appearance, its removal
 * and a two-step delete confirmation. Each animation is an InvokeRepeating timer called about 60
 * times a second that steps a 0 to 1 value by 0.1 and blocks input on the CanvasGroup until it
 * ends. A press offers a challenge unless delete mode is armed. The first delete press starts
 * arming it and schedules its reversal after 1.5 seconds, and a press while armed removes the
 * friend and fades the row out until it is destroyed. Awake must run before Refresh and the
 * animations, since it caches the sizes they scale.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using CodeStage.AntiCheat.ObscuredTypes;

public class ENTRYConnectedFriend : MonoBehaviour
{
    public enum Type
    {
        playing, linked
    };

    [HideInInspector]
    [Header( "User data" )]
    public string username;
    [HideInInspector]
    public string userID;
    [HideInInspector]
    public string fbID;
    [HideInInspector]
    public string location;
    [HideInInspector]
    public string level;
    [HideInInspector]
    public Type type;

    [Header( "Interface elements" )]
    public Text usernameText;
    public Text levelText;
    public GameObject flagIcon;
    public RectTransform arrowRect;
    public RawImage userAvatar;
    public Image redArrow;
    public Image arrowButton;
    public Image darkLayer;
    public Text deleteText;
    public Image removeButton;
    public GameObject removeButtonObject;
    public GameObject fbIconObject;
    public GameObject linkIconObject;

    [Header( "Switching sprites" )]
    public Sprite removeOrange;
    public Sprite removeRed;

    LayoutElement layout;
    CanvasGroup canvas;

    /// <summary>
    /// Rest width of the arrow and full row height, both read in Awake; the delete animation widens
    /// the arrow from this width up to 670 units.
    /// </summary>
    float minArrowSize;
    float maxLayoutHeight;
    float animationValue;
    float deleteAnimationValue;

    /// <summary>
    /// Set only when the delete-on animation completes and cleared when it fully reverses; while
    /// true, PressButton deletes instead of offering a challenge.
    /// </summary>
    bool canDelete;

    void Awake()
    {
        canvas = GetComponent<CanvasGroup>();
        layout = GetComponent<LayoutElement>();
        maxLayoutHeight = layout.preferredHeight;
        minArrowSize = arrowRect.sizeDelta.x;
    }

    public void Refresh()
    {
        usernameText.text = username;
        levelText.text = level;

        AvatarManager.Instance.GetAvatarByID( fbID, this );

        // Playing friends show the Facebook icon and lose the remove button; any other type shows
        // the link icon.
        if( type == Type.playing )
        {
            fbIconObject.SetActive( true );
            removeButton.gameObject.SetActive( false );
        }
        else linkIconObject.SetActive( true );

        flagIcon.GetComponent<RawImage>().texture = BackendManager.Instance.GetFlag( location );

        // Stops a running fade-in and restores full scale, height and interactivity, so a refresh
        // leaves the row fully shown.
        CancelInvoke( "DoFadeIn" );

        transform.localScale = Vector3.one;
        layout.preferredHeight =  maxLayoutHeight;
        canvas.interactable = true;
    }

    public void ReceiveAvatar( Texture2D avatar )
    {
        userAvatar.texture = avatar;
    }

    public void FadeIn()
    {
        animationValue = 0;
        canvas.interactable = false;
        // 0.0166667 seconds is about one sixtieth of a second; with steps of 0.1 the fade takes
        // roughly eleven calls, about 0.18 seconds.
        InvokeRepeating( "DoFadeIn", 0, 0.0166667f );
    }

    public void FadeOut()
    {
        animationValue = 1;
        canvas.interactable = false;
        InvokeRepeating( "DoFadeOut", 0, 0.0166667f );
    }

    public void PressButton()
    {
        // Without armed delete mode the press opens a yes/no popup where no only fades the popup
        // out and yes sends a direct challenge to this user.
        if( !canDelete )
            GameManager.Instance.guiElements.customPopup.Init( () =>
            {
                GameManager.Instance.guiElements.customPopup.FadeOut();
            }, LanguageManager.Instance.GetLocalizedString( "no" ), () => SendDirectChallenge(), LanguageManager.Instance.GetLocalizedString( "yes" ), string.Format( LanguageManager.Instance.GetLocalizedString( "pr_friend_challenge_1p" ), username ), false );

        else PressDelete();
    }

    void SendDirectChallenge()
    {
        // Swaps the prompt for a status popup, then runs the challenge request as a coroutine on
        // the backend manager rather than on this row.
        GameManager.Instance.guiElements.customPopup.Init( LanguageManager.Instance.GetLocalizedString( "pr_friend_startchal" ), false );
        BackendManager.Instance.StartCoroutine( BackendManager.Instance.NET_DirectChallenge( userID, 1, "0", 0 ) );
    }

    public void PressDelete()
    {
        // First press turns the remove button red, starts the reveal animation and schedules
        // CancelDeletion in 1.5 seconds to reverse it.
        if( !canDelete )
        {
            deleteAnimationValue = 0;
            canvas.interactable = false;
            removeButton.sprite = removeRed;
            InvokeRepeating( "DoDeleteOn", 0, 0.0166667f );
            Invoke( "CancelDeletion", 1.5f );
        }

        else
        {
            // Press while armed removes the friend through the friends manager, then fades the row
            // out; DoFadeOut destroys it at the end.
            FriendsManager.Instance.RemoveLinkedFriend( userID );
            canvas.interactable = false;
            FadeOut();
        }
    }

    void DoDeleteOn()
    {
        deleteAnimationValue = Mathf.Clamp01( deleteAnimationValue );

        // The same drawing runs in both directions. With a 100-unit rest width, a value of 0.5
        // gives an arrow 100 + 570 * 0.5 = 385 wide, a dark layer alpha of 0.33 and a delete text
        // alpha of 0, so the text appears only in the second half.
        arrowRect.sizeDelta = new Vector2( minArrowSize + ( 670 - minArrowSize ) * deleteAnimationValue, arrowRect.sizeDelta.y );
        redArrow.color = new Color( 1, 1, 1, deleteAnimationValue );
        arrowButton.color = new Color( 1, 1, 1, 1 - deleteAnimationValue );
        darkLayer.color = new Color( 0, 0, 0, deleteAnimationValue / 1.5f );
        deleteText.color = new Color( 1, 1, 1, deleteAnimationValue * 2 - 1 );

        // The check comes before the increment, so the last frame is drawn at exactly 1 before the
        // timer stops and delete mode arms.
        if( deleteAnimationValue >= 1 )
        {
            canvas.interactable = true;
            canDelete = true;
            CancelInvoke( "DoDeleteOn" );
        }

        deleteAnimationValue += 0.1f;
    }

    void DoDeleteOff()
    {
        deleteAnimationValue = Mathf.Clamp01( deleteAnimationValue );

        arrowRect.sizeDelta = new Vector2( minArrowSize + ( 670 - minArrowSize ) * deleteAnimationValue, arrowRect.sizeDelta.y );
        redArrow.color = new Color( 1, 1, 1, deleteAnimationValue );
        arrowButton.color = new Color( 1, 1, 1, 1 - deleteAnimationValue );
        darkLayer.color = new Color( 0, 0, 0, deleteAnimationValue / 1.5f );
        deleteText.color = new Color( 1, 1, 1, deleteAnimationValue * 2 - 1 );

        if( deleteAnimationValue <= 0 )
        {
            canvas.interactable = true;
            canDelete = false;
            // Back at zero the button returns to orange and delete mode is disarmed.
            removeButton.sprite = removeOrange;
            CancelInvoke( "DoDeleteOff" );
        }

        deleteAnimationValue -= 0.1f;
    }

    void DoFadeIn()
    {
        animationValue = Mathf.Clamp01( animationValue );

        // Alpha 2v − 1 is zero or below until halfway, so the row grows in height before it
        // becomes visible; v = 0.75 gives alpha 0.5 at three quarters height.
        canvas.alpha = animationValue * 2 - 1;
        transform.localScale = new Vector3( 1, animationValue, 1 );
        layout.preferredHeight = maxLayoutHeight * animationValue;

        if( animationValue >= 1 )
        {
            canvas.interactable = true;
            CancelInvoke( "DoFadeIn" );
        }

        animationValue += 0.1f;
    }

    void DoFadeOut()
    {
        animationValue = Mathf.Clamp01( animationValue );

        canvas.alpha = animationValue * 2 - 1;
        transform.localScale = new Vector3( 1, animationValue, 1 );
        layout.preferredHeight = maxLayoutHeight * animationValue;

        if( animationValue <= 0 )
        {
            // Once the collapse reaches zero the row is destroyed, which also ends its timer.
            Destroy( gameObject );
        }

        animationValue -= 0.1f;
    }

    public void CancelDeletion()
    {
        // Runs the reverse from 1 with input blocked; DoDeleteOff restores input when it reaches
        // 0.
        deleteAnimationValue = 1;
        canvas.interactable = false;
        InvokeRepeating( "DoDeleteOff", 0, 0.0166667f );
    }
}
