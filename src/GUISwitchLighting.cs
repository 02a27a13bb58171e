/*
 * Buttons forward time and season switches to the LightingManager found by object name. The season
 * button also cycles a counter from 1 to 4 and shows it in the title text.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUISwitchLighting : MonoBehaviour {

    public Text seasonTitle;
    public int seasonCount = 1;

    public void SwitchTime()
    {
        GameObject.Find("LightingManager").GetComponent<LightingManager>().SwitchTime();
    }

    public void SwitchSeason()
    {
        GameObject.Find("LightingManager").GetComponent<LightingManager>().SwitchSeason();

        seasonCount++;

        if (seasonCount > 4)
        {
            seasonCount = 1;
        }

        seasonTitle.text = seasonCount.ToString();
    }
}
