using UnityEngine;

/// <summary>
/// Counts frames per second over half-second spans and shows the count in the screen's top
/// left corner.
/// </summary>
public class FPSCounter : MonoBehaviour {
	const float kSpanSeconds = 0.5f;

	float _fps;
	int _framesInSpan;
	float _spanTime;

	void Update() {
		_framesInSpan++;
		_spanTime += Time.unscaledDeltaTime;
		if( _spanTime >= kSpanSeconds ) {
			_fps = _framesInSpan / _spanTime;
			_framesInSpan = 0;
			_spanTime = 0f;
		}
	}

	void OnGUI() {
		GUI.Label( new Rect( 10f, 10f, 100f, 20f ), _fps.ToString( "F0" ) + " FPS" );
	}
}
