/*
 * Describes one scenario: its name, time, cash and real prices, three prize amounts, lock state,
 * the stars needed to unlock it, and its tracks, which it can search by ID and print.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Linq;
using System.Text;

public class Scenario 
{
	public string ID;
	public string name;
	public string time;
	public int cashPrice;
	public string realPrice;
	public int prizeBronze;
	public int prizeSilver;
	public int prizeGold;
	public bool isLocked;
	public List<Track> trackList;
	public ObscuredInt starsToUnlock;
	
	public Scenario(string id, string name, float time, int cashPrice, string realPrice, int prizeBronze, int prizeSilver, int PrizeGold, bool isLocked, ObscuredInt starsToUnlock, params Track[] tracks)
	{
		this.ID = id;
		this.name = name;
		this.time = time.ToString();
		this.cashPrice = cashPrice;
		this.realPrice = realPrice;
		this.prizeBronze = prizeBronze;
		this.prizeSilver = prizeSilver;
		this.prizeGold = PrizeGold;
		this.isLocked = isLocked;
		this.starsToUnlock = starsToUnlock;
		// OfType drops null entries, so passing (t1, null, t2) stores two tracks.
		this.trackList = tracks.OfType<Track>().ToList();
	}

	/// <summary>
	/// Returns the first track whose ID matches, or logs a warning and returns null.
	/// </summary>
	public Track GetTrackById(string id)
	{
		foreach(Track t in trackList)
		{
			if(t.ID == id) return t;
		}
		Debug.LogWarning("GameManager:: Pista "+id+" non trovata");
		return null;
	}
	
	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		// AppendFormat adds no line break, so the first track's text continues on the header line.
		sb.AppendFormat("Scenario {0} {1}: Best Time={2}, Cash price={3}, Real price={4}, Bronze prize={5}, Silver prize={6}, Gold prize={7}", 
                        ID.ToString(), name, time, cashPrice.ToString(), realPrice, prizeBronze.ToString(), prizeSilver.ToString(), prizeGold.ToString());
		foreach(Track t in trackList)
		{
			sb.AppendLine(t.ToString());
		}
		return sb.ToString();
	}

}
