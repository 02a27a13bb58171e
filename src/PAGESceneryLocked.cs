/*
 * When Init runs, shows the player's total star count from the protected prefs. sceneryUnlockStars
 * and sceneryID are not used here.
 */
using UnityEngine;

using UnityEngine.UI;

using CodeStage.AntiCheat.ObscuredTypes;

public class PAGESceneryLocked : MonoBehaviour {
	
	public Text sceneryStars;
	public Text sceneryUnlockStars;
	
	[HideInInspector]
	public string sceneryID;
	
	public void Init () {
		
		sceneryStars.text = ObscuredPrefs.GetInt("user_stars").ToString();
		
	}
}
