/*
 * A shop item button that fills its UI from inspector data and, when pressed, reports its id to a
 * target object through SendMessage. With askConfirmation set, the first press arms the entry,
 * disarms its siblings and schedules its own disarm after 2 seconds; a second press while armed
 * confirms. FixedUpdate fades the green buy button and its text in while armed and out otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class GUIShopEntry : MonoBehaviour
{
	[Header ("Item data")]
	public Sprite productSprite;
	public Sprite priceSprite;
	public string title;
	public string price;
	public bool askConfirmation = true;
	public bool translateText;

	[Header ("Delegate")]
	public GameObject target;
	public string message;
	public string id;
	
	[Header ("UI elements")]
	public Image productImage;
	public Image priceImage;
	public Image greenButton;
	public Text titleText;
	public Text priceText;
	public Text buyText;
	
	private bool secondTap;
	private ArrayList otherEntries = new ArrayList();	
	
	private float animTime;


	void Awake()
	{
		Transform parentTransform = transform.parent;
		
		// Collects every sibling entry, this one included, so CloseEntries can disarm the others.
		foreach (Transform trans in parentTransform)
		{
			if (trans.GetComponent<GUIShopEntry>())
			{
				otherEntries.Add(trans.GetComponent<GUIShopEntry>());
			}
		}

		productImage.sprite = productSprite;
		
		if (translateText)
		{
			titleText.text = LanguageManager.Instance.GetLocalizedString(title);
		}
		else
		{
			titleText.text = title;
		}
		
		priceText.text = price;
		
		if (priceSprite)
		{
			priceImage.gameObject.SetActive(true);
			priceImage.sprite = priceSprite;
		}
		else
		{
			priceImage.gameObject.SetActive(false);
		}
	}
	
	void OnEnable()
	{
		Localize();
	}
	
	void Localize()
	{
		if (translateText)
		{
			titleText.text = LanguageManager.Instance.GetLocalizedString(title);
		}
	}

	public void PressThis()
	{
		if (askConfirmation)
		{
			if(secondTap)
			{
				Confirm();
			}
			else
			{
				secondTap = true;
				CloseEntries();
				Invoke("SetNormalState", 2f);
			}
		}
		else
		{
			Confirm();
		}
	}
	
	void CloseEntries()
	{
		foreach(GUIShopEntry entry in otherEntries)
		{
			if (entry != this)
			{
				entry.SetNormalState();
			}
		}
	}
	
	void Confirm()
	{
		// Calls the method named message on target with id as argument. It then disarms at once
		// and again after 0.1 seconds, replacing the pending 2-second reset.
		target.SendMessage(message, id);
		
		SetNormalState();
		CancelInvoke("SetNormalState");
		Invoke("SetNormalState", 0.1f);
	}
	
	void FixedUpdate()
	{

		if (secondTap)
		{
			// At 0.1 per tick, the fade takes ten physics steps each way.
			animTime += 0.1f;
		}
		else
		{
			animTime -= 0.1f;
		}
		
		animTime = Mathf.Clamp01(animTime);
		
		float preAnim = Mathf.SmoothStep(0, 1, animTime);
		
		greenButton.fillAmount = preAnim;
		buyText.color = new Color(1,1,1, preAnim);
	}
	
	public void SetNormalState()
	{
		secondTap = false;
	}
}
