/*
 * Floating marker above a car that shows a label, name text and avatar, and fades them in or out.
 * FadeIn and FadeOut set a target and restart the fade clock. FixedUpdate eases toward that
 * target, drives the label width, vertical scale and material alphas, and, outside SingleRace,
 * turns the marker to match the camera.
 */
using UnityEngine;

public class PlayerMark : MonoBehaviour {

	public GameObject label;
	public GameObject avatarObject;
	public TextMesh text;
	public TextMesh shadowText;
	Material labelMaterial;
	Material avatarMaterial;
	
	public float size = 5;
	public float heightFromCar = 4.5f;
	float fadeValue;
	float fadeTarget;
	float fadeTime;
	GameObject cam;
	
	void Start ()
	{
		// Reading .material gives each marker its own material instance, so fading here changes no
		// other renderer.
		labelMaterial = label.GetComponent<Renderer>().material;
		avatarMaterial = avatarObject.GetComponent<Renderer>().material;

		if (GameManager.Instance.currentGameMode != GameManager.GameMode.SingleRace)
			InvokeRepeating("GetCam", 0, 0.1f);
	}

	/// <summary>
	/// Polls every 0.1 s until the camera is found by name, then stops polling.
	/// </summary>
	void GetCam ()
	{
		if (!cam)
			cam = GameObject.Find("Main Camera");
		else
			CancelInvoke("GetCam");
	}
	
	void FixedUpdate ()
	{
		if (cam)
			transform.rotation = cam.transform.rotation;

		label.transform.localScale = new Vector3 (0.69f * fadeValue, 1, 1);
		transform.localScale = new Vector3 (size, size * fadeValue, size);
		transform.localPosition = new Vector3 (transform.localPosition.x, heightFromCar, transform.localPosition.z);
		// fadeTime grows by 0.03 per step and is clamped, so after 34 steps SmoothStep returns
		// exactly fadeTarget.
		fadeValue = Mathf.SmoothStep (fadeValue, fadeTarget, fadeTime);
		fadeTime += 0.03f;
		fadeTime = Mathf.Clamp01(fadeTime);
		
		if (fadeTime <= 0)
			label.SetActive(false);
		else
			label.SetActive(true);
		
		avatarMaterial.color = new Color(1, 1, 1, fadeValue);
		labelMaterial.color = new Color(labelMaterial.color.r, labelMaterial.color.g, labelMaterial.color.b, fadeValue);
	}
	
	public void ReceiveAvatar (Texture2D avatar)
	{
		avatarMaterial.mainTexture = avatar;
	}

	public void SetColor (Color color)
	{
		// Keeps the current alpha so a colour change does not undo a fade in progress.
		labelMaterial.color = new Color(color.r, color.g, color.b, labelMaterial.color.a);
	}
	
	public void SetText (string txt)
	{
		text.text = txt;
		shadowText.text = txt;
	}
	
	public void FadeIn ()
	{
		fadeTarget = 1;
		fadeTime = 0;
	}
	
	public void FadeOut ()
	{
		fadeTarget = 0;
		fadeTime = 0;
	}
}
