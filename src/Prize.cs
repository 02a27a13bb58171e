/*
 * Keeps a list of title and quantity pairs and returns one picked at random.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;

public class Prize
{
	public ObscuredInt id;
	public ArrayList prizes = new ArrayList();

	public void AddPrize(string title, int quantity) {
		prizes.Add(new KeyValuePair<string, int>(title, quantity));
	}

	/// <summary>
	/// The upper bound is exclusive, so every index can be picked; an empty list throws when
	/// indexed.
	/// </summary>
	public KeyValuePair<string, int> ExtractRandomPrize() {
		ObscuredInt rand = UnityEngine.Random.Range(0, prizes.Count);
		return (KeyValuePair<string, int>) prizes[rand];
	}
}
