/*
 * Holds one challenge's ids, type, round counts, obstacle, both racers' times and opponent ghost,
 * in anti-cheat obscured types.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class LocalChallengeData {
	public ObscuredString idChallenge;
	public ObscuredString idOpponent;
	public ObscuredInt type;
	public ObscuredInt currentRound;
	public ObscuredInt totalRounds;
	public ObscuredInt obstacle;
	public ObscuredFloat timeOpponent;
	public ObscuredFloat timePlayer;
	public ObscuredString ghostOpponent;
}
