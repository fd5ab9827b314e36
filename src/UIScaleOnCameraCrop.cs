/*
 * Rescales the CanvasScaler reference resolution by the ratio of screen height to canvas pixel
 * height. The check runs every render, so the UI follows changes in that ratio.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof (Canvas))]
[RequireComponent (typeof (CanvasScaler))]
public class UIScaleOnCameraCrop : MonoBehaviour
{
    Canvas _canvas;
    CanvasScaler _canvasScaler;
    /// <summary>
    /// The original reference resolution, captured in Awake. Scaling always starts from it rather
    /// than the current value, so repeated renders do not compound.
    /// </summary>
    Vector2 _referenceResolution;

	void Awake()
	{
	    _canvas = GetComponent<Canvas>();
	    _canvasScaler = GetComponent<CanvasScaler>();
        _referenceResolution = _canvasScaler.referenceResolution;
	}

	void OnRenderObject()
	{
        // The floored copy is only used to decide whether to write, and the unfloored product is
        // what gets assigned. For example, 1920x1080 with a screen height of 1080 and a canvas
        // height of 900 becomes 2304x1296.
        Vector2 scaled = calculateScaleMultiplier * _referenceResolution;
        scaled.x = Mathf.Floor(scaled.x);
        scaled.y = Mathf.Floor(scaled.y);

        if (scaled != _canvasScaler.referenceResolution)
        {
            _canvasScaler.referenceResolution = calculateScaleMultiplier*_referenceResolution;
        }
    }

    float calculateScaleMultiplier 
    {
        get
        {
            float canvasAspectHeight = _canvas.pixelRect.height;
            float windowAspectHeight = Screen.height;

            return windowAspectHeight/canvasAspectHeight;
        }
    }
}
