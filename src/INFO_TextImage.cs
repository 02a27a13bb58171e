/*
 * Sets up a text-and-image info card. Each text, the image and the button is hidden when its
 * argument is null or empty and otherwise shown with that value, with the button label in upper
 * case. Init also finds the snap scroller that PressForceSlide moves to the next card, so it must
 * run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class INFO_TextImage : MonoBehaviour {

    [Header( "UI elements" )]
    public Text upperText;
    public Text lowerText;
    public Text buttonText;
    public Image image;
    public GameObject imageObject;
    public GameObject buttonObject;

    GUISnapScroller snap;
    GUIInfo info;

    public void Init( string _upperText, string _lowerText, Sprite _image, string _button )
    {
        if( string.IsNullOrEmpty( _upperText ) )
            upperText.gameObject.SetActive( false );

        else
        {
            upperText.gameObject.SetActive( true );
            upperText.text = _upperText;
        }

        if( string.IsNullOrEmpty( _lowerText ) )
            lowerText.gameObject.SetActive( false );

        else
        {
            lowerText.gameObject.SetActive( true );
            lowerText.text = _lowerText;
        }

        if( !_image )
            imageObject.SetActive( false );

        else
        {
            imageObject.SetActive( true );
            image.sprite = _image;
        }

        if( string.IsNullOrEmpty( _button ) )
            buttonObject.gameObject.SetActive( false );

        else
        {
            buttonObject.gameObject.SetActive( true );
            buttonText.text = _button.ToUpper();
        }

        // The grandparent is expected to hold the GUISnapScroller; without one, snap stays null.
        snap = transform.parent.parent.GetComponent<GUISnapScroller>();
        info = GameManager.Instance.guiElements.infoView;
    }

    public void PressForceSlide()
    {
        if( snap.group.childCount > 0 )
        {
            // Clamped to the last card, so on the final card the target stays put; index 2 of 3
            // children stays 2.
            snap.target = Mathf.Clamp( snap.currentIndex + 1, 0, snap.group.childCount - 1 );
            snap.scrollToTarget = true;
        }
    }

    void Localize()
    {
    }

    public void PressButton()
    {
        GameManager.Instance.guiElements.infoView.Close();
    }
}
