/*
 * In envelope-parent mode, sets the fitter's aspect ratio each frame from the raw image texture's
 * width over height, so the image covers its parent without stretching.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
[RequireComponent(typeof(AspectRatioFitter))]
public class GUIRawTextureAspectRatio : MonoBehaviour
{
	private AspectRatioFitter ARF;
	private RawImage RI;
	
	void Awake()
	{
		ARF = GetComponent<AspectRatioFitter>();
		RI = GetComponent<RawImage>();
		ARF.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
	}
	
	void Update()
	{
		ARF.aspectRatio = (float)RI.mainTexture.width/(float)RI.mainTexture.height;
	}
}
