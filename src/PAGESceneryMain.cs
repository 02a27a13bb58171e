/*
 * When Init runs, shows the star count stored under "scn_" plus sceneryID plus "_stars". sceneryID
 * must be set before that.
 */
using UnityEngine;

using UnityEngine.UI;

using CodeStage.AntiCheat.ObscuredTypes;

public class PAGESceneryMain : MonoBehaviour {
	
	public Text sceneryStars;
	public Image sceneryLogo;
	
	[HideInInspector]
	public string sceneryID;
	
	public void Init () {
		
		sceneryStars.text = ObscuredPrefs.GetInt("scn_"+sceneryID+"_stars").ToString();
		
	}
}
