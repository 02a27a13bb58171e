/*
 * Spawns streams of currency icons that fly across the interface, either from one RectTransform to
 * another or outward from a single point. Flow and Emit both feed DoFlow, which instantiates one
 * copy of the chosen prefab per step under flowParent and hands it positions, mode and the
 * animator to GUIFlowItem, playing the item's sound each time. The spawn interval comes from the
 * requested duration and quantity, so the quantity caps the number of icons rather than setting it
 * exactly.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class GUIFlow : MonoBehaviour {

	[Header("Flow setup")]
	public Transform flowParent;

	[Header("Objects")]
	public GameObject coin;
	public GameObject Cash;
	public GameObject fuel;
	public GameObject energy;

	public enum FlowType{Linear,Curve};
	public enum EmitType{DownIn,DownOut,UpIn,UpOut};
	public enum Item{Coin,Cash,Fuel,Energy};

	
	public void Flow(Item item, RectTransform fromTransform, RectTransform toTransform, float scale, int quantity, FlowType type, float time, GUIAnimator animator) {
		StopCoroutine("DoFlow");
		// A flow uses only the two world positions; pointPos and EmitType.DownIn are passed as
		// unused filler for the item.
		StartCoroutine(DoFlow(item, Vector2.zero, new Vector2(fromTransform.position.x,fromTransform.position.y), new Vector2(toTransform.position.x,toTransform.position.y), scale, quantity, true, EmitType.DownIn, type, time, animator));
	}

	public void Emit(Item item, RectTransform point, float scale, int quantity, EmitType type, float time, GUIAnimator animator) {
		StopCoroutine("DoFlow");
		// An emit is centered on the point position and always uses the curve type; the from and
		// to positions are left at zero.
		StartCoroutine(DoFlow(item,point.position, Vector2.zero, Vector2.zero, scale, quantity, false, type, FlowType.Curve, time, animator));
	}

	
	IEnumerator DoFlow(Item item, Vector2 pointPos, Vector2 fromPos, Vector2 toPos, float itemScale, int quantity, bool isFlow, EmitType emitType, FlowType flowType, float time, GUIAnimator animator) {
		float elapsedTime = 0.0f;
		// Interval = time / min(max(|quantity|,1),15), clamped between four fixed timesteps and
		// one second. With time 1, quantity 30 and a 0.02 s timestep: 1/15 ≈ 0.067, raised to
		// 0.08, so about 13 items spawn.
		float step = Mathf.Clamp(time / Mathf.CeilToInt( Mathf.Clamp(Mathf.Abs(quantity),1,15) ) , Time.fixedDeltaTime * 4, 1);
		GameObject flowItem = null;
		switch(item) {
		case Item.Coin:
			flowItem = coin;
			break;
		case Item.Cash:
			flowItem = Cash;
			break;
		case Item.Fuel:
			flowItem = fuel;
			break;
		case Item.Energy:
			flowItem = energy;
			break;
		}
		// An enum value not matched above, or an unassigned prefab, ends the coroutine before
		// anything spawns.
		if(!flowItem) {
			GameManager.Instance.Log("Attempting to flow a null item.");
			yield break;
		}
		
		while(elapsedTime < time) {
			GameObject newItem = (GameObject)Instantiate(flowItem, Vector3.zero, Quaternion.identity);
			newItem.transform.SetParent(flowParent);
			newItem.transform.SetAsLastSibling();
			// Spawned copies are scaled to 100 after parenting; the requested scale travels
			// separately in itemScale.
			newItem.transform.localScale = Vector3.one * 100f;
			newItem.name = "FLOW_" + item.ToString();
			GUIFlowItem flow = newItem.GetComponent<GUIFlowItem>();
			// Each item's own flight lasts 0.4 s regardless of the overall duration.
			flow.time = 0.4f;
			flow.fromPos = fromPos;
			flow.toPos = toPos;
			flow.pointPos = pointPos;
			flow.isFlow = isFlow;
			flow.flowType = flowType;
			flow.emitType = emitType;
			flow.itemScale = itemScale;
			flow.animator = animator;

			switch(item) {
			case Item.Coin:
				AkSoundEngine.PostEvent("coin_play",GameManager.Instance.gameObject);
				break;
			case Item.Cash:
				AkSoundEngine.PostEvent("cash_play",GameManager.Instance.gameObject);
				break;
			case Item.Energy:
				// For energy a positive quantity plays a pop sound and zero or negative plays the
				// energy sound; fuel items play none.
				if(quantity > 0) AkSoundEngine.PostEvent("pop_play",GameManager.Instance.gameObject);
				else AkSoundEngine.PostEvent("energy_play",GameManager.Instance.gameObject);
				break;
			}

			elapsedTime += step;
			yield return new WaitForSeconds(step);
		}		
	}

}
