/*
 * Reads and flips a 0/1 flag stored under "MAIL" in ObscuredPrefs and sets the label to the
 * matching one of two texts. When flipped, any nonzero value counts as 1.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class GUIMailSwitch : MonoBehaviour {

	public Text mailText;

	void Awake()
	{
		if (ObscuredPrefs.GetInt("MAIL").Equals(0))
		{
			mailText.text = "Mail DISATTIVATE";
		}
		else
		{
			mailText.text = "Mail ATTIVATE";
		}
	}

	public void SendMailSwitch()
	{
		if (ObscuredPrefs.GetInt("MAIL").Equals(0))
		{

			ObscuredPrefs.SetInt("MAIL", 1);
			mailText.text = "Mail ATTIVATE";
		}
		else
		{
			ObscuredPrefs.SetInt("MAIL", 0);
			mailText.text = "Mail DISATTIVATE";
		}
	}
}
