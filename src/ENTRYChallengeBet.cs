/*
 * Fills a challenge entry's bet and race-count labels through the language manager on Start and
 * again on each enable, so the text follows the current language.
 */
using UnityEngine;
using UnityEngine.UI;

public class ENTRYChallengeBet : MonoBehaviour
{
    [Header( "Data" )]
    public int betValue;
    public string betValueMark;
    public int raceCount;

    [Header( "Texts" )]
    public Text textBet;
    public Text textRaces;

    void Start()
    {
        Localize();
    }

    void OnEnable()
    {
        Localize();
    }

    void Localize()
    {
        if( string.IsNullOrEmpty( betValueMark ) )
            textBet.text = betValue.ToString();

        else
            textBet.text = betValue + " " + LanguageManager.Instance.GetLocalizedString( betValueMark );

        // Exactly one race uses the singular key; any other count, zero included, uses the format
        // string with the count inserted.
        if( raceCount == 1 )
            textRaces.text = LanguageManager.Instance.GetLocalizedString( "pr_chal_winrace" );

        else
            textRaces.text = string.Format( LanguageManager.Instance.GetLocalizedString( "pr_chal_winraces_1p" ), raceCount.ToString() );
    }
}
