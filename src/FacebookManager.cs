using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using CodeStage.AntiCheat.ObscuredTypes;

public class FacebookManager : MonoBehaviour
{
	private static bool _instantiated;
	
	[HideInInspector]
	public static FacebookManager Instance = null;
	
	[HideInInspector]
	public MonoBehaviour entity;

	[HideInInspector]
	public ObscuredBool loginSequenceComplete = false;
	public ObscuredBool repeatLogin = false;

	IDictionary<string, string> formData;
	[HideInInspector]
	public UserData userData;
	
    // ----------------------------------------------
    // INIT
    // ----------------------------------------------

   	void Awake()
    {
        if (_instantiated)
        {
            Destroy(this.gameObject);
            return;
        }

        _instantiated = true;
        Instance = this;

        if (!FB.IsInitialized)
        {
            FB.Init(OnInit, OnFocusChanged);
        }
    }

    void OnInit()
     { 
        if (FB.IsInitialized)
        {
            GameManager.Instance.Log("Correctly initialized FB SDK.");
            FB.ActivateApp(); //Track Facebook App
            
            if (FB.IsLoggedIn)
            {
            	loginSequenceComplete = true;
                GameManager.Instance.Log("User already logged in with FB. Now attempting to update user data...");
                LoadUserData();
            } 
            else
            {
                GameManager.Instance.Log("User is not logged in to FB.");
            }
        }
        else
        {
            GameManager.Instance.Log("Failed to initialize FB SDK.");
        }
     }

    // ----------------------------------------------
    // INTERACTION
    // ----------------------------------------------

	public void Login(MonoBehaviour requestingEntity)
	{
		if(BackendManager.Instance.doingLogin)
			return;
		
		if (string.IsNullOrEmpty(ObscuredPrefs.GetString("user_idLogin")))
		{
			GameManager.Instance.Log("Cannot connect to FB: player doesn't have an ID Login yet.");
			return;
		}

		if (!FB.IsInitialized)
		{
			GameManager.Instance.Log("FB SDK is not inited.");
			loginSequenceComplete = true;
			return;
		}

		if (!FB.IsLoggedIn)
	    {
	    	repeatLogin = true;
	    	loginSequenceComplete = false;

	    	GameManager.Instance.Log("Attempting login with FB...");
			
			entity = requestingEntity;
			GameManager.Instance.guiElements.inputBlocker.SetActive(true);
			GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_login_connecting"), false);
			Invoke("DoLogin", 0.5f);
		}
		else
		{
			GameManager.Instance.Log("User already logged in with FB. Now attempting to update user data...");
			loginSequenceComplete = true;
			LoadUserData();
		}	
	}
	void DoLogin()
	{
		var perms = new List<string>(){"public_profile", "email", "user_friends"};
		FB.LogInWithReadPermissions(perms, OnAuth);
	}
	
	void LoadUserData()
	{
		FB.API("me?fields=id,first_name,last_name,gender,email,locale", HttpMethod.GET, OnUserDataLoaded, formData);
	}

	public void GetInvitableFriends()
	{
		if (!FB.IsInitialized)
		{
			GameManager.Instance.Log("Cannot request invitable friends list: FB SDK is not inited.");
			return;
		}

		if (FB.IsLoggedIn)
		{
			GameManager.Instance.Log("Loading FB invitable friends list...");
			FB.API("/me/invitable_friends", HttpMethod.GET, OnInvitableFriendsLoaded, formData);
		}
		else
		{
			GameManager.Instance.Log("Cannot request invitable friends list: user not logged in.");
		}
	}
	public void SendRequest(string[] ids)
	{
		if (!FB.IsInitialized)
		{
			GameManager.Instance.Log("Cannot send invites: FB SDK is not inited.");
			return;
		}

		if (FB.IsLoggedIn)
		{
			GameManager.Instance.Log("Sending invites...");

			FB.AppRequest(
	            message: "Join the race!",
	            to: ids, 
	            callback: this.OnRequestSent,
	            title: "Pocket Rush"
	        );
	       	GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_label_pleasewait"), false);
		}
		else
		{
			GameManager.Instance.Log("Cannot send invites: user not logged in.");
		}
	}
	
	

	#if UNITY_IOS || UNITY_ANDROID
		#if !UNITY_EDITOR
		public void LogPurchase(string productID, float price, string currency)
		{
			if (!FB.IsInitialized)
				return;
			Dictionary<string, object> tutParams = new Dictionary<string, object>();
	        tutParams["product_id"] = productID;
	        FB.LogPurchase(price, currency, tutParams);
	    }
	    #endif
    #endif

	public void LogVideoAd()
	{
		if (!FB.IsInitialized)
			return;
        FB.LogAppEvent("fb_mobile_content_view", 1.0f, null);
    }

	public void LogChallengeRace()
	{
        FB.LogAppEvent("Challenge",1.0f, null);
    }
	public void LogTournamentRace()
	{
        FB.LogAppEvent("Tournament",1.0f, null);
    }


	// ----------------------------------------------
    // STATUS CHECKS
    // ----------------------------------------------

    public bool IsInited()
	{
		return FB.IsInitialized;
	}

    public bool IsLoggedIn()
	{
		return FB.IsLoggedIn;
	}

	// ----------------------------------------------
    // FB CALLBACKS
    // ----------------------------------------------

	void OnAuth(ILoginResult result)
	{
		loginSequenceComplete = true;

	    if (FB.IsLoggedIn)
	    {
			GameManager.Instance.Log("Correctly logged in with FB. Now attempting to load user data...");
			if (entity != null)
			{
				entity.SendMessage("FBLoggedIn", SendMessageOptions.DontRequireReceiver);
			}
			GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_login_connected") + "\n" + LanguageManager.Instance.GetLocalizedString("pr_label_pleasewait"), false);
			LoadUserData();
			
			
	    }
	    else
	    {
	    	GameManager.Instance.guiElements.inputBlocker.SetActive(false);
			if (result.Cancelled)
			{
				GameManager.Instance.guiElements.customPopup.Init(() => {GameManager.Instance.guiElements.customPopup.FadeOut();}, LanguageManager.Instance.GetLocalizedString("ok"), LanguageManager.Instance.GetLocalizedString("pr_login_canceled"), false);
				GameManager.Instance.Log("Login with FB canceled by user.");
			}
			else if (!string.IsNullOrEmpty(result.Error))
			{
				GameManager.Instance.guiElements.customPopup.Init(string.Format(LanguageManager.Instance.GetLocalizedString("pr_login_failed_1p"), result.Error), true);
				GameManager.Instance.Log("Failed to login with FB. Error:\n" + result.Error + "");
			}
			else
			{
				GameManager.Instance.guiElements.customPopup.Init(string.Format(LanguageManager.Instance.GetLocalizedString("pr_login_failed_1p"), "unknown error"), true);
				GameManager.Instance.Log("Failed to log in with FB due to an unknown error.");
			}
	    }
	    

	}

	void OnRequestSent(IAppRequestResult result)
	{
		if (result.Cancelled)
		{
			GameManager.Instance.Log("Invite request canceled by user.");
			GameManager.Instance.guiElements.customPopup.FadeOut();
		}
		else if (!string.IsNullOrEmpty(result.Error))
		{
			GameManager.Instance.Log("Error while sending an invite to selected friends. Error:\n" + result.Error + "");
			GameManager.Instance.guiElements.customPopup.Init(string.Format(LanguageManager.Instance.GetLocalizedString("pr_friend_invite_failed"), result.Error), true);
		}
		else
	    {
			GameManager.Instance.Log("Successfully sent an invite to selected friends.");
			GameManager.Instance.guiElements.customPopup.Init(() => {GameManager.Instance.guiElements.customPopup.FadeOut();}, LanguageManager.Instance.GetLocalizedString("ok"), LanguageManager.Instance.GetLocalizedString("pr_friend_invite_success"), false);
	    }
	}

	void OnUserDataLoaded(IGraphResult result)
	{
		if (result.Cancelled)
		{
			GameManager.Instance.guiElements.inputBlocker.SetActive(false);
			GameManager.Instance.Log("Retrieving user data has been canceled.");
		}
		else if (!string.IsNullOrEmpty(result.Error))
		{
			GameManager.Instance.guiElements.inputBlocker.SetActive(false);
			GameManager.Instance.Log("Failed retrieving user data from FB. Error:\n" + result.Error + "");
		}
		else
		{
			try {userData.id = result.ResultDictionary["id"].ToString();} catch {}
			try {userData.accessToken = AccessToken.CurrentAccessToken.TokenString;} catch {}
			try {userData.firstName = result.ResultDictionary["first_name"].ToString();} catch {}
			try {userData.lastName = result.ResultDictionary["last_name"].ToString();} catch {}
			try {userData.gender = result.ResultDictionary["gender"].ToString();} catch {}
			try {userData.locale = result.ResultDictionary["locale"].ToString();} catch {}
			try {userData.email = result.ResultDictionary["email"].ToString();} catch {}

			GameManager.Instance.Log("FB user data loaded.");

			if(repeatLogin)
			{
				BackendManager.Instance.overwriteSaveData = true;
         		BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Login(false, true));
			}
			else
			{
				ClosePopup();
			}
		}
	}

	void OnInvitableFriendsLoaded(IGraphResult result)
	{
		if (string.IsNullOrEmpty(result.Error))
		{
			List<object> data_list = (List<object>)result.ResultDictionary["data"];
			foreach (Dictionary<string, object> entry in data_list)
			{
				Dictionary<string, object> picture = (Dictionary<string, object>)entry["picture"];
        		Dictionary<string, object> pictureData = (Dictionary<string, object>)picture["data"];

				GameObject newItem = Instantiate(GameManager.Instance.guiElements.friendListView.facebookFriend);   

				// Get ENTRY component
				ENTRYFacebookFriend newItemScript = newItem.GetComponent<ENTRYFacebookFriend>();

				// Populate entry data
				newItemScript.fbID = entry["id"].ToString();
				newItemScript.usernameText.text = entry["name"].ToString();
				AvatarManager.Instance.GetAvatarByURL(pictureData["url"].ToString(), newItemScript);

				// Set in scroll list
				newItem.transform.SetParent( GameManager.Instance.guiElements.friendListView.facebookFriendsList );
				newItem.transform.localScale = Vector3.one;
			}
		}
		else
		{
			GameManager.Instance.Log("Failed requesting invitable friends list:\n" + result.Error + "");
		}
	}

    // ----------------------------------------------
    // UTILITIES
    // ----------------------------------------------

	public void SaveFBUserData(Hashtable FBdata)
	{
		GameManager.Instance.Log("Saving FB data locally...");   

		string fb_id = string.Empty;

		try {fb_id = (string)FBdata["id_fb"];} catch{}

		if(!string.IsNullOrEmpty(fb_id))
		{
			try {ObscuredPrefs.SetString("user_fbId", fb_id);} catch{}
			try {ObscuredPrefs.SetString("user_fbAccessToken", (string)FBdata["fb_access_token"]);} catch{}
			try {ObscuredPrefs.SetString("user_fbFirstName", (string)FBdata["fb_first_name"]);} catch{}
			try {ObscuredPrefs.SetString("user_fbLastName", (string)FBdata["fb_last_name"]);} catch{}
			try {ObscuredPrefs.SetString("user_fbGender", (string)FBdata["fb_gender"]);} catch{}
			try {ObscuredPrefs.SetString("user_fbLocale", (string)FBdata["fb_locale"]);} catch{}
			try {ObscuredPrefs.SetString("user_fbBirthday", (string)FBdata["fb_birthday"]);} catch{}
			try {ObscuredPrefs.SetString("user_fbEmail", (string)FBdata["fb_email"]);} catch{}

			ObscuredPrefs.Save();

			try
			{
				if (ObscuredPrefs.GetString("user_fbGender").ToString().ToLower().Contains("female"))
				{
					Analytics.SetUserGender(Gender.Female);
				}
				else if (ObscuredPrefs.GetString("user_fbGender").ToString().ToLower().Contains("male"))
				{
					Analytics.SetUserGender(Gender.Male);
				}
				else
				{
					Analytics.SetUserGender(Gender.Unknown);
				}
				Analytics.SetUserId(ObscuredPrefs.GetString("user_fbId"));
				string birthDate = ObscuredPrefs.GetString("user_fbBirthday");
				if (birthDate.Length >= 4)
				{
					Analytics.SetUserBirthYear(int.Parse(birthDate.Substring(birthDate.Length - 4)));
				}
			}
			catch {}

			GameManager.Instance.guiElements.scrollerMainMenu.CheckFBBubble(true);
			GameManager.Instance.Log("Facebook data saved locally.");
		}
    }

    public void ClosePopup()
	{
		GameManager.Instance.guiElements.inputBlocker.SetActive(false);

		if (!GameManager.Instance.guiElements.customPopup.waitingForUserResponse)
		{
			GameManager.Instance.guiElements.customPopup.FadeOut();
		}
	}

    private void OnFocusChanged(bool focus)
	{
		if (focus == false)
		{
			GameManager.Instance.guiElements.inputBlocker.SetActive(true);
		}
		else
		{
			GameManager.Instance.guiElements.inputBlocker.SetActive(false);
		}
	}

	void OnApplicationPause (bool pauseStatus) 
	{
        if (pauseStatus == false) 
        {
            if (FB.IsInitialized) 
            {
                FB.ActivateApp();
            } 
            else 
            {
                FB.Init(OnInit, OnFocusChanged);
            }
        }
    }

    // ----------------------------------------------
    // SUPPORT CLASS
    // ----------------------------------------------

    [System.Serializable]
	public class UserData
	{
		public ObscuredString id;
		public ObscuredString accessToken;
		public ObscuredString firstName;
		public ObscuredString lastName;
		public ObscuredString gender;
		public ObscuredString locale;
		public ObscuredString birthday;
		public ObscuredString email;
	}
}
