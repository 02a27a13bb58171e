// GUIAnimator

using UnityEngine;

/// <summary>
/// Fades a UI panel in and out by easing its anchored position, Euler rotation, scale and
/// CanvasGroup alpha. Each enabled channel moves from the start values to the pose the panel had at
/// Awake (the "target"), and from there to the end values. A caller starts a fade with DoFadeIn or
/// DoFadeOut. Update then advances the tween in unscaled time, so fades still run when
/// Time.timeScale is zero. When the tween finishes, SetTarget or SetOut snaps every channel to its
/// final value. These snaps also activate or deactivate the GameObject, and they toggle
/// interactivity through SetPanel.
/// </summary>
[RequireComponent(typeof (CanvasGroup))]
public class GUIAnimator : MonoBehaviour {

	/// <summary>
	/// Only the two Fade states are animated by Update; the three Idle states make Update return at
	/// once.
	/// </summary>
	[HideInInspector] public enum AnimStatus {FadeIn = 0, FadeOut = 1, IdleIn = 2, IdleTarget = 3, IdleOut = 4};

	[HideInInspector] public AnimStatus animStatus = AnimStatus.IdleOut;

	[Header("Setup")]
	public float time;
	/// <summary>
	/// Seconds of wait before motion starts; it is applied by starting elapsedTime at minus this
	/// value.
	/// </summary>
	public float delay;

	[Header("Position")]
	public bool usePosition;
	public Vector3 startPosition;
	public Vector3 endPosition;

	[Header("Rotation")]
	public bool useRotation;
	public Vector3 startRotation;
	public Vector3 endRotation;

	[Header("Scale")]
	public bool useScale;
	public Vector3 startScale = Vector3.one;
	public Vector3 endScale = Vector3.one;

	[Header("Alpha")]
	public bool useAlpha;
	public float startAlpha;
	public float endAlpha;
	
	/// <summary>
	/// The pose captured in Awake. Fade-in ends here and fade-out begins here.
	/// </summary>
	private Vector3 targetPosition;
	private Vector3 targetScale;
	private Vector3 targetRotation;
	private float targetAlpha;
	
	private float percent;
	private float elapsedTime;

	/// <summary>
	/// Working rotation written to localEulerAngles each frame, so the interpolated value keeps the
	/// +360 offset.
	/// </summary>
	private Vector3 tempRotation = new Vector3(360f, 360f, 360f);
	private CanvasGroup panel;
	private RectTransform rTransform;

	/// <summary>
	/// Components must be cached by SetPanel before rTransform and panel are read below.
	/// </summary>
	void Awake () {

		SetPanel (false);

		targetPosition = rTransform.anchoredPosition3D;
		targetRotation = new Vector3 (rTransform.localEulerAngles.x + 360f, rTransform.localEulerAngles.y + 360f, rTransform.localEulerAngles.z + 360f);
		targetScale = rTransform.localScale;
		targetAlpha	= panel.alpha;

		// Every rotation, target included, carries the same +360 offset, so each lerp runs between
		// values on one basis. The shift is made in place on the Inspector fields once per Awake.
		startRotation = new Vector3 (startRotation.x + 360f, startRotation.y + 360f, startRotation.z + 360f);
		endRotation = new Vector3 (endRotation.x + 360f, endRotation.y + 360f, endRotation.z + 360f);

		if (usePosition == true) {
			rTransform.anchoredPosition3D = startPosition;
		}
		if (useRotation == true) {
			tempRotation = startRotation;
			rTransform.localEulerAngles = startRotation;
		}
		if (useScale == true) {
			rTransform.localScale = startScale;
		}
		if (useAlpha == true) {
			panel.alpha = startAlpha;
		}

		animStatus = AnimStatus.IdleOut;
	}

	void SetPanel (bool enabled) {
		if (!panel) {
			panel = GetComponent<CanvasGroup> ();
		}
		if (!rTransform) {
			rTransform = GetComponent<RectTransform> ();
		}
		panel.interactable = enabled;
		panel.blocksRaycasts = enabled;
	}

	void Update () {

		if (animStatus == AnimStatus.IdleIn ||
			animStatus == AnimStatus.IdleOut ||
			animStatus == AnimStatus.IdleTarget) {
			return;
		}

		// While a fade runs, the panel swallows raycasts but cannot be used.
		panel.interactable = false;
		panel.blocksRaycasts = true;

		// During the delay the ratio is negative and the ease gives almost zero, so the start pose
		// holds. For a ratio of -1 the result is 0.5 * 2^-30.
		percent = EaseExpoInOut (elapsedTime / time, 0f, 1f, 1f);

		if (animStatus == AnimStatus.FadeIn) {
			if (usePosition == true) {
				Vector3 pos = rTransform.anchoredPosition3D;
				pos.x = Mathf.Lerp (startPosition.x , targetPosition.x, percent);
				pos.y = Mathf.Lerp (startPosition.y , targetPosition.y, percent);
				pos.z = Mathf.Lerp (startPosition.z , targetPosition.z, percent);
				rTransform.anchoredPosition3D = pos;
			}
			if (useRotation == true) {
				tempRotation.x = Mathf.Lerp (startRotation.x , targetRotation.x, percent);
				tempRotation.y = Mathf.Lerp (startRotation.y , targetRotation.y, percent);
				tempRotation.z = Mathf.Lerp (startRotation.z , targetRotation.z, percent);
				rTransform.localEulerAngles = tempRotation;
			}
			if (useScale == true) {
				Vector3 scale = rTransform.localScale;
				scale.x = Mathf.Lerp (startScale.x , targetScale.x, percent);
				scale.y = Mathf.Lerp (startScale.y , targetScale.y, percent);
				scale.z = Mathf.Lerp (startScale.z , targetScale.z, percent);
				rTransform.localScale = scale;
			}
			if (useAlpha == true) {
				panel.alpha = Mathf.Lerp (startAlpha, targetAlpha, percent);
			}

		} else if (animStatus == AnimStatus.FadeOut) {
			if (usePosition == true) {
				Vector3 pos = rTransform.anchoredPosition3D;
				pos.x = Mathf.Lerp (targetPosition.x , endPosition.x, percent);
				pos.y = Mathf.Lerp (targetPosition.y , endPosition.y, percent);
				pos.z = Mathf.Lerp (targetPosition.z , endPosition.z, percent);
				rTransform.anchoredPosition3D = pos;
			}
			if (useRotation == true) {
				tempRotation.x = Mathf.Lerp (targetRotation.x , endRotation.x, percent);
				tempRotation.y = Mathf.Lerp (targetRotation.y , endRotation.y, percent);
				tempRotation.z = Mathf.Lerp (targetRotation.z , endRotation.z, percent);
				rTransform.localEulerAngles = tempRotation;
			}
			if (useScale == true) {
				Vector3 scale = rTransform.localScale;
				scale.x = Mathf.Lerp (targetScale.x , endScale.x, percent);
				scale.y = Mathf.Lerp (targetScale.y , endScale.y, percent);
				scale.z = Mathf.Lerp (targetScale.z , endScale.z, percent);
				rTransform.localScale = scale;
			}
			if (useAlpha == true) {
				panel.alpha = Mathf.Lerp (targetAlpha, endAlpha, percent);
			}
		}

		// Time is added after the pose is applied, so the last tweened frame lags by one step. The
		// snap below then sets the exact final values.
		elapsedTime += Time.unscaledDeltaTime;
		elapsedTime = Mathf.Clamp (elapsedTime, -delay, time);
		if (elapsedTime >= time) {
			if (animStatus == AnimStatus.FadeOut) {
				SetOut ();
			} else {
				SetTarget();
			}
		}

	}

	public void DoFadeIn () {
		// Ignored if the panel is already fading in or fully shown.
		if (animStatus == AnimStatus.FadeIn || animStatus == AnimStatus.IdleTarget) {
			return;
		}
		// SetIn resets every channel to its start values and sets elapsedTime to time, so the
		// object is reactivated and elapsedTime reset afterwards.
		SetIn ();
		gameObject.SetActive (true);
		animStatus = AnimStatus.FadeIn;
		elapsedTime = -delay;
	}

	public void DoFadeOut () {
		// Ignored if the panel is already fading out or fully hidden.
		if (animStatus == AnimStatus.FadeOut || animStatus == AnimStatus.IdleOut) {
			return;
		}
		// Snapping to the target first means a fade-out started mid fade-in begins from the shown
		// pose instead of the current one.
		SetTarget ();
		gameObject.SetActive (true);
		animStatus = AnimStatus.FadeOut;
		elapsedTime = -delay;
	}

	public void SetIn () {
		elapsedTime = time;
		SetPanel (false);
		animStatus = AnimStatus.IdleIn;

		if (usePosition == true) {
			rTransform.anchoredPosition3D = startPosition;
		}
		if (useRotation == true) {
			tempRotation = startRotation;
			rTransform.localEulerAngles = startRotation;
		}
		if (useScale == true) {
			rTransform.localScale = startScale;
		}
		if (useAlpha == true) {
			panel.alpha = startAlpha;
		}
		
		// The start pose is left hidden; DoFadeIn reactivates the object right after this call.
		gameObject.SetActive (false);
	}

	public void SetTarget () {
		gameObject.SetActive (true);
		elapsedTime = time;
		// Only the fully shown state makes the panel interactable.
		SetPanel (true);
		animStatus = AnimStatus.IdleTarget;

		if (usePosition == true) {
			rTransform.anchoredPosition3D = targetPosition;
		}
		if (useRotation == true) {
			tempRotation = targetRotation;
			rTransform.localEulerAngles = targetRotation;
		}
		if (useScale == true) {
			rTransform.localScale = targetScale;
		}
		if (useAlpha == true) {
			panel.alpha = targetAlpha;
		}
	}

	public void SetOut () {
		elapsedTime = time;
		SetPanel (false);
		animStatus = AnimStatus.IdleOut;

		if (usePosition == true) {
			rTransform.anchoredPosition3D = endPosition;
		}
		if (useRotation == true) {
			tempRotation = endRotation;
			rTransform.localEulerAngles = endRotation;
		}
		if (useScale == true) {
			rTransform.localScale = endScale;
		}
		if (useAlpha == true) {
			panel.alpha = endAlpha;
		}

		// Deactivation stops Update until DoFadeIn or SetTarget activates the object again.
		gameObject.SetActive (false);
	}

	/// <summary>
	/// Exponential ease in-out, where t is elapsed time, b the start value, c the change and d the
	/// duration. With b=0, c=1 and d=1, t=0.25 gives 0.5 * 2^-5 ≈ 0.016, and t=0.5 gives 0.5. Exact
	/// 0 and d return the endpoints directly.
	/// </summary>
	float EaseExpoInOut (float t, float b , float c, float d) {
		if (t==0)
			return b;
		else if (t==d)
			return b + c;
		else if ((t/=d/2f) < 1f)
			return c/2f * Mathf.Pow(2f, 10f * (t - 1f)) + b;
		else
			return c/2f * (-Mathf.Pow(2f, -10f * --t) + 2f) + b;
	}

}
