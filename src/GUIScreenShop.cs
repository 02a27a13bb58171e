/*
 * Runs the shop screen and its slot machine: a draggable lever that spends stored spins, three
 * reels that land on a result drawn from a weighted prize table, and a sliding panel whose
 * sections sell coins, cash, fuel and energy. Spins, balances and counters live in ObscuredPrefs;
 * InsertCoin buys a spin with coins, the lever (dragged past a threshold or tapped) calls
 * SpinSlot, and SpinSlot starts the SlotProcess coroutine, which picks the prize with GetPrize,
 * stops the reels one by one and pays out. FixedUpdate advances the lever, its sounds, the
 * shutter, the shop slide and the spin label on each fixed step while the screen is open. The
 * CanvasGroup's interactable flag, slotProcessActive and the shared input blocker together lock
 * input while a spin runs. FadeIn, FadeInTutorialMode and ContinueFadeIn open the screen; GoBack
 * and GoBackTutorial close it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class GUIScreenShop : MonoBehaviour 
{
	[Header("Value bars")]
	public GameObject coinBar;
	public GameObject cashBar;
	public GameObject fuelBar;
	public GameObject energyBar;
	[Header("Shop elements")]
	public GUIAnimator backButton;
	public RectTransform shutter;
	public RectTransform shopMain;
	public RectTransform shopContainer;
	public RectTransform shopSections;
	public GameObject shopCoin;
	public GameObject shopCash;
	public GameObject shopFuel;
	public GameObject shopEnergy;
	/// <summary>
	/// Shown only when an ad is ready; see CheckAd.
	/// </summary>
	public GameObject[] adElements;
	public GameObject fuelAdElement;
	[Header("Fuel items")]
	public GameObject fuelShopButton;
	public GameObject fuelItemXL;
	public GameObject fuelItemHalfTime;
	[Header("Spin counter")]
	public GameObject spinLabel;
	public Text spinCount;
	public Text spinCountGhost;
	[Header("Lever and slot objects")]
	public CanvasGroup tutorialDarkenGroup;
	public Image leverBall;
	public Image leverReflection;
	public Image leverPole;
	public Text spinCostText;
	/// <summary>
	/// CycleArrows indexes 0 to 2, so at least three are needed; FixedUpdate hides them all while
	/// input is locked or the spin count reads 0.
	/// </summary>
	public Image[] arrows;
	public RectTransform coinTarget;
	[Header("Reels")]
	public GUIReel reel_1;
	public GUIReel reel_2;
	public GUIReel reel_3;
	public Text prizeValue;
	[Header("Lever helpers")]
	public Camera cam;
	public RectTransform slotMachine;
	/// <summary>
	/// Local y range of the lever ball: x is the bottom (-240) and y the top (393). The ball is
	/// clamped to whichever copy sits in tempLeverBallExtents.
	/// </summary>
	public Vector2 leverBallExtents = new Vector2(-240.0f, 393.0f);
	/// <summary>
	/// A drag released with the ball's local y below this (-180) spins; released above it, the
	/// lever just springs back.
	/// </summary>
	public float activationThreshold = -180.0f;
	/// <summary>
	/// Working extents. With spins left they equal leverBallExtents; with none, UpdateSpinLabel
	/// raises the bottom to half the top (393 / 2 = 196.5), so the ball can never reach the -180
	/// threshold.
	/// </summary>
	private Vector2 tempLeverBallExtents = Vector3.zero;
	/// <summary>
	/// True while a finger drags the ball; set in TouchLever and cleared in FixedUpdate once no
	/// touch remains.
	/// </summary>
	private ObscuredBool leverActive = false;
	/// <summary>
	/// Set by a short tap; FixedUpdate then eases the ball to the bottom and spins.
	/// </summary>
	private ObscuredBool automaticLeverDown = false;
	private ObscuredBool ghostDisappear = false;
	/// <summary>
	/// Target z rotation of the spin label: 0 while spins are available, 95 when out, eased toward
	/// in FixedUpdate.
	/// </summary>
	private ObscuredFloat spinLabelTargetAngle = 95.0f;
	private int arrowCounter = 0;
	[Header("Texts")]
	public Text textShop;
	public Text textCoin;
	public Text textBucks;
	public Text textFuel;
	public Text textVigogreen;
	public Text textInsertCoin;
	public Text[] textsBuy;
	[HideInInspector] public ObscuredBool forceCoinPrize = false;
	/// <summary>
	/// World-y offset between ball and finger at touch time, so the ball keeps its grab point
	/// instead of jumping to the finger.
	/// </summary>
	private ObscuredFloat touchDifferenceY;
	/// <summary>
	/// Unscaled time of the last touch, used by UntouchLever to tell a tap from a drag.
	/// </summary>
	private ObscuredFloat touchTimer;
	private float leverPrevY;
	private float leverCurrentY;
	private float leverSoundPitch;
	/// <summary>
	/// Paid spins bought, loaded from slot_coinsToday; drives the price ladder in
	/// CalculateSpinCost.
	/// </summary>
	private ObscuredInt coinsInsertedToday = 0;
	private ObscuredInt spinCost = 250;
	private bool reachedBottom = false;
	/// <summary>
	/// Parallel to prizeProbabilities: GetPrize matches the rolled index against each Prize's id,
	/// so ids must run 0 to 9 in the same order as the odds.
	/// </summary>
	private ArrayList possiblePrizes = new ArrayList();
	private ArrayList prizeProbabilities = new ArrayList();
	/// <summary>
	/// Shutter tween: FixedUpdate eases from shutterStart to shutterTarget as shutterTime grows by
	/// the fixed step, finishing once it reaches 1.
	/// </summary>
	private float shutterTarget;
	private float shutterStart;
	private float shutterTime;
	/// <summary>
	/// Flags for the impact sounds at the ends of travel: each fires once at an end stop and
	/// re-arms only 30 units away from it.
	/// </summary>
	private bool reachedTop = true;
	/// <summary>
	/// Set by any spin or purchase attempt; GoBack then starts a backend login. Reset in
	/// ContinueFadeIn.
	/// </summary>
	[HideInInspector] public bool doneShopping;
	/// <summary>
	/// Held for the whole of SlotProcess so a second SpinSlot call can't start another round.
	/// </summary>
	private ObscuredBool slotProcessActive = false;
	/// <summary>
	/// Shop slide: shopTime rises by 0.1 per fixed step, so each slide takes ten steps.
	/// </summary>
	private float shopStart;
	private float shopEnd;
	private float shopTime;
	/// <summary>
	/// True while the main panel is in view; the section selectors only act when it is.
	/// </summary>
	private bool showMain = true;
	private GameObject previousOpenedPage;
	/// <summary>
	/// Width of shopContainer, re-read every fixed step so both panels follow layout changes.
	/// </summary>
	private float shopSize;
	[HideInInspector] public GameObject animationHandle;
	private GUIAnimator animator;
	/// <summary>
	/// Its interactable flag doubles as the lever's input lock: cleared during a tap-pull and the
	/// slot process, set again when they end.
	/// </summary>
	private CanvasGroup canvas;

	// init
	void Awake() 
	{
		// init visuals
		animationHandle = transform.FindChild("AnimationHandle").gameObject;
		// The CanvasGroup comes from the animator's own object, the same one whose active state
		// gates FixedUpdate and Update.
		animator = animationHandle.GetComponent<GUIAnimator>();
		canvas = animator.GetComponent<CanvasGroup>();
		// position lever
		tempLeverBallExtents = leverBallExtents;
		// Coin bar is the default top bar; RevertToCoinBar and SelectMainShop return to it.
		ActivateBar(coinBar);
		// cache positions and stuff
		leverCurrentY = leverBall.transform.localPosition.y;
		// Starting prev equal to current makes the first pitch delta zero.
		leverPrevY = leverCurrentY;
		leverSoundPitch = 0.0f;
		// setup prize list according to odds in GDD_SLOT CALC file
		Prize prize_0 = new Prize();
		// Ten prize tiers; each lists the types and amounts one spin of that tier can pay.
		prize_0.id = 0;
		prize_0.AddPrize("coin", 120);
		prize_0.AddPrize("cash", 1);
		Prize prize_1 = new Prize();
		prize_1.id = 1;
		prize_1.AddPrize("coin", 250);
		prize_1.AddPrize("cash", 2);
		prize_1.AddPrize("energy", 1);
		prize_1.AddPrize("spin", 1);
		Prize prize_2 = new Prize();
		prize_2.id = 2;
		prize_2.AddPrize("coin", 300);
		prize_2.AddPrize("cash", 3);
		prize_2.AddPrize("freeplay", 15);
		Prize prize_3 = new Prize();
		prize_3.id = 3;
		prize_3.AddPrize("coin", 500);
		prize_3.AddPrize("cash", 5);
		prize_3.AddPrize("energy", 2);
		prize_3.AddPrize("spin", 2);
		Prize prize_4 = new Prize();
		prize_4.id = 4;
		prize_4.AddPrize("coin", 1000);
		prize_4.AddPrize("cash", 9);
		prize_4.AddPrize("energy", 3);
		Prize prize_5 = new Prize();
		prize_5.id = 5;
		prize_5.AddPrize("coin", 2000);
		prize_5.AddPrize("cash", 17);
		prize_5.AddPrize("energy", 5);
		prize_5.AddPrize("spin", 5);
		Prize prize_6 = new Prize();
		prize_6.id = 6;
		prize_6.AddPrize("coin", 5000);
		prize_6.AddPrize("cash", 42);
		prize_6.AddPrize("freeplay", 30);
		Prize prize_7 = new Prize();
		prize_7.id = 7;
		prize_7.AddPrize("coin", 6500);
		prize_7.AddPrize("cash", 55);
		prize_7.AddPrize("energy", 10);
		prize_7.AddPrize("spin", 10);
		Prize prize_8 = new Prize();
		prize_8.id = 8;
		prize_8.AddPrize("coin", 8000);
		prize_8.AddPrize("cash", 70);
		prize_8.AddPrize("energy", 20);
		Prize prize_9 = new Prize();
		prize_9.id = 9;
		prize_9.AddPrize("coin", 10000);
		prize_9.AddPrize("cash", 85);
		prize_9.AddPrize("energy", 25);
		prize_9.AddPrize("freeplay", 60);
		// Insertion order matches ids, so list position, id and probability index agree.
		possiblePrizes.Add(prize_0);
		possiblePrizes.Add(prize_1);
		possiblePrizes.Add(prize_2);
		possiblePrizes.Add(prize_3);
		possiblePrizes.Add(prize_4);
		possiblePrizes.Add(prize_5);
		possiblePrizes.Add(prize_6);
		possiblePrizes.Add(prize_7);
		possiblePrizes.Add(prize_8);
		possiblePrizes.Add(prize_9);
		// Per-tier odds in id order; they add up to 1.000 (0.227 + 0.290 + 0.250 + ... + 0.001),
		// so together they cover the roll range.
		prizeProbabilities.Add(0.227f);
		prizeProbabilities.Add(0.290f);
		prizeProbabilities.Add(0.250f);
		prizeProbabilities.Add(0.160f);
		prizeProbabilities.Add(0.040f);
		prizeProbabilities.Add(0.015f);
		prizeProbabilities.Add(0.009f);
		prizeProbabilities.Add(0.005f);
		prizeProbabilities.Add(0.003f);
		prizeProbabilities.Add(0.001f);
	}
	
	void Start()
	{
		Localize();
	}
	
	private void Localize()
	{
		// Labels are upper-cased after lookup; the insert-coin text keeps the case it is stored
		// in.
		textShop.text = LanguageManager.Instance.GetLocalizedString("pr_shop_title").ToUpper();
		textCoin.text = LanguageManager.Instance.GetLocalizedString("pr_label_coin").ToUpper();
		textBucks.text = LanguageManager.Instance.GetLocalizedString("pr_label_cash").ToUpper();
		textFuel.text = LanguageManager.Instance.GetLocalizedString("pr_label_fuel").ToUpper();
		textVigogreen.text = LanguageManager.Instance.GetLocalizedString("pr_label_energy").ToUpper();
		textInsertCoin.text = LanguageManager.Instance.GetLocalizedString("pr_shop_insertcoin");
		
		// Every buy button gets the same localized string.
		for(int i = 0; i < textsBuy.Length; i++)
		{
			textsBuy[i].text = LanguageManager.Instance.GetLocalizedString("buy").ToUpper();
		}
	}
	
	/// <summary>
	/// Price ladder by spins bought so far: 0 bought gives 250, 1 gives 500, 2 or more give 1000.
	/// The result also goes to spinCostText.
	/// </summary>
	void CalculateSpinCost()
	{
		spinCost = 250;
		if (coinsInsertedToday > 0) spinCost = 500;
		if (coinsInsertedToday > 1) spinCost = 1000;
		
		spinCostText.text = spinCost.ToString();
	}

	// called by lever button, spin the slot
	public void InsertCoin()
	{
		// if tutorial mode, ignore
		if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tutorial) return;			
		else ActivateBar(coinBar);
		// if not enough coins
		if ( (int)ObscuredPrefs.GetInt("user_coins") < spinCost) SelectCoinsShop();
		else
		{
			// remove money
			AkSoundEngine.PostEvent("slot_coin", GameManager.Instance.gameObject);
			// Reached only with enough coins; short of them, the coin section opens instead. Coins
			// are charged and the paid amount is added to log_slotPaidSpins.
			ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins") - spinCost);
			ObscuredPrefs.SetInt("log_slotPaidSpins", ObscuredPrefs.GetInt("log_slotPaidSpins") + spinCost);
			doneShopping = true;
			// Switches on the price just paid, before CalculateSpinCost raises it below.
			switch((int)spinCost)
			{
				case 250: GoogleAnalyticsV4.instance.LogEvent("Purchase", "Slot_1", GameManager.Instance.GetPlayerLevel().ToString(), 0); break;
				case 500: GoogleAnalyticsV4.instance.LogEvent("Purchase", "Slot_2", GameManager.Instance.GetPlayerLevel().ToString(), 0); break;
				case 1000: GoogleAnalyticsV4.instance.LogEvent("Purchase", "Slot_3", GameManager.Instance.GetPlayerLevel().ToString(), 0); break;
			}
			GameManager.Instance.guiElements.topBar.RefreshCoins();
			GameManager.Instance.guiElements.flow.Emit(GUIFlow.Item.Coin, coinTarget, 1.0f, spinCost, GUIFlow.EmitType.DownIn, 1.0f, animator);
			// The count rises first, then the price is recalculated, so the label shows the next
			// spin's cost: after the first purchase 250 becomes 500.
			coinsInsertedToday++;
			ObscuredPrefs.SetInt("slot_coinsToday", ObscuredPrefs.GetInt("slot_coinsToday") + 1);
			CalculateSpinCost();
			// Buying only adds one stored spin; the reels run when the lever is pulled.
			ObscuredPrefs.SetInt("slot_spins", ObscuredPrefs.GetInt("slot_spins") + 1);
			// No ghost here because the count went up; the label and lever extents just refresh.
			StartCoroutine(UpdateSpinLabel(false));
		}
	}
	
	// TOUCH LEVER FUNCTIONS
	public void TouchLever()
	{
		// Ignored while the lock is held, so a drag can't start during a spin.
		if (!canvas.interactable) return;
		// The offset is captured only with exactly one finger; otherwise the previous offset
		// stays.
		if (Input.touchCount==1)
		{
			touchDifferenceY = leverBall.transform.position.y - cam.ScreenToWorldPoint(new Vector3(0, Input.GetTouch(0).position.y, 0)).y;
		}
		leverActive = true;
		touchTimer = Time.unscaledTime;
	}
	public void UntouchLever()
	{
		if (!canvas.interactable) return;
		// A release within 0.25 s of touch counts as a tap: the lever is then pulled automatically
		// and input stays locked until SpinSlot or the slot process releases it. Longer holds are
		// handled as drags in FixedUpdate.
		if (Time.unscaledTime - (float)touchTimer < 0.25f)
		{
			canvas.interactable = false;
			automaticLeverDown = true;
		}
	}

	// lever functions
	void FixedUpdate () 
	{
		// if this page ain't opened, return (other pages also call FixedUpdate)
		if (!animator.gameObject.activeInHierarchy) return;
		// scale shop in according to parent's size
		shopSize = shopContainer.rect.width;
		// send spin speed to audio
		AkSoundEngine.SetRTPCValue("reel_speed", reel_3.tempSpeed);
		// update lever variables
		leverPrevY = leverCurrentY;
		// move with finger in lever panel
		if (leverActive) //leverActive gets set to true from touchLever script
		{
			// Follows the first touch's world y plus the grab offset; the clamp below keeps it in
			// range.
			if (Input.touchCount>0) leverBall.transform.position = new Vector3(leverBall.transform.position.x, cam.ScreenToWorldPoint(Input.GetTouch(0).position).y + (float)touchDifferenceY, leverBall.transform.position.z);
			// check if finger is still touching screen
			if (Input.touchCount==0) {
				// Release decision: below activationThreshold (-180) spins. With no spins the
				// clamped bottom is 196.5, so this never fires.
				leverActive = false;
				if (leverBall.transform.localPosition.y < activationThreshold) SpinSlot();
			}
		}
		// bring down automatically
		else if (automaticLeverDown)
		{
			// SmoothStep with a fixed t of 0.25 weights the target by 3t² - 2t³ = 0.156, so each
			// step covers about 15.6% of the remaining gap.
			leverBall.transform.localPosition = new Vector3(leverBall.transform.localPosition.x, Mathf.SmoothStep(leverBall.transform.localPosition.y, tempLeverBallExtents.x, 0.25f), leverBall.transform.localPosition.z);
			// spin if lever reached bottom
			if (leverBall.transform.localPosition.y < tempLeverBallExtents.x + 10.0f)
			{
				// Within 10 units of the bottom counts as arrived. With no spins the bottom is
				// 196.5, and SpinSlot then only unlocks input.
				AkSoundEngine.SetRTPCValue("handle_dynamic", Mathf.Abs(leverSoundPitch));
				AkSoundEngine.PostEvent("slot_handle_impact_1", GameManager.Instance.gameObject);
				automaticLeverDown = false;
				SpinSlot();
			}
		}
		// slowly push lever to top if untouched
		else
		{
			// t = 0.2 gives a weight of 0.104, about 10% of the gap per step, a softer return than
			// the pull down.
			leverBall.transform.localPosition = new Vector3(leverBall.transform.localPosition.x, Mathf.SmoothStep(leverBall.transform.localPosition.y, tempLeverBallExtents.y, 0.2f), leverBall.transform.localPosition.z);
		}
		// clamp value always
		leverBall.transform.localPosition = new Vector3(leverBall.transform.localPosition.x, Mathf.Clamp(leverBall.transform.localPosition.y, tempLeverBallExtents.x, tempLeverBallExtents.y), leverBall.transform.localPosition.z);
		// move extras
		float scaleTarget = Mathf.Clamp01 (Mathf.Abs(leverBall.transform.localPosition.y - 0) / tempLeverBallExtents.y);
		// Scale peaks at the pivot: with s = |y| / top, scale is 0.26 + 1 - (s / 1.6)^π. At y = 0
		// that is 1.26; at y = 393, 0.625^π ≈ 0.228 gives about 1.03; at y = -240 about 1.21.
		leverBall.transform.localScale = Vector3.one * (0.26f - (-1.0f + Mathf.Pow (scaleTarget / 1.6f, Mathf.PI)));
		// reflection always between lever and machine
		float angle = Mathf.Atan2(leverReflection.transform.position.y - slotMachine.transform.position.y,
		                          leverReflection.transform.position.x - slotMachine.transform.position.x) * Mathf.Rad2Deg;
		// Repeat wraps angle + 90 into 0 to 360, so the reflection keeps facing the machine's
		// centre from any lever position.
		float reflectionAngle = Mathf.Repeat(angle + 90, 360);
		leverReflection.transform.localEulerAngles = new Vector3(0, 0, reflectionAngle);
		// move lever pole
		if (leverBall.transform.localPosition.y >= 0)
		{
			// Above the pivot the pole is upright and white; below it, it is flipped and light
			// grey. Both branches place it at y / 14 - 10, e.g. 393 gives about 18.1 and -240
			// about -27.1.
			leverPole.color = Color.white;
			leverPole.transform.localPosition = new Vector3(
				leverPole.transform.localPosition.x, 
				leverBall.transform.localPosition.y/14 -10,
				leverPole.transform.localPosition.z);
			leverPole.transform.localScale = Vector3.one;
		}
		else
		{
			leverPole.GetComponent<Image>().color = new Color(0.85f, 0.85f, 0.85f, 1.0f);
			leverPole.transform.localPosition = new Vector3(
				leverPole.transform.localPosition.x, 
				leverBall.transform.localPosition.y/14 -10,
				leverPole.transform.localPosition.z);
			// A negative y scale mirrors the pole downward from the pivot.
			leverPole.transform.localScale = new Vector3(1.0f, -1.0f, 1.0f);
		}

		// check fill spin
		leverPole.fillAmount = 0.3f + 0.7f / tempLeverBallExtents.y * Mathf.Abs(leverBall.transform.localPosition.y);
		// animate spin label
		spinLabel.transform.localEulerAngles = new Vector3(0.0f, 0.0f, Mathf.SmoothStep(spinLabel.transform.localEulerAngles.z, spinLabelTargetAngle, 0.25f));
		// ghost spinner
		if (ghostDisappear)
		{
			// The ghost count floats up 4 units and loses 0.03 alpha per fixed step for the second
			// UpdateSpinLabel keeps it shown.
			spinCountGhost.transform.localPosition += Vector3.up * 4.0f;
			spinCountGhost.color = new Color(1.0f, 1.0f, 1.0f, spinCountGhost.color.a - 0.03f);
		}
		
		// MOVE SHUTTER
		float shutterY = Mathf.SmoothStep(shutterStart, shutterTarget, Mathf.Clamp01(shutterTime));
		shutterTime += Time.fixedDeltaTime;
		shutter.anchoredPosition = new Vector2(shutter.anchoredPosition.x, shutterY);
		
		// MOVE SHOP SECTION
		shopTime += 0.1f;
		// Ten fixed steps complete a slide.
		shopTime = Mathf.Clamp01(shopTime);
		// Both panels take the container width on every step.
		shopMain.sizeDelta = new Vector2(shopSize, shopMain.sizeDelta.y);
		shopSections.sizeDelta = new Vector2(shopSize, shopSections.sizeDelta.y);
		float shopX = 0;
		if (showMain) shopX = Mathf.SmoothStep(shopStart, 0, Mathf.Clamp01(shopTime));
		else shopX = Mathf.SmoothStep(shopStart, -shopSize, Mathf.Clamp01(shopTime));
		// Sections sit one panel width to the right of main; with width 800, main at -800 puts the
		// sections at 0.
		shopMain.anchoredPosition = new Vector2(shopX, shopMain.anchoredPosition.y);
		shopSections.anchoredPosition = new Vector2(shopX + shopSize, shopSections.anchoredPosition.y);
		
		// manage sounds and feedback
		leverCurrentY = Mathf.Clamp(leverBall.transform.localPosition.y, tempLeverBallExtents.x, tempLeverBallExtents.y);
		// Pitch target is the per-step movement divided by 50 and clamped to ±1 (moving 25 units
		// gives 0.5), blended in by SmoothStep at t = 0.7 (weight 0.784). The sign follows
		// direction; the impact events use its magnitude.
		leverSoundPitch = Mathf.SmoothStep(leverSoundPitch, Mathf.Clamp((leverCurrentY - leverPrevY) / 50.0f, -1.0f, 1.0f), 0.7f);
		AkSoundEngine.SetRTPCValue("handle_speed", leverSoundPitch);
		// reached bottom
		if (leverBall.transform.localPosition.y <= tempLeverBallExtents.x + 1.0f && !reachedBottom)
		{
			// Bottom impact plays once per arrival.
			reachedBottom = true;
			AkSoundEngine.SetRTPCValue("handle_dynamic", Mathf.Abs(leverSoundPitch));
			AkSoundEngine.PostEvent("slot_handle_impact_1", GameManager.Instance.gameObject);
		}
		// Re-arms only 30 units above the bottom, so jitter at the stop doesn't replay the sound.
		if (leverBall.transform.localPosition.y > tempLeverBallExtents.x + 30.0f && reachedBottom) reachedBottom = false;
		// reached top
		if (leverBall.transform.localPosition.y >= tempLeverBallExtents.y - 1.0f && !reachedTop)
		{
			// Top impact plays once per arrival.
			reachedTop = true;
			AkSoundEngine.SetRTPCValue("handle_dynamic", Mathf.Abs(leverSoundPitch));
			AkSoundEngine.PostEvent("slot_handle_impact_2", GameManager.Instance.gameObject);
		}
		// Re-arms only 30 units below the top.
		if (leverBall.transform.localPosition.y < tempLeverBallExtents.y - 30.0f && reachedTop) reachedTop = false;
		
		// check if arrows are to be shown
		if (!canvas.interactable || spinCount.text == "0")
		{
			// The text comparison ties the arrows to the count UpdateSpinLabel last wrote.
			foreach(Image arrow in arrows) arrow.enabled = false;
		}
		else
		{
			foreach(Image arrow in arrows) arrow.enabled = true;
		}
	}
	
	// config shop
	private void SetShopOpen()
	{
		// Animates and plays the sound only if the shutter is not already at 1200, so repeated
		// calls don't restart the tween.
		if (shutter.anchoredPosition.y < 1200.0f)
		{
			shutterTime = 0.0f;
			shutterStart = shutter.anchoredPosition.y;
			shutterTarget = 1200.0f;
			AkSoundEngine.PostEvent("shutter_open", GameManager.Instance.gameObject);	
		}
	}
	/// <summary>
	/// Closing eases toward 0 without a sound.
	/// </summary>
	private void SetShopClosed()
	{
		shutterTime = 0.0f;
		shutterStart = shutter.anchoredPosition.y;
		shutterTarget = 0.0f;
	}
	private void ForceOpenShop()
	{
		// shutterTime = 1 makes the next FixedUpdate land at 1200 at once, with no animation.
		shutterTime = 1.0f;
		shutterStart = shutter.anchoredPosition.y;
		shutterTarget = 1200.0f;
	}	
	
	public void SpinSlot()
	{
		// A pending top-bar reset from the previous payout is dropped so it can't fire mid-spin.
		CancelInvoke("RevertToCoinBar");
		// No stored spins: only unlock, which also recovers from a tap-pull on an empty machine.
		if (ObscuredPrefs.GetInt("slot_spins") == 0) 
		{
			canvas.interactable = true;
			return;
		}
		// if already in slot process return
		if (slotProcessActive)
		{
			// A second request while running keeps input locked and does nothing else.
			canvas.interactable = false;
			GameManager.Instance.guiElements.inputBlocker.SetActive(true);
			return;
		}
		// The lock is taken before the spin is spent; SlotProcess releases it.
		slotProcessActive = true;
		doneShopping = true;
		canvas.interactable = false;
		GameManager.Instance.guiElements.inputBlocker.SetActive(true);
		// decrease spin count
		ObscuredPrefs.SetInt("slot_spins", ObscuredPrefs.GetInt("slot_spins") - 1);
		// The ghost shows the count from before this decrement rising away.
		StartCoroutine(UpdateSpinLabel(true));
		// decide prize and update ui 
		StartCoroutine("SlotProcess");
		// The tutorial darken started by FadeInTutorialMode fades out on the first spin.
		if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tutorial) DisableTutorialDarken();
	}
	
	// get a random prize from the prize os da casino
	KeyValuePair<string, int> GetPrize()
	{
		// Before the first-time tutorial is done, each spin pays a fixed 20 cash. Otherwise a roll
		// in 0 to 1 walks the cumulative odds: 0.6 passes 0.227 and 0.517 and stops under 0.767,
		// giving index 2, and the Prize with id 2 supplies the result through ExtractRandomPrize.
		if (ObscuredPrefs.GetInt("tutorial_firstTime") == 0) return new KeyValuePair<string,int>("cash",20);
		// roll dice between 0 and 1
		ObscuredFloat _diceRoll = UnityEngine.Random.Range(0.0f, 1.0f);
		// add all the probabilities to see interval
		float _intervalTop = (float)prizeProbabilities[0];
		// get probabilities from list until dice is matched
		int _i = 0;
		while (_diceRoll >= _intervalTop) _intervalTop += (float)prizeProbabilities[++_i]; 
		// once matched, we know the index of the prize to use
		foreach(Prize _possiblePrize in possiblePrizes) if ((int)_possiblePrize.id == _i) return _possiblePrize.ExtractRandomPrize();
		// Reached only if no Prize has the rolled id; the empty key matches no case in
		// SlotProcess, so no reel target is set and nothing is paid.
		GameManager.Instance.Log("Error: no prize extracted. Please check prize list and probability.");
		return new KeyValuePair<string,int>(string.Empty,0);
	}
	
	// pick the prize, spin the reels and pay out
	private IEnumerator SlotProcess()
	{
		// Runs with input locked by SpinSlot; both branches at the end release the lock.
		GoogleAnalyticsV4.instance.LogEvent("Slot", "Spin", GameManager.Instance.GetPlayerLevel().ToString(), 0);
		// prize has already been chosen, have to show it in the reels
		KeyValuePair<string,int> prizeWon = GetPrize();
		GoogleAnalyticsV4.instance.LogEvent("Slot", "Won " + prizeWon.Key, prizeWon.Value.ToString("N0"), 0);
		GameManager.Instance.Log("Prize has been selected. Type: " + prizeWon.Key + ", value: " + prizeWon.Value + ".");
		
		// fill in correct number in right reel
		switch(prizeWon.Key) 
		{
			// Each prize type has its own three-symbol stop pattern; the reels land on these
			// numbers once switched to TARGET.
			case "coin":
				reel_1.targetNumber = 1;
				reel_2.targetNumber = 2;
				reel_3.targetNumber = 1;
				break;
			case "cash":
				reel_1.targetNumber = 2;
				reel_2.targetNumber = 4;
				reel_3.targetNumber = 3;
				break;
			case "energy":
				reel_1.targetNumber = 3;
				reel_2.targetNumber = 1;
				reel_3.targetNumber = 5;
				break;
			case "freeplay":
				reel_1.targetNumber = 4;
				reel_2.targetNumber = 5;
				reel_3.targetNumber = 2;
				break;
			case "spin":
				reel_1.targetNumber = 5;
				reel_2.targetNumber = 3;
				reel_3.targetNumber = 4;
				break;
		}
		// clear value
		prizeValue.text = string.Empty;
		// start visuals
		reel_1.state = GUIReel.SlotState.SPIN;
		reel_2.state = GUIReel.SlotState.SPIN;
		reel_3.state = GUIReel.SlotState.SPIN;
		AkSoundEngine.PostEvent("reel_start", GameManager.Instance.gameObject);
		
		// round off reels to a stop
		yield return new WaitForSeconds(2.5f);
		// Reels stop left to right 0.5 s apart after 2.5 s of spinning; with the final 0.4 s wait
		// the payout comes 4.0 s after the start.
		reel_1.state = GUIReel.SlotState.TARGET;
		yield return new WaitForSeconds(0.1f);
		AkSoundEngine.PostEvent("slot_reel_end_1", GameManager.Instance.gameObject);
		yield return new WaitForSeconds(0.4f);
		reel_2.state = GUIReel.SlotState.TARGET;
		yield return new WaitForSeconds(0.1f);
		AkSoundEngine.PostEvent("slot_reel_end_2", GameManager.Instance.gameObject);
		yield return new WaitForSeconds(0.4f);
		reel_3.state = GUIReel.SlotState.TARGET;
		yield return new WaitForSeconds(0.1f);
		AkSoundEngine.PostEvent("slot_reel_end_3", GameManager.Instance.gameObject);
		AkSoundEngine.PostEvent("reel_stop", GameManager.Instance.gameObject);
		yield return new WaitForSeconds(0.4f);
		
		// apply real values and log actions efficiently
		switch(prizeWon.Key) 
		{
			case "coin":
				// Payout per type: balance, lifetime log and slot-win log each grow by the amount,
				// the matching bar is shown and the top bar refreshed.
				ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins") + prizeWon.Value);
				ObscuredPrefs.SetInt("log_coinsAbsolute", ObscuredPrefs.GetInt("log_coinsAbsolute") + prizeWon.Value);
				prizeValue.text = "x" + prizeWon.Value;
				ActivateBar(coinBar);
				GameManager.Instance.guiElements.topBar.RefreshCoins();
				ObscuredPrefs.SetInt("log_slotWonCoins", ObscuredPrefs.GetInt("log_slotWonCoins") + prizeWon.Value);
				break;
			case "cash":
				ObscuredPrefs.SetInt("user_cash", ObscuredPrefs.GetInt("user_cash") + prizeWon.Value);
				ObscuredPrefs.SetInt("log_cashAbsolute", ObscuredPrefs.GetInt("log_cashAbsolute") + prizeWon.Value);
				// Cash also gets a local transaction record for the won amount.
				BackendManager.Instance.GenerateLocalTransaction(prizeWon.Value);
				prizeValue.text = "x" + prizeWon.Value;
				ActivateBar(cashBar);
				GameManager.Instance.guiElements.topBar.RefreshCash();
				ObscuredPrefs.SetInt("log_slotWonCash", ObscuredPrefs.GetInt("log_slotWonCash") + prizeWon.Value);
				break;
			case "energy":
				ObscuredPrefs.SetInt("user_energy", ObscuredPrefs.GetInt("user_energy") + prizeWon.Value);
				ObscuredPrefs.SetInt("log_energyAbsolute", ObscuredPrefs.GetInt("log_energyAbsolute") + prizeWon.Value);
				prizeValue.text = "x" + prizeWon.Value;
				ActivateBar(energyBar);
				GameManager.Instance.guiElements.topBar.RefreshEnergy();
				ObscuredPrefs.SetInt("log_slotWonEnergy", ObscuredPrefs.GetInt("log_slotWonEnergy") + prizeWon.Value);
				break;
			case "spin":
				// only incement value cause updatespinlabel will check it and show ghost spin
				ObscuredPrefs.SetInt("slot_spins", ObscuredPrefs.GetInt("slot_spins") + prizeWon.Value);
				prizeValue.text = "x" + prizeWon.Value;
				// A won spin raises the count, so no ghost; the label and lever extents refresh.
				StartCoroutine(UpdateSpinLabel(false));
				break;
			case "freeplay":
				// Passes 60 times the prize value, e.g. 15 gives 900.
				FuelManager.Instance.ActivateFreePlay(60 * prizeWon.Value);
				// Uses the fuel bar reached through guiElements.shopView.
				ActivateBar(GameManager.Instance.guiElements.shopView.fuelBar);
				prizeValue.text = string.Format(LanguageManager.Instance.GetLocalizedString("pr_shop_freeminutes_1p"), prizeWon.Value.ToString());
				ObscuredPrefs.SetInt("log_slotWonFuel", ObscuredPrefs.GetInt("log_slotWonFuel") + prizeWon.Value);
				break;
		}
		
		// The top bar returns to coins 3 s after payout unless SpinSlot or ActivateBar cancels it
		// first.
		Invoke("RevertToCoinBar", 3.0f);
		
		// wait a sec then continue
		yield return new WaitForSeconds(1.0f);
		
		// if first-time player
		if (ObscuredPrefs.GetInt("tutorial_firstTime") == 0)
		{
			// save today
			DateTime today = TimeManager.Instance.GetDateTime();
			// Day stamp as one integer, Year × 365 + DayOfYear, stored as a string under
			// slot_playDays.
			int currentDay = today.Year * 365 + today.DayOfYear;
			ObscuredPrefs.SetString("slot_playDays", currentDay.ToString());
			yield return new WaitForSeconds(0.8f);
			// The dialog's OK callback starts TutorialToMenu, while GoBackTutorial closes this
			// screen right away.
			GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_intro_10"), string.Empty, null, LanguageManager.Instance.GetLocalizedString("ok"));
			GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Girl, delegate { StartCoroutine("TutorialToMenu");});
			
			// release player for code cleanliness
			canvas.interactable = true;
			// Input is released before leaving so the next visit starts unlocked.
			GameManager.Instance.guiElements.inputBlocker.SetActive(false);
			slotProcessActive = false;
			// show him the way out (this overrides almost everything)
			GoBackTutorial();
		}
		else
		{
			// reset shop
			SetShopOpen();
			// The lock is held 0.2 s more while the shutter starts opening.
			yield return new WaitForSeconds(0.2f);
			
			canvas.interactable = true;
			GameManager.Instance.guiElements.inputBlocker.SetActive(false);
			slotProcessActive = false;
		}
	}
	
	/// <summary>
	/// Refreshes the count, optionally plays the ghost, then sets the label angle and lever range
	/// from the stored spins.
	/// </summary>
	public IEnumerator UpdateSpinLabel(bool showGhost)
	{
		ObscuredInt spins = ObscuredPrefs.GetInt("slot_spins");
		spinCount.text = spins.ToString();
		if (showGhost) 
		{
			// The ghost shows spins + 1, the count before SpinSlot's decrement.
			spinCountGhost.text = (spins + 1).ToString();
			spinCountGhost.transform.localPosition = Vector3.zero;
			spinCountGhost.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			spinCountGhost.gameObject.SetActive(true);
			ghostDisappear = true;
			// For this second FixedUpdate moves and fades the ghost.
			yield return new WaitForSeconds(1.0f);
			ghostDisappear = false;
			spinCountGhost.gameObject.SetActive(false);
		}
		
		// Zero spins tilt the label to 95 and, with the default extents, shrink lever travel to
		// 196.5 to 393. With showGhost this happens a second after the count changes.
		if (spins > 0) 
		{
			spinLabelTargetAngle = 0.0f;
			tempLeverBallExtents = leverBallExtents;
		}
		else 
		{
			spinLabelTargetAngle = 95.0f;
			tempLeverBallExtents = new Vector2(leverBallExtents.y / 2, leverBallExtents.y);
		}
		// Yields one more time, then the coroutine ends.
		yield return true;
	}
	
	private void CycleArrows()
	{
		// Five-state loop run every 0.2 s: the bright arrow moves 0, 1, 2 with trails at 0.5 and
		// 0.1 alpha, then all fade, so one pass takes 1 s.
		switch(arrowCounter)
		{
			case 0:
				arrows[0].color = Color.white;
				arrows[1].color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
				arrows[2].color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
				arrowCounter = 1;
				break;
			case 1:
				arrows[0].color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
				arrows[1].color = Color.white;
				arrows[2].color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
				arrowCounter = 2;
				break;
			case 2:
				arrows[0].color = new Color(1.0f, 1.0f, 1.0f, 0.1f);
				arrows[1].color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
				arrows[2].color = Color.white;
				arrowCounter = 3;
				break;
			case 3:
				arrows[0].color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
				arrows[1].color = new Color(1.0f, 1.0f, 1.0f, 0.1f);
				arrows[2].color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
				arrowCounter = 4;
				break;
			case 4:
				arrows[0].color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
				arrows[1].color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
				arrows[2].color = new Color(1.0f, 1.0f, 1.0f, 0.1f);
				arrowCounter = 0;
				break;
		}
	}
	
	/// <summary>
	/// Slides main back into view from -shopSize to 0; returns at once if main is already showing,
	/// so calling it on every open is harmless.
	/// </summary>
	public void SelectMainShop()
	{
		// check if anything is currently playing
		if (showMain) return;
		// play sound
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		// init
		showMain = true;
		// vanish back button
		backButton.DoFadeOut();
		// scroll right
		shopStart = -shopSize;
		shopEnd = 0.0f;
		shopTime = 0.0f;
		// restore coin bar
		ActivateBar(coinBar);
	}
	/// <summary>
	/// Blocked while a section is showing, in the first 0.1 s of a shutter tween, or in tutorial
	/// mode; InsertCoin lands here when coins run short.
	/// </summary>
	public void SelectCoinsShop()
	{
		// can't go back in tutorial mode
		if (!showMain || shutterTime < 0.1f || GameManager.Instance.currentGameMode == GameManager.GameMode.Tutorial) return;
		
		shopCoin.SetActive(true);
		shopCash.SetActive(false);
		shopFuel.SetActive(false);
		shopEnergy.SetActive(false);
		GoToShopAnimation();
		ActivateBar(coinBar);
	}
	public void SelectCashShop()
	{
		// Clears the input blocker before the guards, so BuyEnergy's delayed call unlocks input
		// even if a guard then returns.
		GameManager.Instance.guiElements.inputBlocker.SetActive(false);
		// can't go back in tutorial mode
		if (!showMain || shutterTime < 0.1f || GameManager.Instance.currentGameMode == GameManager.GameMode.Tutorial) return;
		
		shopCoin.SetActive(false);
		shopCash.SetActive(true);
		shopFuel.SetActive(false);
		shopEnergy.SetActive(false);
		GoToShopAnimation();
		ActivateBar(cashBar);
	}
	public void SelectFuelShop()
	{
		// can't go back in tutorial mode
		if (!showMain || shutterTime < 0.1f || GameManager.Instance.currentGameMode == GameManager.GameMode.Tutorial) return;
		
		// Fuel items are refreshed before the section shows.
		CheckFuelAvailability();
		shopCoin.SetActive(false);
		shopCash.SetActive(false);
		shopFuel.SetActive(true);
		shopEnergy.SetActive(false);
		GoToShopAnimation();
		ActivateBar(fuelBar);
	}
	public void SelectEnergyShop()
	{
		// can't go back in tutorial mode
		if (!showMain || shutterTime < 0.1f || GameManager.Instance.currentGameMode == GameManager.GameMode.Tutorial) return;
		
		shopCoin.SetActive(false);
		shopCash.SetActive(false);
		shopFuel.SetActive(false);
		shopEnergy.SetActive(true);
		GoToShopAnimation();
		ActivateBar(cashBar);
	}
	// needed cause multiple scripts go here
	void GoToShopAnimation()
	{
		// Shared slide for all four section selectors: main moves from 0 to -shopSize and the
		// sections follow in from the right.
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		// show back button
		backButton.DoFadeIn();
		// init
		showMain = false;
		shopStart = 0.0f;
		shopEnd = -shopSize;
		shopTime = 0.0f;
	}
	// show and hide tutorial darken
	private void EnableTutorialDarken()
	{
		tutorialDarkenGroup.gameObject.SetActive(true);
		tutorialDarkenGroup.alpha = 0.0f;
		// About 60 steps a second at +0.05 alpha each; it stops at 0.6 after 12 steps, roughly 0.2
		// s.
		InvokeRepeating("DoEnableDarken", 0.0f, 0.0166666668f);
	}
	private void DoEnableDarken()
	{
		tutorialDarkenGroup.alpha += 0.05f;
		if (tutorialDarkenGroup.alpha >= 0.6f) CancelInvoke("DoEnableDarken");
	}
	private void DisableTutorialDarken()
	{
		// The fade-in is cancelled first so the two repeats don't fight over alpha.
		CancelInvoke("DoEnableDarken");
		InvokeRepeating("DoDisableDarken", 0.0f, 0.0166666668f);
	}
	private void DoDisableDarken()
	{
		tutorialDarkenGroup.alpha -= 0.05f;
		if (tutorialDarkenGroup.alpha <= 0.0f) 
		{
			// The group is deactivated once fully transparent.
			tutorialDarkenGroup.gameObject.SetActive(false);
			CancelInvoke("DoDisableDarken");
		}
	}
	// activate bar at top
	public void ActivateBar(GameObject barToActivate)
	{
		// Pending reverts are cancelled so a delayed revert can't override this choice; the four
		// own bars are hidden and then the given one shown.
		CancelInvoke("RevertToCoinBar");
		CancelInvoke("RevertToCashBar");
		coinBar.SetActive(false);
		cashBar.SetActive(false);
		fuelBar.SetActive(false);
		energyBar.SetActive(false);
		barToActivate.SetActive(true);
	}
	/// <summary>
	/// Invoked by name after a delay following payouts and purchases.
	/// </summary>
	private	void RevertToCoinBar()
	{
		ActivateBar(coinBar);
	}
	private	void RevertToCashBar()
	{
		ActivateBar(cashBar);
	}
	// exit tutorial
	private IEnumerator TutorialToMenu()
	{
		// load menu
		yield return StartCoroutine(GameManager.Instance.DoLoadLevel( GameManager.Instance.GetRandomRacetrack(), true, true, false ));
		// Runs once the level-load coroutine finishes; then the menu's bars and effects fade in.
		GameManager.Instance.CloseLoadingScreen(false);
		
		AkSoundEngine.PostEvent("menu_start", GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.topBar.RefreshCoins();
		GameManager.Instance.guiElements.topBar.RefreshCash();
		GameManager.Instance.guiElements.topBar.RefreshEnergy();
		GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
		GameManager.Instance.guiElements.effectsVignette.FadeIn();
		GameManager.Instance.guiElements.topBar.FadeIn();
		GameManager.Instance.guiElements.bottomBar.FadeIn();
		GameManager.Instance.guiElements.scrollerMainMenu.FadeIn();
	}

	public void CheckAd()
	{
		// enable or disable ad in shop; if player has full fuel, disable ad fuel tank
		if (UnityAdsManager.Instance.CheckAdReady())
		{
			foreach(GameObject element in adElements) element.SetActive(true);
		}
		else
		{
			foreach(GameObject element in adElements) element.SetActive(false);
		}
		
		// Full fuel hides the fuel ad on top of the loop above; this step only ever hides it.
		if (ObscuredPrefs.GetInt("user_fuel") >= FuelManager.Instance.maxFuelTanks)
		{
			fuelAdElement.SetActive(false);
		}
	}
	/// <summary>
	/// Hides items that can't be bought now: the free-play button while free play is on, the
	/// half-time item while active, the XL tank while any pack remains.
	/// </summary>
	public void CheckFuelAvailability()
	{
		// if active, hide fuel free plan
		if (ObscuredPrefs.GetInt("user_fuelFreePlay") == 1) fuelShopButton.SetActive(false);
		else fuelShopButton.SetActive(true);
		// if active, hide fuel half time
		if (ObscuredPrefs.GetInt("user_fuelHalfTime") == 1) fuelItemHalfTime.SetActive(false);
		else fuelItemHalfTime.SetActive(true);
		// if there is already an active xl tank, hide XL tank
		if (ObscuredPrefs.GetInt("user_fuelPacks") > 0) fuelItemXL.SetActive(false);
		else fuelItemXL.SetActive(true);
	}
	// buy item
	public void BuyCoin(string id)
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		// Ids ending in _0 play an ad for the matching currency; any other id goes to the purchase
		// manager. doneShopping is set either way.
		doneShopping = true;
		if (id == "coin_0") UnityAdsManager.Instance.ShowAd(UnityAdsManager.Prize.Coin);
		else PurchaseManager.Instance.StartPurchase(id);
	}
	public void BuyCash(string id)
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		doneShopping = true;
		// Same routing as BuyCoin, for cash.
		if (id == "buck_0") UnityAdsManager.Instance.ShowAd(UnityAdsManager.Prize.Cash);
		else PurchaseManager.Instance.StartPurchase(id);
	}
	public void BuyFuel(string id)
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		doneShopping = true;
		// Same routing as BuyCoin, for fuel.
		if (id == "fuel_0") UnityAdsManager.Instance.ShowAd(UnityAdsManager.Prize.Fuel);
		else PurchaseManager.Instance.StartPurchase(id);
	}
	public void BuyEnergy(string id)
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		doneShopping = true;
		// prepare values
		ObscuredInt greenEnergy = 0;
		ObscuredInt cashCost = 0;
		// Energy packs priced in cash: id 0 gives 1 for 5, 1 gives 5 for 23, 2 gives 10 for 43, 3
		// gives 15 for 60, 4 gives 25 for 90. An unknown id keeps both at 0, passes the check, and
		// adds and charges 0.
		switch(id)
		{
			case "0": greenEnergy = 1;  cashCost = 5; break;
			case "1": greenEnergy = 5;  cashCost = 23; break;
			case "2": greenEnergy = 10; cashCost = 43; break;
			case "3": greenEnergy = 15; cashCost = 60; break;
			case "4": greenEnergy = 25; cashCost = 90; break;
		}
		
		// Short of cash: lock input, slide back to main, and open the cash section 0.3 s later;
		// SelectCashShop clears the lock.
		if ((int)ObscuredPrefs.GetInt("user_cash") < cashCost)
		{
			GameManager.Instance.guiElements.inputBlocker.SetActive(true);
			SelectMainShop();
			Invoke("SelectCashShop", 0.3f);
		}
		else
		{
			ObscuredPrefs.SetInt("user_energy", ObscuredPrefs.GetInt("user_energy") + greenEnergy);
			ObscuredPrefs.SetInt("log_energyAbsolute", ObscuredPrefs.GetInt("log_energyAbsolute") + greenEnergy);
			ObscuredPrefs.SetInt("user_cash", ObscuredPrefs.GetInt("user_cash") -  cashCost);
			// The transaction gets the negative cost, mirroring the positive amount used for cash
			// wins.
			BackendManager.Instance.GenerateLocalTransaction(-cashCost);
			GoogleAnalyticsV4.instance.LogEvent("Purchase", "Energy " + id, GameManager.Instance.GetPlayerLevel().ToString(), 0);
			ActivateBar(energyBar);
			// The energy bar shows for 2 s, then cash returns; the sound and top-bar refresh
			// follow in RefreshEnergy after 0.5 s.
			Invoke("RevertToCashBar", 2.0f);
			
			AkSoundEngine.PostEvent("cash_register_play", GameManager.Instance.gameObject);
			Invoke("RefreshEnergy", 0.5f);
		}
	}
	private void RefreshEnergy()
	{
		AkSoundEngine.PostEvent("energy_play", GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.topBar.RefreshCash();
		// Cash refreshes now; the top bar's energy refresh waits another 0.2 s.
		GameManager.Instance.guiElements.topBar.Invoke("RefreshEnergy", 0.2f);
	}
	// fades in menu
	public void FadeIn(GameObject previousPage)
	{
		// Remembered so GoBack reopens this page instead of the last menu page.
		previousOpenedPage = previousPage;
		prizeValue.text = string.Empty;
		// After the first visit the shutter snaps open; on the first visit ContinueFadeIn animates
		// it.
		if (ObscuredPrefs.GetInt("tutorial_shop") == 1) ForceOpenShop();
		ContinueFadeIn();
	}
	// called when spin is won.
	// show visuals: it is currently in the prize section
	public void FadeIn(bool getFreeSpin)
	{
		// Free-spin entry keeps the daily-spin text and doesn't force the shutter open.
		if (getFreeSpin) prizeValue.text = LanguageManager.Instance.GetLocalizedString("pr_shop_dailyspin");
		else 
		{
			prizeValue.text = string.Empty;
			if (ObscuredPrefs.GetInt("tutorial_shop") == 1) ForceOpenShop();
		}
		if (GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
		{
			GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
			GameManager.Instance.guiElements.effectsVignette.FadeIn();
		}
		GameManager.Instance.guiElements.effectsBGWindow.FadeIn();
		
		ContinueFadeIn();
	}
	// called when an all-new free player is in shop for the first time.
	// show visuals: it is not in prize section.
	public void FadeInTutorialMode()
	{
		// Tutorial entry: grants one spin, skips ContinueFadeIn (no price, ad or shop setup), and
		// fades the darken in 0.5 s later.
		prizeValue.text = LanguageManager.Instance.GetLocalizedString("pr_shop_dailyspin");
		// give him a spin.
		ObscuredPrefs.SetInt("slot_spins", ObscuredPrefs.GetInt("slot_spins") + 1);
		
		GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
		GameManager.Instance.guiElements.effectsVignette.FadeIn();
		GameManager.Instance.guiElements.effectsBGWindow.FadeIn();
		
		StartCoroutine(UpdateSpinLabel(false));
		// activate animation handle and start visuals
		animationHandle.SetActive(true);
		animator.DoFadeIn();
		// start visuals
		AkSoundEngine.PostEvent("environment_off", GameManager.Instance.gameObject);
		AkSoundEngine.PostEvent("menu_slot", GameManager.Instance.gameObject);
		AkSoundEngine.PostEvent("slot_handle_start", GameManager.Instance.gameObject);
		if (GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial) AkSoundEngine.PostEvent("menu_start", GameManager.Instance.gameObject);
		// Arrow loop runs until GoBack or GoBackTutorial cancels it.
		InvokeRepeating("CycleArrows", 0.0f, 0.2f);
		// activate darken material after a sec
		Invoke("EnableTutorialDarken", 0.5f);
	}
	void ContinueFadeIn()
	{
		// Common tail of both FadeIn overloads.
		GameManager.Instance.guiElements.topBar.FadeOut();
		GameManager.Instance.guiElements.bottomBar.FadeOut();
		GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeOut", SendMessageOptions.DontRequireReceiver);
		GameManager.Instance.DisableShadows();
		StartCoroutine(UpdateSpinLabel(false));
		backButton.gameObject.SetActive(true);
		backButton.DoFadeOut();
		// activate animation handle and start visuals
		animationHandle.SetActive(true);
		animator.DoFadeIn();
		// Reset so only actions in this visit trigger the login on exit.
		doneShopping = false;
		// get amount of coins inserted
		coinsInsertedToday = ObscuredPrefs.GetInt("slot_coinsToday");
		GameManager.Instance.Log(coinsInsertedToday + " coins inserted today in the slot machine.");
		// The price reflects purchases already recorded in slot_coinsToday.
		CalculateSpinCost();
		// check if ad is enabled
		CheckAd();
		// check if fuel packs are available
		CheckFuelAvailability();
		// back to main shop section
		SelectMainShop();
		// start visuals
		AkSoundEngine.PostEvent("environment_off", GameManager.Instance.gameObject);
		AkSoundEngine.PostEvent("menu_slot", GameManager.Instance.gameObject);
		AkSoundEngine.PostEvent("slot_handle_start", GameManager.Instance.gameObject);
		if (GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial) AkSoundEngine.PostEvent("menu_start", GameManager.Instance.gameObject);
		// Restarts the arrow loop for this visit.
		InvokeRepeating("CycleArrows", 0.0f, 0.2f);
		
		// if first time player has not opened shop, show tutorial over shop
		if (ObscuredPrefs.GetInt("tutorial_shop") == 0)
		{
			// First visit: block input, open the shutter after 0.5 s and the tutorial dialog after
			// 1.7 s. The flag is set now, so later visits skip this and FadeIn snaps the shutter
			// open.
			GameManager.Instance.guiElements.inputBlocker.SetActive(true);
			Invoke("SetShopOpen", 0.5f);
			Invoke("OpenTutorial", 1.7f);
			ObscuredPrefs.SetInt("tutorial_shop", 1);
		}
	}
	public void OpenTutorial()
	{
		// Releases the blocker set in ContinueFadeIn before showing two dialog pages.
		GameManager.Instance.guiElements.inputBlocker.SetActive(false);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_shop_1") + "\n\n" + LanguageManager.Instance.GetLocalizedString("pr_tut_shop_2"), string.Empty, null, string.Empty);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_shop_3"), string.Empty, null, LanguageManager.Instance.GetLocalizedString("ok"));
		GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Girl, null);	
	}
	public void GoBack()
	{
		// Back is ignored in tutorial mode; GoBackTutorial is the way out there.
		if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tutorial) return;
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		// kill arrow cycles
		CancelInvoke("CycleArrows");
		AkSoundEngine.PostEvent("menu_main", GameManager.Instance.gameObject);
		if (GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial) AkSoundEngine.PostEvent("menu_end", GameManager.Instance.gameObject);
		// Returns to the page that opened the shop if one was passed; otherwise restores the
		// menu's environment, page and scroller position.
		if (previousOpenedPage) 
		{
			previousOpenedPage.SendMessage("FadeIn", SendMessageOptions.DontRequireReceiver);
			previousOpenedPage = null;
		}
		else
		{
			AkSoundEngine.PostEvent("environment_on", GameManager.Instance.gameObject);
			GameManager.Instance.EnableShadows();
			if (GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
			{
				GameManager.Instance.guiElements.effectsCheckboard.FadeOut();
				GameManager.Instance.guiElements.effectsVignette.FadeOut();
			}
			GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeIn", SendMessageOptions.DontRequireReceiver);
			GameManager.Instance.guiElements.lastOpenedPage.SendMessage("SetScrollerPosition", (int)GameManager.Instance.guiElements.lastScrollerPosition, SendMessageOptions.DontRequireReceiver);
			GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
		}
		FadeOut();
		AkSoundEngine.PostEvent("slot_handle_stop", GameManager.Instance.gameObject);
		
		// Any spin or purchase this visit triggers a backend login, run as a coroutine on
		// BackendManager rather than on this component.
		if (doneShopping) BackendManager.Instance.StartCoroutine(
			BackendManager.Instance.NET_Login(false, false));
	}
	/// <summary>
	/// Tutorial exit: like GoBack without a previous page, restoring the environment and all three
	/// effects unconditionally.
	/// </summary>
	private void GoBackTutorial()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		// kill arrow cycles
		CancelInvoke("CycleArrows");
		AkSoundEngine.PostEvent("menu_main", GameManager.Instance.gameObject);
		AkSoundEngine.PostEvent("menu_end", GameManager.Instance.gameObject);
		AkSoundEngine.PostEvent("environment_on", GameManager.Instance.gameObject);
		// restore camera
		GameManager.Instance.guiElements.effectsCheckboard.FadeOut();
		GameManager.Instance.guiElements.effectsVignette.FadeOut();
		GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
		FadeOut();
		AkSoundEngine.PostEvent("slot_handle_stop", GameManager.Instance.gameObject);
	}
	private void FadeOut() { animator.DoFadeOut(); }

	void Update()
	{
		// Escape exits only while the screen is open, its fade-in has settled and no input blocker
		// is up, so it can't cut into a spin or a tutorial step.
		if (animator.gameObject.activeInHierarchy && 
			animator.animStatus == GUIAnimator.AnimStatus.IdleTarget && 
		    Input.GetKeyDown(KeyCode.Escape) && 
		    !GameManager.Instance.guiElements.inputBlocker.activeSelf) GoBack();
	}
}
