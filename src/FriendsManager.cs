/*
 * Keeps a single instance with two friend lists, each an ArrayList of Hashtables keyed username,
 * location, userID, fbID, level and type. Linked friends load from the obscured prefs key
 * "user_friends" at Start and are saved back as JSON after each add or remove; playing friends are
 * rebuilt from server data and held only in memory.
 */
using UnityEngine;
using System.Collections;

using CodeStage.AntiCheat.ObscuredTypes;

public class FriendsManager : MonoBehaviour {
	/// <summary>
	/// Nothing here resets it, so once it is set every later instance destroys itself in Awake.
	/// </summary>
	private static bool _instantiated;

	[HideInInspector]
	public static FriendsManager Instance = null;

	[HideInInspector]
	public ArrayList linkedFriendsList = new ArrayList();
	[HideInInspector]
	public ArrayList playingFriendsList = new ArrayList();

	private void Awake() {
		//MAKE SURE I AM INSTANTIATED ONLY ONCE.
		if(_instantiated) {
			Destroy(this.gameObject);
			return;
		}
		_instantiated = true;

		//ASSIGN TO STATIC VARIAVEL ON AWAKING.
		Instance = this;
	}

	private void Start() {
		// If the key is empty or missing, the empty list from the field initializer stays.
		string friendsListString = ObscuredPrefs.GetString("user_friends");
		if(!string.IsNullOrEmpty(friendsListString))
			linkedFriendsList = (ArrayList)JSON.JsonDecode(friendsListString);
	}
	
	/// <summary>
	/// ADD FRIEND
	/// </summary>
	/// <param name="username">Facebook username</param>
	/// <param name="location">Facebook location</param>
	/// <param name="userID">UserID</param>
	/// <param name="fbID">FB ID</param>
	/// <param name="level">Level</param>
	public void AddLinkedFriend(string username, string location, string userID, string fbID, string level) {
		Hashtable linkedHash = new Hashtable();
		linkedHash.Add("username", username);
		linkedHash.Add("location", location);
		linkedHash.Add("userID", userID);
		linkedHash.Add("fbID", fbID);
		linkedHash.Add("level", level);
		linkedHash.Add("type", "linked");
		
		// No duplicate check: an existing userID gets a second entry.
		linkedFriendsList.Add(linkedHash);
		// The whole list is re-encoded each time.
		ObscuredPrefs.SetString("user_friends", JSON.JsonEncode(linkedFriendsList));
		GameManager.Instance.Log("Added friend with id "+userID+".");
	}

	/// <summary>
	/// REMOVE FRIEND
	/// </summary>
	/// <param name="userID">User ID to remove from friends list</param>
	public void RemoveLinkedFriend(string userID) {
		int index = -1;
		// The loop does not stop at a match, so with duplicate userIDs the last one is removed.
		for(int i = 0; i < linkedFriendsList.Count; i++) {
			Hashtable linkedHash = (Hashtable)linkedFriendsList[i];
			if((string)linkedHash["userID"] == userID)
				index = i;
		}

		// Without a match nothing is saved.
		if(index == -1) {
			Debug.Log("---> Could not find friend id "+userID+" in the friends list.");
			return;
		}

		linkedFriendsList.RemoveAt(index);
		ObscuredPrefs.SetString("user_friends", JSON.JsonEncode(linkedFriendsList));
		GameManager.Instance.Log("Removed friend with id "+userID+".");
	}

	/// <summary>
	/// REFRESH PLAYING FRIENDS LIST.
	/// </summary>
	/// <param name="friends">Friends.</param>
	public void RefreshPlayingFriends (ArrayList friends)
	{
		GameManager.Instance.Log("User has "+friends.Count+" playing friends on FB.");
		// Cleared first so each call replaces the list.
		playingFriendsList.Clear();

		foreach(Hashtable friend in friends) {
			Hashtable playingHash = new Hashtable();

			// Server entries must be Hashtables with string values, including level, or the casts
			// throw.
			string username = GameManager.Instance.GetUsername((string)friend["fb_first_name"], (string)friend["fb_last_name"], (string)friend["id"]);
			playingHash.Add("username", username);
			playingHash.Add("location", (string)friend["fb_location"]);
			playingHash.Add("userID", (string)friend["id"]);
			playingHash.Add("fbID", (string)friend["id_fb"]);
			playingHash.Add("level", (string)friend["level"]);
			playingHash.Add("type", "playing");
			
			playingFriendsList.Add(playingHash);
		}

		// Redraws the friend list only while its view is active.
		if (GameManager.Instance.guiElements.friendListView.animationHandle.activeSelf)
			GameManager.Instance.guiElements.friendListView.FBLoggedIn();
	}
}
