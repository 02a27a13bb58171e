/*
 * Fills the level-up panel with the player's level and a single-level prize page, handing the page
 * the ribbon label before it sets its prize, and plays a sound. Its button refreshes coins and
 * cash in the top bar and closes the info view.
 */
using UnityEngine;
using UnityEngine.UI;

public class INFO_LevelUp : MonoBehaviour
{
    [Header( "UI elements" )]
    public Text levelText;
    public Text ribbonText;
    public GUIItemPageManager pageManager;

    public void Init()
    {
        levelText.text = GameManager.Instance.GetPlayerLevel().ToString();

        foreach( Transform child in pageManager.transform ) 
            Destroy( child.gameObject );

        PAGESingleLevelPrize singlePrize = pageManager.LoadFirstPage( "Page_SingleLevelPrize" ).GetComponent<PAGESingleLevelPrize>();
        singlePrize.ribbonText = ribbonText;
        singlePrize.SetPrize();

        AkSoundEngine.PostEvent( "level_up_gui_play", GameManager.Instance.gameObject );
    }

    void Localize()
    {
    }

    public void PressButton()
    {
        GameManager.Instance.guiElements.topBar.RefreshCoins();
        GameManager.Instance.guiElements.topBar.RefreshCash();
        GameManager.Instance.guiElements.infoView.Close();
    }
}
