/*
 * Holds a ladder row's UI references for other code to fill and sets its picture from a received
 * avatar.
 */
using UnityEngine;
using UnityEngine.UI;

public class ENTRYLadder : MonoBehaviour {

	public Text time;
	public Text position;
	public Image bg;

	public RawImage profilePic;

	public string ghost;
	public GameObject stripeNext;

    public void ReceiveAvatar( Texture2D avatar )
    {
        profilePic.texture = avatar;
    }
}
