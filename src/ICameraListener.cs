using UnityEngine;

public delegate void CameraListenerCallHandler( Camera camera );

/// <summary>
/// A camera whose per-frame updates others can follow.
/// </summary>
public interface ICameraListener {
	Camera camera { get; }
	event CameraListenerCallHandler onUpdateEvent;
}
