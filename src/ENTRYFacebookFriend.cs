/*
 * One selectable row in a Facebook friend list: a press toggles its selection and checkmark, then
 * asks the friend list view to recheck the invite selection, and ReceiveAvatar sets its picture.
 */
using UnityEngine;
using UnityEngine.UI;

public class ENTRYFacebookFriend : MonoBehaviour
{
    [HideInInspector]
    [Header( "User data" )]
    public string fbID;

    [Header( "Interface elements" )]
    public Text usernameText;
    public RawImage userAvatar;
	public Image checkmark;

    [HideInInspector]
    public bool selected;

	void Awake()
	{
		checkmark.gameObject.SetActive( selected );
	}

    public void ReceiveAvatar( Texture2D avatar )
    {
        userAvatar.texture = avatar;
    }

	public void PressButton()
	{
		selected = !selected;

		if( selected )
		{
			checkmark.gameObject.SetActive( true );
		}
		else
		{
			checkmark.gameObject.SetActive( false );
		}

		GameManager.Instance.guiElements.friendListView.VerifyInviteSelection();
	}
}
