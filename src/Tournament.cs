using System;
using System.Collections;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class Tournament
{
    public ObscuredInt id;                      // ID
    public ObscuredString title;                // Tournament title
    public ObscuredInt colorValue;              // Color to be used in the GUI

    public DateTime startDate;                  // Start date
    public DateTime endDate;                    // End date
    public string[] tracks;                     // Track ID list
    public int[] palettes;                      // Palette list

    /// <summary>
    /// Keys and value types of the prize table are set by whoever fills it.
    /// </summary>
    public Hashtable prizes;                    // Available prizes

    public Tournament() { }
}
