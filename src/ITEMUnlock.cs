/*
 * A shop item that sells either all sceneries or all tracks of one scenery, priced from progress
 * saved in ObscuredPrefs. CalculateCost picks the pricing path and destroys the item when nothing
 * is left to unlock. With enough cash, a first press fills a confirm bar, and a second press while
 * the bar is full spends the cash, writes the unlock flag, refreshes sibling bubbles and shrinks
 * the item away. Without enough cash a press opens the cash shop instead.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class ITEMUnlock : MonoBehaviour {

	public enum Mode
	{
		Sceneries,
		Tracks
	}

	[Header("Setup")]
	public Mode mode;
	public int sceneryID;

	[Header("Mascotte image")]
	public GameObject mascotteIntl;	
	public GameObject mascotteJap;

	[Header("Buy label")]
	public Image buyBar;
	public Text buyText;

	[Header("Interface elements")]
	public Text priceText;
	public GUISnapScroller scroller;
	
	[Header("Texts")]
	public Text textUnlock;
	public Text textBuy;
	
	CanvasGroup canvas;
	LayoutElement layout;
	float animPercent;
	float animValue;
	float deletePercent;
	float deleteValue;
	[HideInInspector]public bool isDeleting;
	float standardWidth;
	
	ObscuredInt cost;
	
	void Awake ()
	{
		canvas = GetComponent<CanvasGroup>();
		layout = GetComponent<LayoutElement>();
	}
	
	void Start ()
	{
		Localize();
	}
	
	void OnEnable ()
	{
		Localize();
	}
	
	void Localize ()
	{
		textUnlock.text = LanguageManager.Instance.GetLocalizedString("pr_main_unlockall");
		textBuy.text = LanguageManager.Instance.GetLocalizedString("buy").ToUpper();
	}
	
	void FixedUpdate ()
	{
		// ShowConfirm and HideConfirm only move animPercent; this eases it into the text alpha and
		// bar fill.
		animValue = Mathf.SmoothStep(0, 1, animPercent);
		buyText.color = new Color(1, 1, 1, animValue);
		buyBar.fillAmount = animValue;
	}
	
	void ShowConfirm ()
	{
		// About ten calls at roughly 60 per second fill the bar; the clamp leaves it at exactly 1,
		// which PressThis checks for.
		animPercent += 0.1f;
		if(animPercent >= 1)
		{
			animPercent = 1;
			CancelInvoke("ShowConfirm");
		}
	}
	
	void HideConfirm ()
	{
		animPercent -= 0.1f;
		if(animPercent <= 0)
		{
			animPercent = 0;
			CancelInvoke("HideConfirm");
		}
	}
	
	public void CalculateCost ()
	{
		if (mode == ITEMUnlock.Mode.Sceneries)
			CalculateSceneryCost();
		else
			CalculateTrackCost();
	}
	
	void CalculateSceneryCost ()
	{
		int stars = 0;
		foreach (ITEMScenery scenery in GameManager.Instance.availableSceneries)
		{
			stars += ObscuredPrefs.GetInt("scn_" + scenery.sceneryID + "_stars");
		}
		
		// canKill is set when the summed stars of every scenery still fall short of at least one
		// scenery's requirement, so the item stays only while some scenery is locked by stars.
		ObscuredBool canKill = false;
		foreach (ITEMScenery scenery in GameManager.Instance.availableSceneries)
		{
			if (stars < scenery.starsNeeded)
			{
				canKill = true;
				break;
			}
		}
		
		if (ObscuredPrefs.GetInt("scn_all_unlocked") == 1 || !canKill)
		{
			Destroy(gameObject);
			return;
		}
		
		// Starts at 380; for sceneries 100..500 an unlocked one takes off 90, otherwise each
		// starred track x+1..x+10 takes off 10, with a floor of 100. Example: scenery 100 unlocked
		// and three starred tracks in 200 give 380 - 90 - 30 = 260.
		cost = 380;

		for (int x = 100; x <= 500; x += 100)
		{
			if (ObscuredPrefs.GetInt("scn_" + x + "_unlocked") == 1)
			{
				cost-= 90;
			}
			else
			{
				for (int y = x + 1; y <= x + 10; y++)
				{
					if (ObscuredPrefs.GetInt("trk_" + y + "_stars") > 0)
						cost-= 10;
				}
			}
		}

		if (cost < 100) 
			cost = 100;

		priceText.text = cost.ToString();
		
	}
	
	void CalculateTrackCost ()
	{
		ObscuredBool checkIfActive = false;
		foreach (ITEMTrack track in GameManager.Instance.availableTracks)
		{
			// Stars on this scenery's track number 9 count as the scenery already being done, so
			// the item is removed.
			if (track.sceneryID == sceneryID.ToString() && track.trackNumber == 9)
				if (ObscuredPrefs.GetInt("trk_" + track.trackID + "_stars") > 0)
			{
				checkIfActive = true;
				break;
			}
		}
		
		if (ObscuredPrefs.GetInt("scn_all_unlocked") == 1 || ObscuredPrefs.GetInt("scn_" + sceneryID + "_unlocked") == 1 || checkIfActive)
		{
			Destroy(gameObject);
			return;
		}
		
		// Each starred track from sceneryID+1 to sceneryID+10 takes 10 off 90, with a floor of 30;
		// four starred tracks give 50, and six or more give 30.
		cost = 90;

		for (int x = sceneryID + 1; x <= sceneryID + 10; x++)
		{
			if (ObscuredPrefs.GetInt("trk_" + x + "_stars") > 0)
				cost-= 10;
		}
		
		if (cost < 30) 
			cost = 30;

		priceText.text = cost.ToString();
	}
	
	//CALLED BY THE BUTTON
	public void PressThis ()
	{
		// Presses are ignored while the bar is moving; only exactly 0 or exactly 1 is accepted.
		if (animPercent != 1 && animPercent != 0)
			return;

		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

		if (ObscuredPrefs.GetInt("user_cash") >= cost)
		{
			if(animPercent < 1)
			{
				// Both start together. The bar fills at once, and HideConfirm starts draining it
				// after 1.5 s, so the confirming press must come within that time.
				InvokeRepeating("ShowConfirm", 0, 0.01666666666666666666666666666667f);
				InvokeRepeating("HideConfirm", 1.5f, 0.01666666666666666666666666666667f);
			}
			else
			{
				isDeleting = true;
				canvas.interactable = false;
				// Stopping the drain keeps the bar full while the item is being removed.
				CancelInvoke("HideConfirm");
				animPercent = 1;
				ObscuredPrefs.SetInt("user_cash", ObscuredPrefs.GetInt("user_cash") - cost);
				BackendManager.Instance.GenerateLocalTransaction(-cost);

				if (mode == Mode.Sceneries)
				{
					ObscuredPrefs.SetInt("scn_all_unlocked", 1);
					GoogleAnalyticsV4.instance.LogEvent("Purchase", "Unlock all sceneries", GameManager.Instance.GetPlayerLevel().ToString(), 0);
					GameManager.Instance.guiElements.scrollerSelectScenery.SetScrollerPosition(0);
				}
				else
				{
					ObscuredPrefs.SetInt("scn_" + sceneryID + "_unlocked", 1);

					foreach (ITEMScenery item in GameManager.Instance.availableSceneries)
					{
						if (item.sceneryID.ToString() == sceneryID.ToString())
						{
							GoogleAnalyticsV4.instance.LogEvent("Purchase", "Unlock all " + item.sceneryName + " tracks", GameManager.Instance.GetPlayerLevel().ToString(), 0);
							break;
						}
					}
					
					GameManager.Instance.guiElements.scrollerSelectTrack.SetScrollerPosition(0);
					GameManager.Instance.guiElements.scrollerSelectTrack.RemoveUnlockBubbles();
				}

				GameManager.Instance.guiElements.topBar.RefreshCash();

				// Every sibling item refreshes its bubble after the unlock; any exception from a
				// child is swallowed.
				foreach (Transform child in transform.parent)
				{
					try
					{
						if (child.GetComponent<ITEMScenery>())
							child.GetComponent<ITEMScenery>().PrepareBubble();
						else if (child.GetComponent<ITEMTrack>())
							child.GetComponent<ITEMTrack>().PrepareBubble();
					}

					catch {}
				}
				
				// The width is captured before DoDelete starts scaling it down.
				standardWidth = layout.minWidth;
				InvokeRepeating("DoDelete", 0, 0.01666666666666666666666666666667f);

				try{Destroy(gameObject.GetComponent<SCROLLERItemScale>());}catch{};
			}
		}
		
		else
		{
			GameManager.Instance.guiElements.shopView.FadeIn(false);
			GameManager.Instance.guiElements.shopView.SelectCashShop();
		}
	}

	//INVOKED WHEN THE PLAYER PRESSES THE BUTTON IN DUE TIME
	void DoDelete ()
	{
		// At 0.06 per call, deletePercent passes 1 on the 17th call (1.02), about 0.28 s, and the
		// item is destroyed.
		deletePercent += 0.06f;
		deleteValue = Mathf.SmoothStep(1, 0, deletePercent);
		
		scroller.target = 0;
		transform.localScale = new Vector3(deleteValue, 1, 1);
		canvas.alpha = deleteValue;
		
		layout.minWidth = standardWidth * deleteValue;
		layout.preferredWidth = standardWidth * deleteValue;
		if (deletePercent >= 1)
			Destroy(gameObject);
	}
}
