/*
 * Awards and shows the level-up prize for the player's current level. SetPrize reads the prize
 * type and quantity from GameManager's per-level tables, credits the prize at once and starts the
 * reveal. For a special prize a gift shows first, and SetRibbonText holds the real name in
 * tempPrizeName while the ribbon shows a generic label. OpenGift then clears specialPrize before
 * ShowPrizeName writes that name and plays the sound. Fuel prizes become cash when the matching
 * fuel bonus is already active.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class PAGESingleLevelPrize : MonoBehaviour
{	
	[Header("UI Elements")]
	public Image prize;
	public Image rays1;
	public Image rays2;
	
	[HideInInspector]
	public Text ribbonText;
	
	[Header("Animators")]
	public GUIAnimator animatorPrize;
	public GUIAnimator animatorGift;
	
	[Header("Standard sprites")]
	public Sprite coin;
	public Sprite cash;
	public Sprite energy;
	public Sprite slot;
	public Sprite fuelHalfTime;
	public Sprite fuelFree;
	
	[Header("Generic car sprites")]
	public Sprite audi;
	public Sprite bmw;
	public Sprite c4;
	public Sprite camaro;
	public Sprite db5;
	public Sprite ds;
	public Sprite duck;
	public Sprite elise;
	public Sprite formula;
	public Sprite golf;
	public Sprite lamborghini;
	public Sprite maggiolino;
	public Sprite mini;
	public Sprite mustang;
	public Sprite peugeot;
	public Sprite porsche;
	
	[Header("Car prizes")]
	public Sprite special_mustang;
	public Sprite special_bmw;
	public Sprite special_lamborghini;
	
	private string tempPrizeName = string.Empty;
	
	[HideInInspector]
	public bool specialPrize;
	
	private string prizeType = string.Empty;
	private string prizeQuantity = string.Empty;
	
	void FixedUpdate(){
		// Turns the two ray images in opposite directions, 0.3 and 0.2 degrees per physics step.
		rays1.transform.localEulerAngles += new Vector3(0f, 0f, -0.3f);
		rays2.transform.localEulerAngles += new Vector3(0f, 0f, 0.2f);
	}
	
	/// <summary>
	/// Prize for the level just reached: index pLevel-2, so level 2 uses entry 0. A level past the
	/// end of the table uses the last entry.
	/// </summary>
	public void SetPrize(){
		
		// Any exception from resetting the animators is swallowed, so the prize is still awarded.
		try{
			animatorGift.SetOut();
			animatorPrize.SetOut();
		} 
		catch 
		{}
		
		//assign prizeType and prize quantities according to player level
		int pLevel = GameManager.Instance.GetPlayerLevel();
		// Level 1 clamps to index 0 as well, so it gets the same prize as level 2.
		prizeType = (string)GameManager.Instance.prizeTypePerLevel[Mathf.Clamp(pLevel-2, 0, GameManager.Instance.prizeTypePerLevel.Count-1)];
		prizeQuantity = (string)GameManager.Instance.prizeQuantityPerLevel[Mathf.Clamp(pLevel-2, 0, GameManager.Instance.prizeQuantityPerLevel.Count-1)];
		
		//Assign special prize type
		specialPrize = VerifySpecialPrize(prizeType);
		
		//Animate out gift and open it
		if(specialPrize){
			// specialPrize has to be set before the switch below, because SetRibbonText reads it
			// to choose between holding back the prize name and showing it. The gift opens after 1
			// second.
			animatorGift.DoFadeIn();
			Invoke("OpenGift", 1f);
		} else {
			// Regular prizes skip the gift: the prize animates in directly and the sound follows
			// 0.6 seconds later.
			Invoke("PlayPrizeSound", 0.6f);
			animatorPrize.SetTarget();
		}
		
		//Animate prize
		switch(prizeType){
			// The prize is credited here, before any animation ends. Quantities go through
			// int.Parse, so a non-numeric table entry throws.
			case "coin" : GetPrizeCoin(int.Parse(prizeQuantity)); break;
			case "cash" : GetPrizeCash(int.Parse(prizeQuantity)); break;
			case "slot" : GetPrizeSlot(int.Parse(prizeQuantity)); break;
			case "energy" : GetPrizeEnergy(int.Parse(prizeQuantity)); break;
			case "half" : GetPrizeHalf(int.Parse(prizeQuantity)); break;
			case "fuel" : GetPrizeFuel(int.Parse(prizeQuantity)); break;
			case "unlock" : GetPrizeUnlock(prizeQuantity); break;
			case "car" : GetPrizeCar(prizeQuantity); break;
			default : break;
		}
	}
	
	private void OpenGift(){
		// Cleared first so the SetRibbonText call in ShowPrizeName writes the real name instead of
		// holding it back again.
		specialPrize = false;
		animatorGift.DoFadeOut();
		animatorPrize.DoFadeIn();
		Invoke("ShowPrizeName", 0.6f);
	}
	
	private void PlayPrizeSound(){
		switch(prizeType){
			case "coin" : AkSoundEngine.PostEvent("cash_register_play", GameManager.Instance.gameObject); break;
			case "cash" : AkSoundEngine.PostEvent("cash_register_play", GameManager.Instance.gameObject); break;
			case "slot" : AkSoundEngine.PostEvent("slot_reward_play", GameManager.Instance.gameObject); break;
			case "energy" : AkSoundEngine.PostEvent("energy_play", GameManager.Instance.gameObject); break;
			case "half" : AkSoundEngine.PostEvent("fuel_play", GameManager.Instance.gameObject); break;
			case "fuel" : AkSoundEngine.PostEvent("fuel_play", GameManager.Instance.gameObject); break;
			case "unlock" : AkSoundEngine.PostEvent("prize_unlock", GameManager.Instance.gameObject); break;
			case "car" : AkSoundEngine.PostEvent("prize_car", GameManager.Instance.gameObject); break;
			default : break;
		}
	}
	
	private void ShowPrizeName(){
		PlayPrizeSound();
		SetRibbonText(tempPrizeName);
	}
	
	/// PRIZES ///
	
	private void GetPrizeCoin(int quantity){
		prize.sprite = coin;
		SetRibbonText("x " + quantity);
		
		//Attribute prize to player
		ObscuredPrefs.SetInt( "user_coins", ObscuredPrefs.GetInt( "user_coins" ) + quantity );
		ObscuredPrefs.SetInt( "log_coinsAbsolute", ObscuredPrefs.GetInt( "log_coinsAbsolute" ) + quantity );
	}
	
	private void GetPrizeCash(int quantity){
		prize.sprite = cash;
		SetRibbonText("x " + quantity);
		
		//Attribute prize to player
		ObscuredPrefs.SetInt( "user_cash", ObscuredPrefs.GetInt( "user_cash" ) + quantity );
		ObscuredPrefs.SetInt( "log_cashAbsolute", ObscuredPrefs.GetInt( "log_cashAbsolute" ) + quantity );
		
		//Log
		BackendManager.Instance.GenerateLocalTransaction(quantity);
	}
	
	private void GetPrizeEnergy(int quantity){
		prize.sprite = energy;
		SetRibbonText("x " + quantity);
		
		//Attribute prize to player
		ObscuredPrefs.SetInt( "user_energy", ObscuredPrefs.GetInt( "user_energy" ) + quantity );
		ObscuredPrefs.SetInt( "log_energyAbsolute", ObscuredPrefs.GetInt( "log_energyAbsolute" ) + quantity );
	}
	
	private void GetPrizeSlot(int quantity){
		prize.sprite = slot;
		SetRibbonText("x " + quantity);
		
		//Attribute prize to player
		ObscuredPrefs.SetInt( "slot_spins", ObscuredPrefs.GetInt( "slot_spins" ) + quantity );
	}
	
	private void GetPrizeUnlock(string type){
		foreach(GameObject getCar in GameManager.Instance.availableCars){
			// The same localized label is set on each pass, so it shows even when no car matches.
			SetRibbonText(LanguageManager.Instance.GetLocalizedString("pr_race_unlocked").ToUpper());

			Car c = getCar.GetComponent<Car>();
			// Drops the last two characters of the ID to get the car type: "1305" gives "13",
			// which picks the bmw sprite. Every non-gift car of that type is added, and the sprite
			// comes from the last match.
			string carType = c.ID.ToString().Remove(c.ID.ToString().Length-2);
			
			if(type == carType && !c.gift){ //Caso nao seja um presentinho
				GameManager.Instance.guiElements.userView.AddCar(c.ID, 0,0);
				switch(carType){
					case "5" : prize.sprite = maggiolino; break;
					case "6" : prize.sprite = mini; break;
					case "7" : prize.sprite = ds; break;
					case "8" : prize.sprite = mustang; break;
					case "9" : prize.sprite = db5; break;
					case "10" : prize.sprite = c4; break;
					case "11" : prize.sprite = peugeot; break;
					case "12" : prize.sprite = golf; break;
					case "13" : prize.sprite = bmw; break;
					case "14" : prize.sprite = camaro; break;
					case "15" : prize.sprite = porsche; break;
					case "16" : prize.sprite = elise; break;
					case "17" : prize.sprite = audi; break;
					case "18" : prize.sprite = lamborghini; break;
					case "19" : prize.sprite = formula; break;
					case "20" : prize.sprite = duck; break;
				}
			}
		}
		GameManager.Instance.UpdateCarList();
	}
	
	private void GetPrizeCar(string id){
		foreach(GameObject getCar in GameManager.Instance.availableCars){
			Car c = getCar.GetComponent<Car>();
			// Unlike GetPrizeUnlock, this matches the full ID and stops at the first car found.
			if(c.ID == id){
				SetRibbonText(c.title.ToString().ToUpper());
				
				GameManager.Instance.guiElements.userView.AddCar(c.ID, 1,1);
				switch(id){
					case "805" : prize.sprite = special_mustang; break;
					case "1305" : prize.sprite = special_bmw; break;
					case "1805" : prize.sprite = special_lamborghini; break;
				}
				break;
			}
		}
		GameManager.Instance.UpdateCarList();
	}
	
	private void GetPrizeHalf(int hours){
		
		// If either fuel bonus is already running, a fixed 17 cash replaces the half-time prize.
		if(ObscuredPrefs.GetInt("user_fuelHalfTime") == 1 || ObscuredPrefs.GetInt("user_fuelFreePlay") == 1){
			
			int tempCashValue = 17;
			
			prize.sprite = cash;
			SetRibbonText("x " + tempCashValue);
			
			//Attribute prize to player
			ObscuredPrefs.SetInt( "user_cash", ObscuredPrefs.GetInt( "user_cash" ) + tempCashValue );
			ObscuredPrefs.SetInt( "log_cashAbsolute", ObscuredPrefs.GetInt( "log_cashAbsolute" ) + tempCashValue );
			
			//Log
			BackendManager.Instance.GenerateLocalTransaction(tempCashValue);
			
			GameManager.Instance.Log("Cash prize has been assigned instead of fast refill prize.");
			
		} else {
			SetRibbonText("24h " + LanguageManager.Instance.GetLocalizedString("pr_race_prize_24hfast"));
			
			prize.sprite = fuelHalfTime;
			// The quantity is in hours and converted to seconds, so 24 gives 86400.
			FuelManager.Instance.ActivateHalfTime(3600 * hours);
		}
	}
	
	private void GetPrizeFuel(int hours){
	
		// With free play already active, the loop scans the level table up to the first fuel
		// entry, keeps the quantity of the last cash entry before it, and adds 2. Types coin, cash
		// 5, cash 8, fuel give 10; with no earlier cash entry the result is 2.
		if(ObscuredPrefs.GetInt("user_fuelFreePlay") == 1){
			string tempPrizeCash = "0";
			int aux = 0;
			foreach (string tempPrizeType in GameManager.Instance.prizeTypePerLevel){
				if(tempPrizeType == "cash"){
					tempPrizeCash = (string)GameManager.Instance.prizeQuantityPerLevel[aux];
				} else if (tempPrizeType == "fuel"){
					break;
				}
				aux++;
			}
			
			int tempCashValue = int.Parse(tempPrizeCash) + 2;
			
			prize.sprite = cash;
			SetRibbonText("x " + tempCashValue);
			
			//Attribute prize to player
			ObscuredPrefs.SetInt( "user_cash", ObscuredPrefs.GetInt( "user_cash" ) + tempCashValue );
			ObscuredPrefs.SetInt( "log_cashAbsolute", ObscuredPrefs.GetInt( "log_cashAbsolute" ) + tempCashValue );
			
			//Log
			BackendManager.Instance.GenerateLocalTransaction(tempCashValue);
			
			GameManager.Instance.Log("Cash prize has been assigned instead of free fuel prize.");
			
		} else {
			SetRibbonText("24h " + LanguageManager.Instance.GetLocalizedString("pr_race_prize_24hfree"));
			
			prize.sprite = fuelFree;
			FuelManager.Instance.ActivateFreePlay(3600 * hours);
		}
	}
	
	/// <summary>
	/// Half and fuel prizes that will be turned into cash are never special, matching the checks in
	/// GetPrizeHalf and GetPrizeFuel.
	/// </summary>
	private bool VerifySpecialPrize(string prizeType){
		
		//Verify fast refill requirements
		if(prizeType == "half"){
			if(ObscuredPrefs.GetInt("user_fuelHalfTime") == 1 || ObscuredPrefs.GetInt("user_fuelFreePlay") == 1){
				return false;
			}
		}
		
		//Verify free fuel requirements
		if(prizeType == "fuel"){
			if(ObscuredPrefs.GetInt("user_fuelFreePlay") == 1){
				return false;
			}
		}
		
		
		// Compares level minus one with fixed values, so reaching level 13 gives 12, which is
		// special.
		int pLevel = GameManager.Instance.GetPlayerLevel()-1;
		
		switch(pLevel){
			case 12 : return true;
			case 16 : return true;
			case 21 : return true;
			case 31 : return true;
			case 40 : return true;
			case 51 : return true;
			case 62 : return true;
			case 70 : return true;
			case 79 : return true;
			case 86 : return true;
			case 90 : return true;
			case 96 : return true;
			default : return false;
		}
	}
	
	private void SetRibbonText(string text){
		// While a special prize is pending, the real text is held back and the ribbon shows the
		// generic special label.
		if(specialPrize){
			tempPrizeName = text;
			ribbonText.text = LanguageManager.Instance.GetLocalizedString("pr_race_specialprize").ToUpper();
		} else {
			ribbonText.text = text;
		}
	}
}
