/*
 * Data holder for one challenge between two players: scalar fields use anti-cheat obscured types,
 * rounds is an untyped ArrayList, and a flag tells whether the user is player one.
 */
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

public class Challenge {
    public ObscuredString id;
    public ObscuredString idPlayer1;
    public ObscuredString idPlayer2;
    public ObscuredString idSystem;
    public ObscuredInt type;
    public ObscuredInt currentRound;
    public ObscuredInt totalRounds;
    public ObscuredInt challengeStatusCode;
    public ObscuredInt clientStatusCode;
    public ObscuredInt expireDate;
    public ObscuredInt updateDate;
    public ObscuredInt obstacle;
    public ArrayList rounds;
    public ChallengeOpponent opponent;
    public ObscuredBool userIsPlayerOne;
}
