/*
 * Plain data holder for a challenge opponent's identity, names, location, friend and fake flags,
 * level and flag texture.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class ChallengeOpponent {
	public ObscuredString id;
	public ObscuredString idFB;
	public ObscuredString firstName;
	public ObscuredString lastName;
	public ObscuredString username;
	public ObscuredString location;
	public ObscuredBool friend;
	public ObscuredBool fake;
	public ObscuredInt level;

	public Texture2D flag;
}
