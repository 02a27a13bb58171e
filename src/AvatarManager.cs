/*
 * Supplies avatar textures to requesting scripts by calling their ReceiveAvatar method through
 * SendMessage, and manages a disk cache of those avatars. An avatar requested by ID is served from
 * a JPG in persistentDataPath when one exists; otherwise it is downloaded from the Graph picture
 * endpoint, saved to that cache and then delivered. An avatar requested by URL is downloaded and
 * never cached. Every download is paired with BackendManager.NET_Timeout, and failures deliver
 * genericAvatar instead. Cache upkeep removes files whose IDs are not in BackendManager.usedFbIDs
 * and re-downloads files older than five days.
 */
using UnityEngine;
using System.Collections;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using System.IO;
using System.Collections.Generic;

public class AvatarManager : MonoBehaviour {

	/// <summary>
	/// Set by the first Awake and never cleared, so only the first AvatarManager ever becomes
	/// Instance.
	/// </summary>
	private static bool _instantiated = false;

	[HideInInspector]
	public static AvatarManager Instance = null;

	public Texture2D[] fakeRollerAvatars;
	public Texture2D genericAvatar;
	public Texture2D genericRollerAvatar;

	//---------------------------------------------------------------------------------------------//

	private void Awake() {
		// A later copy destroys its whole GameObject, not just this component, and returns before
		// it can overwrite Instance.
		if(_instantiated) {
			Destroy(gameObject);
			return;
		}
		_instantiated = true;
		Instance = this;
	}

	//---------------------------------------------------------------------------------------------//

	public void GetPlayerAvatar(MonoBehaviour requestingEntity) {
		// Only a stored login type of "30" sends the stored user_fbId; any other value passes
		// null, which DoGetAvatarByID answers with genericAvatar.
		if(ObscuredPrefs.GetString("user_loginType") != "30") StartCoroutine(DoGetAvatarByID(null, requestingEntity));
		else StartCoroutine(DoGetAvatarByID(ObscuredPrefs.GetString("user_fbId"),requestingEntity));
	}

	//---------------------------------------------------------------------------------------------//

	public void GetAvatarByID(string id, MonoBehaviour requestingEntity) {
		StartCoroutine(DoGetAvatarByID(id,requestingEntity));
	}

	//---------------------------------------------------------------------------------------------//

	public void GetAvatarByURL(string url, MonoBehaviour requestingEntity) {
		StartCoroutine(DoGetAvatarByURL(url,requestingEntity));
	}

	//---------------------------------------------------------------------------------------------//

	IEnumerator DoGetAvatarByID(string id, MonoBehaviour requestingEntity) {
		Texture2D avatar = null;

		// Null or empty IDs resolve synchronously with no network or disk access.
		if(string.IsNullOrEmpty(id)) {
			avatar = genericAvatar;
			requestingEntity.SendMessage("ReceiveAvatar",avatar,SendMessageOptions.DontRequireReceiver);
		}
		else if(File.Exists(Application.persistentDataPath + "/" + id + ".jpg")) {
			byte[] imgBytes = File.ReadAllBytes(Application.persistentDataPath + "/" + id + ".jpg");
			// The 2x2 size is a placeholder; LoadImage resizes the texture to match the decoded
			// image.
			avatar = new Texture2D(2,2);
			avatar.LoadImage(imgBytes);
			requestingEntity.SendMessage("ReceiveAvatar",avatar,SendMessageOptions.DontRequireReceiver);
		}
		else {
			GameManager.Instance.Log("Downloading avatar for user ID " + id + "...");
			WWW request = new WWW("http://graph.facebook.com/" + id + "/picture?type=large&width=128&height=128");
			// The timeout is three times BackendManager.timeoutLength and runs on BackendManager,
			// so it keeps running independently of this component.
			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Timeout(request,BackendManager.Instance.timeoutLength * 3));
			yield return request;
			
			// If reading error throws, the coroutine ends after logging and the requester never
			// gets a ReceiveAvatar call, not even the generic avatar.
			try {string err = request.error;}
			catch {
				GameManager.Instance.Log("Avatar download timeout.");
				yield break;
			}

			if(string.IsNullOrEmpty(request.error) && request.texture != null) {
				avatar = request.texture;
				// The texture is re-encoded as JPG so later requests for this ID hit the cache
				// branch above.
				byte[] imgBytes = avatar.EncodeToJPG();
				try{File.WriteAllBytes(Application.persistentDataPath + "/" + id + ".jpg",imgBytes);}
				catch{GameManager.Instance.Log("Could not save avatar to disk, there may not be enough free space");}
				requestingEntity.SendMessage("ReceiveAvatar",avatar,SendMessageOptions.DontRequireReceiver);
				GameManager.Instance.Log("Successfully downloaded avatar for user ID " + id + ".");
			}
			else {
				GameManager.Instance.Log("Providing standard avatar: error when downloading avatar for user ID " + id + ". Error:\n" + request.error + string.Empty);
				requestingEntity.SendMessage("ReceiveAvatar",genericAvatar,SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	//---------------------------------------------------------------------------------------------//

	IEnumerator DoGetAvatarByURL(string url, MonoBehaviour requestingEntity) {
		GameManager.Instance.Log("Downloading avatar from url...");
		WWW request = new WWW(url);
		BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Timeout(request,BackendManager.Instance.timeoutLength * 3));
		yield return request;

		try {string err = request.error;}
		catch {
			GameManager.Instance.Log("Avatar download timeout.");
			yield break;
		}
			
		if(string.IsNullOrEmpty(request.error) && request.texture != null) {
			Texture2D avatar = request.texture;
			requestingEntity.SendMessage("ReceiveAvatar",avatar,SendMessageOptions.DontRequireReceiver);
			GameManager.Instance.Log("Successfully downloaded avatar from url.");
		}
		else {
			GameManager.Instance.Log("Providing standard avatar: error when downloading avatar from url: " + url + " --- Error:\n" + request.error + string.Empty);
			requestingEntity.SendMessage("ReceiveAvatar",genericAvatar,SendMessageOptions.DontRequireReceiver);
		}
	}

	//---------------------------------------------------------------------------------------------//

	public void DeleteUnusedAvatars() {
		DirectoryInfo dirInfo = new DirectoryInfo(Application.persistentDataPath);
		FileInfo[] info = dirInfo.GetFiles("*.jpg");
		
		int count = 0;
		foreach(FileInfo f in info) {
			bool delete = true;
			foreach(string id in BackendManager.Instance.usedFbIDs) {
				if(f.Name.Replace(".jpg",string.Empty) == id) {
					delete = false;
					break;
				}
			}

			if(f.Name.Replace(".jpg",string.Empty) == ObscuredPrefs.GetString("user_fbId")) delete = false;
	
			if(delete) {
				try{
					File.Delete(f.FullName);
					count ++;
				}
				catch {
					GameManager.Instance.Log("Could not delete avatar " + f.FullName + ".");
				}
			}

		}

		if(count == 0) GameManager.Instance.Log("No unused avatars to delete.");
		else if(count == 1) GameManager.Instance.Log("Deleted 1 unused avatar.");
		else if(count > 1) GameManager.Instance.Log("Deleted " + count + " unused avatars.");
		
	}

	//---------------------------------------------------------------------------------------------//

	IEnumerator RefreshAllAvatars() {
		yield return new WaitForEndOfFrame();

		int count = 0;
		DirectoryInfo dirInfo = new DirectoryInfo(Application.persistentDataPath);
		FileInfo[] info = dirInfo.GetFiles("*.jpg");
		foreach(FileInfo f in info) {
			DateTime now = TimeManager.Instance.GetDateTime();
			TimeSpan span = now.Subtract(f.LastWriteTimeUtc);
			if(span.TotalDays >= 5) {
				string id = f.Name.Replace(".jpg",string.Empty);
				WWW request = new WWW("http://graph.facebook.com/" + id + "/picture?type=large&width=128&height=128");
				BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Timeout(request,BackendManager.Instance.timeoutLength * 2));
				yield return request;
				
				
				try {string err = request.error;}
				catch {
					yield break;
				}
				
				if(string.IsNullOrEmpty(request.error) && request.texture != null) {
					Texture2D avatar = request.texture;
					byte[] imgBytes = avatar.EncodeToJPG();
					try{File.WriteAllBytes(Application.persistentDataPath + "/" + id + ".jpg",imgBytes);}
					catch{GameManager.Instance.Log("Could not save avatar to disk, there may not be enough free space");}
					count ++;
				}

			}
		}

		if(count > 0) GameManager.Instance.Log(count + " avatars updated.");

	}
}
