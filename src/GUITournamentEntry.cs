using System;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// One leaderboard row; the prize label is hidden when the prize string is null or empty.
/// </summary>
public class GUITournamentEntry : MonoBehaviour
{
	public RawImage profilePic;
	public RawImage flag;
	public Text username;
	public Text time;
	public Text level;
	public Text prize;
	public Text position;
	public GameObject prizeLabel;
	
	[HideInInspector]
	public string FbId; //For facebook users, this variable will be set externally
	
	public void Init(int playerPosition, string playerName, string playerTime, string playerLevel, string playerPrize, Texture playerFlag){
		username.text = playerName;
		time.text = playerTime;
		level.text = playerLevel;
		flag.texture = playerFlag;
		position.text = playerPosition.ToString();
		
		if(!String.IsNullOrEmpty(playerPrize)){
			prizeLabel.SetActive(true);
			prize.text = playerPrize;
		} else {
			prizeLabel.SetActive(false);
		}
	}
	
	//Profile pic
	void OnEnable(){
		// FbId must be set before the row is enabled, or no avatar request is made on that enable.
		if(!String.IsNullOrEmpty(FbId)){
			AvatarManager.Instance.GetAvatarByID(FbId ,this); //This script executes the ReceiveAvatar function below after obtaining the avatar
		}
	}
	
	public void ReceiveAvatar(Texture2D avatar){
		profilePic.texture = avatar;
	}
}
