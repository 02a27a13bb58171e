/*
 * Data for one challenge round: the track, and each player's time and ghost string.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class ChallengeRound {
	public ObscuredString track;
	public ObscuredFloat timePlayer1;
	public ObscuredFloat timePlayer2;
	public ObscuredString ghostPlayer1;
	public ObscuredString ghostPlayer2;
}
