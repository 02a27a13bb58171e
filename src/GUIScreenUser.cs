using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Hashtable = System.Collections.Hashtable;
using ArrayList = System.Collections.ArrayList;

using UnityEngine.UI;
using UnityEngine.EventSystems;

using CodeStage.AntiCheat.ObscuredTypes;
using System.Globalization;

#if !UNITY_IOS && !UNITY_ANDROID && !UNITY_WP8 && !UNITY_WP8_1
using DG.DeInspektor.Attributes;
#endif

public class GUIScreenUser : MonoBehaviour {
	[HeaderAttribute("Car area and camera")]
	public GUISnapScroller snap;
	public ScrollRect scrollRect;
	public GameObject carScroller;
	public GameObject carEntry;
	public Image carBorder;

	public RectTransform targetSizeTransform;
	public RectTransform referenceTransform;
	public Material carStandard;
	public Material carHidden;

	[HeaderAttribute("Car stats")]
	public Sprite tick_on;
	public Sprite tick_off;
	public Transform gripContainer;
	public Transform suspsContainer;
	public Transform accelContainer;
	public Transform brakeContainer;
	public Transform speedContainer;

	[HeaderAttribute("Usage buttons")]
	public GameObject buttonSelected;
	public GameObject buttonUse;
	public GameObject buttonPrice;
	public GameObject buttonLocked;
	public GameObject buttonBuy;
	public CanvasGroup buttonBuyCanvas;
	public Text price;
	public Image priceIcon;
	public Sprite spriteCoin;
	public Sprite spriteCash;

	[HeaderAttribute("User data")]
	public Text userName;
	public Text userID;
	public Image userExperience;
	public RawImage userFlag;
	public RawImage userProfilePic;
	public Text userLevel;
	public Text expCounter;
	public Text levelDescription;

	[HeaderAttribute("Game statistics")]
	public Text totalKms;
	public Text wonRacesSingle;
	public Text wonRacesChallenge;
	public Text wonRacesTournament;
	public Text ownedCars;

	[HeaderAttribute("Stat arrow")]
	public RectTransform statArrow;
	public RectTransform statArrowShadow;
	public Image statArrowImage;
	public Sprite statArrow_1;
	public Sprite statArrow_2;
	public Sprite statArrow_3;
	public Sprite statArrow_4;
	public Sprite statArrow_5;

	[HeaderAttribute("UI camera")]
	public GameObject UICameraObject;
	public Camera UICamera;

	[HeaderAttribute("Texts")]
	public Text textWheels;
	public Text textSuspension;
	public Text textBrakes;
	public Text textAcceleration;
	public Text textSpeed;
	public Text textUse;
	public Text textSelected;
	public Text textBuy;
	public Text textLocked;

	private ENTRYUserCar selectedEntryCar;

	[HideInInspector]
	public GameObject animationHandle;
	GUIAnimator animator;

	private float animPercent;
	private bool animFade;

	//===================================
	// Private
	//===================================
	void Start () {
		Localize();
	}

	void Localize(){
		LocalizeUserID();
		LocalizeLevelDescription();

		textWheels.text = LanguageManager.Instance.GetLocalizedString("pr_label_wheels");
		textSuspension.text = LanguageManager.Instance.GetLocalizedString("pr_label_suspension");
		textBrakes.text = LanguageManager.Instance.GetLocalizedString("pr_label_brakes");
		textAcceleration.text = LanguageManager.Instance.GetLocalizedString("pr_label_acceleration");
		textSpeed.text = LanguageManager.Instance.GetLocalizedString("pr_label_speed");

		textUse.text = LanguageManager.Instance.GetLocalizedString("pr_user_use").ToUpper();
		textSelected.text = LanguageManager.Instance.GetLocalizedString("pr_user_selected").ToUpper();
		textLocked.text = LanguageManager.Instance.GetLocalizedString("locked").ToUpper();
		textBuy.text = LanguageManager.Instance.GetLocalizedString("buy").ToUpper();
	}

	void LocalizeUserID(){
		if(ObscuredPrefs.GetString("user_idLogin") != string.Empty){
			userID.text = string.Format(LanguageManager.Instance.GetLocalizedString("pr_user_id_1p"), ObscuredPrefs.GetString("user_idLogin"));		
		}else{
			userID.text = string.Empty;
		}
	}

	void LocalizeLevelDescription(){
		int level = GameManager.Instance.GetPlayerLevel();
		levelDescription.text = string.Format(LanguageManager.Instance.GetLocalizedString("pr_user_level_1p"), level.ToString())+ " - " + LanguageManager.Instance.GetLocalizedString("pr_user_rank_"+level.ToString());		
	}

	void Awake () {
		animationHandle = transform.FindChild("AnimationHandle").gameObject;
		animator = animationHandle.GetComponent<GUIAnimator>();
	}

	public void SelectCoins(){
		FadeOut();
		Invoke("OpenCoins", 0.1f);
	}
	
	void OpenCoins(){
		GameManager.Instance.guiElements.shopView.gameObject.SetActive(true);
		GameManager.Instance.guiElements.shopView.FadeIn(gameObject);
		GameManager.Instance.guiElements.shopView.SelectCoinsShop();
	}

	public void SelectCash(){
		FadeOut();
		Invoke("OpenCash", 0.1f);
	}
	
	void OpenCash(){
		GameManager.Instance.guiElements.shopView.gameObject.SetActive(true);
		GameManager.Instance.guiElements.shopView.FadeIn(gameObject);
		GameManager.Instance.guiElements.shopView.SelectCashShop();
	}

	public void DoReset(){
		ObscuredPrefs.DeleteAll();
		ObscuredPrefs.Save();

		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();

		Invoke("ForceCrash", 0.1f);
	}

	void ForceCrash() {
		ArrayList nullList = null;
        nullList.Add("none");
	}

	public void UpdateUserData(){
		userName.text = GameManager.Instance.guiElements.bottomBar.playerName.text;

		LocalizeUserID();

		userLevel.text = GameManager.Instance.guiElements.bottomBar.playerLevel.text;
		userExperience.fillAmount = GameManager.Instance.guiElements.bottomBar.playerLevelBar.fillAmount;

		if(GameManager.Instance.GetPlayerLevel() < 100){
			expCounter.enabled = true;
			expCounter.text = GameManager.Instance.GetCurrentLevelExperience() + " / " + GameManager.Instance.GetExperienceNeeded();
		}else{
			expCounter.enabled = false;
		}

		LocalizeLevelDescription();

		//Country flag
		GameManager.Instance.guiElements.userView.userFlag.texture = BackendManager.Instance.GetPlayerFlag();

		//Avatar
		userProfilePic.texture = GameManager.Instance.guiElements.bottomBar.playerAvatar.texture;

		//Graphic indicator
		CalculatePlayerPerformance(true);

		//Statistics
		float myKMs = ObscuredPrefs.GetFloat("user_kms")*GameManager.Instance.metersMultiplier;

		if(ObscuredPrefs.GetInt("settings_miles") == 0){
			totalKms.text = myKMs.ToString("N1")+" "+LanguageManager.Instance.GetLocalizedString("pr_label_km");	
		}else{
			totalKms.text = GameManager.Instance.KmToMile(myKMs).ToString("N1")+" "+LanguageManager.Instance.GetLocalizedString("pr_label_mi");	
		}

		wonRacesSingle.text = ObscuredPrefs.GetInt("user_wonRaces").ToString("N0");
		wonRacesChallenge.text = ObscuredPrefs.GetInt("user_wonChallenges").ToString("N0");
		wonRacesTournament.text = ObscuredPrefs.GetInt("user_wonTournaments").ToString("N0");

		int ownedCount = 0;
		foreach(Transform car in carScroller.transform){
			if(car.GetComponent<ENTRYUserCar>().playerCar){
				ownedCount++;
			}
		}

		ownedCars.text = ownedCount.ToString("N0");
	}

	void UpdateCarEntries(){
		foreach(Transform car in carScroller.transform){
			car.GetComponent<ENTRYUserCar>().UpdateEntry();
		}

		if(scrollRect && carScroller.transform.childCount > 0){
			int index = Mathf.Clamp(Mathf.RoundToInt((1f - scrollRect.verticalNormalizedPosition)*(carScroller.transform.childCount-1)), 0, carScroller.transform.childCount-1);

			ENTRYUserCar newCar = carScroller.transform.GetChild(index).GetComponent<ENTRYUserCar>();
			if(selectedEntryCar){
				if(selectedEntryCar != newCar){
					UpdateCarPage(newCar);
				}
			}else{
				UpdateCarPage(newCar);
			}

			selectedEntryCar = newCar;

			if(selectedEntryCar.unlockMode == Car.UNLOCK_MODE.Coins){
				priceIcon.sprite = spriteCoin;
				price.text = selectedEntryCar.coinPrice.ToString("N0");
			}else{
				priceIcon.sprite = spriteCash;
				price.text = selectedEntryCar.cashPrice.ToString("N0");
			}
		}
	}

	public void SelectCar(){
		AkSoundEngine.PostEvent ("click_play", GameManager.Instance.gameObject);
		ObscuredPrefs.SetInt("user_selectedCar", int.Parse(selectedEntryCar.selectedCarID));

		foreach(Transform car in carScroller.transform){
			car.GetComponent<ENTRYUserCar>().Deselect();
		}
		
		selectedEntryCar.Select();

		buttonUse.SetActive(false);
		buttonSelected.SetActive(true);
	}

	public void AskPurchase(){
		AkSoundEngine.PostEvent ("click_play", GameManager.Instance.gameObject);
		animFade = true;
		buttonBuy.SetActive(true);
		Invoke("RevertToPriceButton", 2f);
	}

	void RevertToPriceButton(){
		animFade = false;
	}

	void FixedUpdate(){
		if(!animator.gameObject.activeInHierarchy) return;

		if(animFade){
			animPercent += 0.1f;
		}else{
			animPercent -= 0.1f;
		}

		animPercent = Mathf.Clamp01(animPercent);
		buttonBuyCanvas.alpha = Mathf.SmoothStep(0, 1, animPercent);

		if(animPercent <= 0) buttonBuy.SetActive(false);
	}

	public float CalculatePlayerPerformance(bool setArrow){
		string performance = ObscuredPrefs.GetString("user_lastRaces");
		if(GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace) GameManager.Instance.Log("Reading performance list: "+performance+".");

		string[] singlePerformance = performance.Split(',');
		float value = 0f;

		for(int i=0; i<singlePerformance.Length; i++){
			value += float.Parse(singlePerformance[i], CultureInfo.InvariantCulture);
		}

		value /= singlePerformance.Length;
		value = Mathf.Clamp01(value);

		if(setArrow){
			statArrow.localEulerAngles = new Vector3(0f,0f,-90f+value*180f);

			statArrowShadow.localEulerAngles = statArrow.localEulerAngles;

			if(value >= 0.799f) statArrowImage.sprite = statArrow_1;
			else if(value >= 0.599f) statArrowImage.sprite = statArrow_2;
			else if(value >= 0.399f) statArrowImage.sprite = statArrow_3;
			else if(value >= 0.199f) statArrowImage.sprite = statArrow_4;
			else statArrowImage.sprite = statArrow_5;
		}

		return value;
	}

	public void PurchaseCar(){
		CancelInvoke("RevertToPriceButton");

		AkSoundEngine.PostEvent ("click_play", GameManager.Instance.gameObject);
		if(selectedEntryCar.unlockMode == Car.UNLOCK_MODE.Coins){
			if(ObscuredPrefs.GetInt("user_coins") < selectedEntryCar.coinPrice){
				RevertToPriceButton();
				SelectCoins();
				return;
			}
		}else if(selectedEntryCar.unlockMode == Car.UNLOCK_MODE.Cash){
			if(ObscuredPrefs.GetInt("user_cash") < selectedEntryCar.cashPrice){
				RevertToPriceButton();
				SelectCash();
				return;
			}
		}

		if(selectedEntryCar.unlockMode == Car.UNLOCK_MODE.Coins){
			ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins")-selectedEntryCar.coinPrice);
		}else{
			ObscuredPrefs.SetInt("user_cash", ObscuredPrefs.GetInt("user_cash")-selectedEntryCar.cashPrice);
			BackendManager.Instance.GenerateLocalTransaction(-selectedEntryCar.cashPrice);
		}

		GoogleAnalyticsV4.instance.LogEvent ("Purchase", "Car: "+selectedEntryCar.carTitle.text+" ("+selectedEntryCar.selectedCarID+")", GameManager.Instance.GetPlayerLevel().ToString(), 0);

        Hashtable tempHash;
        Hashtable carList = (Hashtable) JSON.JsonDecode(ObscuredPrefs.GetString("user_cars"));
			
		tempHash = (Hashtable) carList[selectedEntryCar.selectedCarID.ToString()];
		tempHash["purchased"] = "1";
     
		carList[selectedEntryCar.selectedCarID] = tempHash;

		ObscuredPrefs.SetString("user_cars", JSON.JsonEncode(carList));

		GameManager.Instance.UpdateCarList();

		SelectCar();

		StartCoroutine(HighlightCar(selectedEntryCar.selectedCarID));

		GameManager.Instance.guiElements.topBar.RefreshCoins();
		GameManager.Instance.guiElements.topBar.RefreshCash();
		Invoke("UpdateUserData", 0.2f);
	}

	public void AddCar(string id, int purchased, int gift){
        Hashtable carList = (Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("user_cars"));

		Hashtable carHash = new Hashtable();
		carHash.Add("purchased", purchased.ToString());
		carHash.Add("gift", gift.ToString());
		
		//Car setup data
		carHash.Add("setup_grip", 0);
		carHash.Add("setup_susp", 0);
		carHash.Add("setup_accel", 0);
		carHash.Add("setup_brake", 0);
		carHash.Add("setup_speed", 0);

		carHash.Add("leftEnergy_grip", 1f);
		carHash.Add("leftEnergy_susp", 1f);
		carHash.Add("leftEnergy_accel", 1f);
		carHash.Add("leftEnergy_brake", 1f);
		carHash.Add("leftEnergy_speed", 1f);
        
		//Car usage stats
		carHash.Add("usage_grip", 0);
		carHash.Add("usage_susp", 0);
		carHash.Add("usage_accel", 0);
		carHash.Add("usage_brake", 0);
		carHash.Add("usage_speed", 0);

        try
        {
			carList.Add(id, carHash);
		}
        catch
        {
			GameManager.Instance.Log("Could not add car id "+id+" in car unlocked car list (it may already exist).");
		}

		ObscuredPrefs.SetString("user_cars", JSON.JsonEncode(carList));
	}

	public void AddCar(string id, int purchased, int gift, Hashtable hashTable){
		Hashtable carHash = new Hashtable();
		carHash.Add("purchased", purchased.ToString());
		carHash.Add("gift", gift.ToString());
		
		//Car setup data
		carHash.Add("setup_grip", 0);
		carHash.Add("setup_susp", 0);
		carHash.Add("setup_accel", 0);
		carHash.Add("setup_brake", 0);
		carHash.Add("setup_speed", 0);

		carHash.Add("leftEnergy_grip", 1f);
		carHash.Add("leftEnergy_susp", 1f);
		carHash.Add("leftEnergy_accel", 1f);
		carHash.Add("leftEnergy_brake", 1f);
		carHash.Add("leftEnergy_speed", 1f);
        
		//Car usage stats
		carHash.Add("usage_grip", 0);
		carHash.Add("usage_susp", 0);
		carHash.Add("usage_accel", 0);
		carHash.Add("usage_brake", 0);
		carHash.Add("usage_speed", 0);

		try
		{
			hashTable.Add(id, carHash);
		}
		catch
		{
		}
	}

	void UpdateCarPage(ENTRYUserCar car){
		for(int i=0; i<9; i++){ // wheels
			Image child = gripContainer.GetChild(i).GetChild(0).GetComponent<Image>();
			if(i < car.wheelStat) child.sprite = tick_on; else child.sprite = tick_off;
		}

		for(int i=0; i<9; i++){ // susp
			Image child = suspsContainer.GetChild(i).GetChild(0).GetComponent<Image>();
			if(i < car.suspsStat) child.sprite = tick_on; else child.sprite = tick_off;
		}

		for(int i=0; i<9; i++){ // accel
			Image child = accelContainer.GetChild(i).GetChild(0).GetComponent<Image>();
			if(i < car.accelStat) child.sprite = tick_on; else child.sprite = tick_off;
		}

		for(int i=0; i<9; i++){ // brake
			Image child = brakeContainer.GetChild(i).GetChild(0).GetComponent<Image>();
			if(i < car.brakeStat) child.sprite = tick_on; else child.sprite = tick_off;
		}

		for(int i=0; i<9; i++){ // topspeed
			Image child = speedContainer.GetChild(i).GetChild(0).GetComponent<Image>();
			if(i < car.speedStat) child.sprite = tick_on; else child.sprite = tick_off;
		}

		//Buttons
		buttonBuy.SetActive(false);
		buttonPrice.SetActive(false);
		buttonSelected.SetActive(false);
		buttonUse.SetActive(false);
		buttonLocked.SetActive(false);

		if(car.hiddenCar){
			buttonLocked.SetActive(true);
		}else if(!car.playerCar){
			buttonPrice.SetActive(true);
			carBorder.color = new Color(0.44f, 0.54f, 0.62f, 1f);
		}else{
			carBorder.color = new Color(1f, 0.66f, 0f, 1f);

			if(car.selectedCarID == ObscuredPrefs.GetInt("user_selectedCar").ToString()){
				buttonSelected.SetActive(true);
			}else{
				buttonUse.SetActive(true);
			}
		}
	}

	IEnumerator HighlightCar(string id){
		yield return new WaitForEndOfFrame();

		foreach(Transform child in carScroller.transform){
			ENTRYUserCar car = child.GetComponent<ENTRYUserCar>();

			if(car.selectedCarID == id && car.playerCar){
				car.Select();
				scrollRect.verticalNormalizedPosition = 1f - (1f/(carScroller.transform.childCount-1) * car.index);
				break;
			}
		}
	}
	
	public void FadeIn () {
		StartCoroutine("EnableCamera");

		GameManager.Instance.guiElements.bottomBar.Refresh();

		GameManager.Instance.guiElements.topBar.FadeOut();
		GameManager.Instance.guiElements.bottomBar.FadeOut();
		GameManager.Instance.guiElements.effectsBGWindow.FadeIn();
		
		GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeOut", SendMessageOptions.DontRequireReceiver);
		GameManager.Instance.DisableShadows();

		animationHandle.SetActive(true);
		animator.DoFadeIn ();

		UpdateUserData();

		selectedEntryCar = null;

		foreach(Transform child in carScroller.transform){
			child.GetComponent<ENTRYUserCar>().RefreshUserCarData();
		}

		InvokeRepeating("UpdateCarEntries", 0f, 0.05f);

		StartCoroutine(HighlightCar(ObscuredPrefs.GetInt("user_selectedCar").ToString()));

		AkSoundEngine.PostEvent ("environment_off", GameManager.Instance.gameObject);
		AkSoundEngine.PostEvent ("menu_selection", GameManager.Instance.gameObject);

		if(GameManager.Instance.currentGameMode != GameManager.GameMode.SingleRace) AkSoundEngine.PostEvent ("menu_start", GameManager.Instance.gameObject);

		if(ObscuredPrefs.GetInt ("tutorial_user") == 0){
			StartCoroutine("FirstAccess");
			ObscuredPrefs.SetInt ("tutorial_user", 1);
		}
	}
	
	IEnumerator FirstAccess(){
		GameManager.Instance.guiElements.inputBlocker.SetActive(true);
		snap.enabled = false;

		scrollRect.movementType = ScrollRect.MovementType.Clamped;
		scrollRect.inertia = false;
		scrollRect.velocity = Vector2.zero;
		yield return new WaitForEndOfFrame();
		scrollRect.verticalNormalizedPosition = 0f;
		yield return new WaitForEndOfFrame();
		scrollRect.verticalNormalizedPosition = 0f;
		while(scrollRect.verticalNormalizedPosition < 1f){
			scrollRect.verticalNormalizedPosition = Mathf.SmoothStep(scrollRect.verticalNormalizedPosition, 1.03f, 0.15f);
			yield return new WaitForEndOfFrame();
		}

		scrollRect.movementType = ScrollRect.MovementType.Elastic;
		scrollRect.inertia = true;
		scrollRect.velocity = Vector2.zero;
		yield return new WaitForEndOfFrame();
		scrollRect.verticalNormalizedPosition = 1f;
		yield return new WaitForEndOfFrame();
		scrollRect.verticalNormalizedPosition = 1f;

		yield return new WaitForSeconds(0.7f);

		snap.enabled = true;

		OpenTutorial(); 

		yield return new WaitForSeconds(0.3f);

		GameManager.Instance.guiElements.inputBlocker.SetActive(false);
	}

	public void OpenTutorial(){
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_user_1") + "\n\n" + LanguageManager.Instance.GetLocalizedString("pr_tut_user_2"), string.Empty, null, LanguageManager.Instance.GetLocalizedString("ok"));
		GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Girl, delegate{EnableCameraNow();});
		Invoke("DisableCamera", 0.15f);
	}

	public void InitCars(){
		selectedEntryCar = null;
		foreach(Transform child in carScroller.transform){
			child.GetComponent<ENTRYUserCar>().RefreshUserCarData();
		}
		UpdateCarEntries();
	}
	
	public void GoBack(){
		AkSoundEngine.PostEvent ("click_play", GameManager.Instance.gameObject);

		CancelInvoke("UpdateCarEntries");
		AkSoundEngine.PostEvent ("menu_main", GameManager.Instance.gameObject);
		
		GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
		
		GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeIn", SendMessageOptions.DontRequireReceiver);
		GameManager.Instance.guiElements.lastOpenedPage.SendMessage("SetScrollerPosition", (int) GameManager.Instance.guiElements.lastScrollerPosition, SendMessageOptions.DontRequireReceiver);
		
		FadeOut();

		AkSoundEngine.PostEvent ("menu_main", GameManager.Instance.gameObject);
		if(GameManager.Instance.currentGameMode != GameManager.GameMode.SingleRace) AkSoundEngine.PostEvent ("menu_end", GameManager.Instance.gameObject);

		AkSoundEngine.PostEvent ("environment_on", GameManager.Instance.gameObject);
	}
	
	public void FadeOut(){
		GameManager.Instance.EnableShadows();

		Invoke("DisableCamera", 0.4f);
		
		animator.DoFadeOut();
	}

	IEnumerator EnableCamera(){
		UICameraObject.SetActive(true);
		yield return new WaitForSeconds(0.2f);
		UICamera.enabled = true;
	}

	void EnableCameraNow(){
		UICameraObject.SetActive(true);
		UICamera.enabled = true;
	}

	void DisableCamera(){
		UICamera.enabled = false;
		UICameraObject.SetActive(false);
	}

	void Update () {
		if(animator.gameObject.activeInHierarchy && animator.animStatus == GUIAnimator.AnimStatus.IdleTarget){
			if(Input.GetKeyDown(KeyCode.Escape) && !GameManager.Instance.guiElements.inputBlocker.activeSelf) GoBack();
		}
	}
}
