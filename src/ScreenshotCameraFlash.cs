/*
 * Flash plays the capture sound when game audio exists and starts a tween shaped by flashCurve.
 * Update then keeps the image white, with the tween's value as its alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class ScreenshotCameraFlash : MonoBehaviour
{
    public Image image;
    public AnimationCurve flashCurve;
    public AudioClip cameraCaptureSFX;

    private FloatTween flashTween;

    private void Start()
    {
        flashTween = new FloatTween();
    }

    [ContextMenu("Flash")]
    public void Flash()
    {
        if (Game.Static.gameAudio != null)
        {
            Game.Static.gameAudio.sfxController.PlaySound(cameraCaptureSFX, false, 1f, 1f);
        }

        // The duration is the time of the curve's last key, which needs at least one key. The
        // tween therefore spans the whole curve.
        flashTween.Tween(0, 1, flashCurve.keys.Last().time, flashCurve);
    }

    private void Update()
    {
        // Unscaled delta keeps the flash moving while game time is paused or slowed.
        image.color = Color.white.SetAlpha(flashTween.Loop(Time.unscaledDeltaTime));
    }
}
