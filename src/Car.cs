/*
 * Holds one car's inspector-set data in anti-cheat obscured types: identity and color label,
 * category, five GUI stats and a repair multiplier, plus unlock level, gift flag, coin and cash
 * prices and unlock mode. ENTRYUserCar copies its title, stats, prices and unlock mode into a list
 * entry.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class Car : MonoBehaviour
{

	[Header("General")]
	
	// Car base info
	public ObscuredString ID;
	public ObscuredString title;
	public ObscuredString colorName;

	// Car base costs
	public enum CATEGORY {
		Vintage,
		Urban,
		Sport,
		Special,
	}
	public CATEGORY category;

	[Header("Specs")]
	
	// Car stats (shown at GUI)
	public ObscuredInt steer;
	public ObscuredInt suspensions;
	public ObscuredInt acceleration;
	public ObscuredInt brake;
	public ObscuredInt speed;
	public ObscuredFloat repairMultiplier;
	
	[Header("Value")]

    // Car base costs
    public ObscuredInt unlockLevel;
    public ObscuredBool gift;
    public ObscuredInt coinPrice;
	public ObscuredInt cashPrice;
	
    public enum UNLOCK_MODE {
		None,
		Coins,
		CoinsAndCash,
		Cash
	}
		
    public UNLOCK_MODE unlockMode;

}
