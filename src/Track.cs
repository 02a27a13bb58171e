/*
 * Holds one track's settings: ID, name, time kept as text, silver and gold times, price, lock
 * state, laps, car count, time of day and weather.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class Track
{
	public string ID;
	public string name;
	public string time;
	public float timeSilver;
	public float timeGold;
	public float price;
	public bool isLocked;
	public int laps;
	public int cars;
	public DAYTIME daytime;
	public WEATHER weather;
	/// <summary>
	/// The constructor does not set this, so it stays null until assigned.
	/// </summary>
	public List<float> ghostSplinePoints;
	public ObscuredInt unlockedStars;

	public enum DAYTIME
	{
		SUNRISE,
		DAY,
		SUNSET,
		NIGHT
	}
	public enum WEATHER
	{
		CLEAR,
		FOGGY,
		CLOUDY,
		RAINY,
		SNOWY
	}

	public Track(string id, string name, float time, float timeSilver, float timeGold, float price, bool isLocked, int laps, int cars, DAYTIME daytime, WEATHER weather)
	{
		this.ID = id;
		this.name = name;
		// The float is stored via ToString, so its text follows the current culture's number
		// format.
		this.time = time.ToString();
		this.timeSilver = timeSilver;
		this.timeGold = timeGold;
		this.price = price;
		this.isLocked = isLocked;
		this.daytime = daytime;
		this.weather = weather;
		this.laps = laps;
		this.cars = cars;
	}

}
