/*
 * Holds a challenge page's track number label for other code.
 */
using UnityEngine;
using UnityEngine.UI;

public class PAGEChallengeMain : MonoBehaviour {

    public Text trackNumber;
}
