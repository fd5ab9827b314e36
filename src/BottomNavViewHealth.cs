/*
 * Shows the player's health as a number that tweens toward each new value and tints a background
 * while the tween runs. A falling value uses the loss colour and a rising one uses the gain
 * colour, each alternating with the default colour by Flash or Pulse timing. Awake seeds the tween
 * from the current player, if there is one, and subscribes to two events. "PlayerHealthChangedTo"
 * starts a tween over tweenTime, and "PlayerCreated" jumps straight to the player's health. Update
 * advances the tween each frame, picks the colour and writes the rounded value. The helper's
 * listeners are removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class BottomNavViewHealth : MonoBehaviour
{
  public Image backgroundImage;
  public Text healthText;
  public FloatTween healthTween;
  public float tweenTime = 0.4f;
  /// <summary>
  /// Seconds since the last animated health change. ChangeHealth resets it, and it only advances
  /// while the tween is running.
  /// </summary>
  float flashTimer = 0.0f;
  public enum HealthFlashMode
  {
    Flash,
    Pulse
  }
  public HealthFlashMode flashMode;
  public Color defaultHealthBackgroundColor = Color.black;
  public Color gainHealthBackgroundColor = Color.blue;
  public Color loseHealthBackgroundColor = Color.red;
  public float flashTime = 0.2f;

  DynamicEventHelper _eventHelper = new DynamicEventHelper();

	void Awake()
  {
    healthTween = new FloatTween();

    Game.Player.IPlayer player = Game.Static.player;
    if ( player == null )
    {
      healthTween.currentValue = 0f;
      healthText.text = string.Empty;
    }
    else
    {
      healthTween.currentValue = player.health;
    }

    //Update dynamically
    SetupGameEvents();
	}

  void OnDestroy()
  {
    _eventHelper.RemoveAllListeners();
  }

  void SetupGameEvents()
  {
    _eventHelper.AddListener( "PlayerHealthChangedTo", delegate(object source, DynamicEvent.Args data)
    {
      // The cast unboxes, so the event must carry a boxed int under "health".
      ChangeHealth( (int)data.data["health"] );
    });

    _eventHelper.AddListener( "PlayerCreated", delegate(object source, DynamicEvent.Args data)
    {
      SetHealth( player.health );
    });
  }

	void Update()
  {
    healthTween.Loop();

    if ( healthTween.tweening )
    {
      // The direction comes from where the tween started versus where it is going, not from the
      // displayed value.
      if ( healthTween.startValue > healthTween.targetValue )
      {
        backgroundImage.color = GetColor( flashMode, loseHealthBackgroundColor, defaultHealthBackgroundColor, flashTimer, flashTime );
      }
      else
      {
        backgroundImage.color = GetColor( flashMode, gainHealthBackgroundColor, defaultHealthBackgroundColor, flashTimer, flashTime );
      }

      flashTimer += Time.deltaTime;
    }
    else
    {
      backgroundImage.color = defaultHealthBackgroundColor;
    }

    healthText.text = healthTween.currentValue.RoundToInt().ToString();
  }

  Color GetColor( HealthFlashMode flashMode, Color a, Color b, float flashTimer, float flashTime )
  {
    if ( flashMode == HealthFlashMode.Flash )
    {
      return GetFlashingColor( a, b, flashTimer, flashTime );
    }
    else if ( flashMode == HealthFlashMode.Pulse )
    {
      return GetPulsingColor( a, b, flashTimer, flashTime );
    }
    else
    {
      return Color.green;
    }
  }

  Color GetFlashingColor( Color a, Color b, float flashTimer, float flashTime )
  {
    // Alternates every half flashTime. For example, with flashTime 0.2 a timer of 0.05 gives
    // floor(0.5)=0, which is even, so a is used; 0.15 gives floor(1.5)=1, so b is used.
    return ( Mathf.FloorToInt( flashTimer / (flashTime * 0.5f) )  % 2 ) == 0 ? a : b;
  }

  Color GetPulsingColor( Color a, Color b, float flashTimer, float flashTime )
  {
    // Lerps by the curve value at the fraction through the current period. For example, a timer of
    // 0.25 with flashTime 0.2 gives 1.25 % 1 = 0.25.
    return Color.Lerp( a, b, AnimationCurveX.bellCurve.Evaluate( (flashTimer / flashTime) % 1.0f ) );
  }


  void ChangeHealth( float health )
  {
    // An exact match skips the call, so an unchanged value never restarts the flash.
    if ( health == healthTween.currentValue )
    {
      return;
    }

    flashTimer = 0f;
    healthTween.Tween( health, tweenTime );
  }

  void SetHealth( float health )
  {
    // Uses a zero-length tween instead of tweenTime and leaves flashTimer untouched.
    healthTween.Tween( health, 0f );
  }

  /// <summary>
  /// Reads Game.Static.player on every access, so the PlayerCreated listener sees the newly created
  /// player.
  /// </summary>
  static Game.Player.IPlayer player { get { return Game.Static.player; } }

}
