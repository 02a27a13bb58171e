/*
 * Shortly after starting, sends coins flowing from the prize icon, but only when this item sits
 * near its local origin.
 */
using UnityEngine;
using UnityEngine.UI;

public class PAGESingleRacePrize : MonoBehaviour
{
	public Text trackNumber;
	public Text prizeNumber;
	public RectTransform prizeIcon;


	void Start()
	{
		Invoke("DoFlow", 0.7f);
	}


	private void DoFlow() {
		// The item must lie within 2 units of the parent origin on both x and y, or no coins are
		// emitted.
		if (transform.localPosition.x > -2f) {
			if (transform.localPosition.x < 2f) {
				if (transform.localPosition.y > -2f) {
					if (transform.localPosition.y < 2f) {
						// The coin amount is parsed from prizeNumber's text; non-numeric text
						// throws.
						GameManager.Instance.guiElements.flow.Emit(GUIFlow.Item.Coin, prizeIcon, 1,int.Parse(prizeNumber.text), GUIFlow.EmitType.UpOut, 1f, GameManager.Instance.guiElements.singleRaceView.animator);	
					}
				}
			}
		}
	}

}
