/*
 * Forwards Unity's per-camera lifecycle and render messages to subscribers. Each message handler
 * checks whether its event has listeners and, if it does, raises it with the Camera cached in
 * Awake.
 */
using UnityEngine;


[RequireComponent( typeof( Camera ) )]
public sealed class CameraListener : MonoBehaviour, ICameraListener
{
    Camera _camera;

    /// <summary>
    /// Looks the component up on each access instead of reading _camera, so it returns the camera
    /// even before Awake has run.
    /// </summary>
    Camera ICameraListener.camera => GetComponent<Camera>();

	public event CameraListenerCallHandler onEnableEvent;
    public event CameraListenerCallHandler onDisableEvent;
    public event CameraListenerCallHandler onUpdateEvent;
    public event CameraListenerCallHandler onPreCullEvent;
    public event CameraListenerCallHandler onPostCullEvent;
    public event CameraListenerCallHandler onPostRenderEvent;

	void Awake()
	{
		// Cached once so the per-frame and render callbacks pass the camera without a component
		// lookup.
		_camera = GetComponent<Camera>();
	}
	
	void OnEnable()
    {
        if ( onEnableEvent != null )
            onEnableEvent( _camera );
    }

    void OnDisable()
    {
        if ( onDisableEvent != null )
            onDisableEvent( _camera );
    }

    void Update()
    {
        if ( onUpdateEvent != null )
            onUpdateEvent( _camera );
    }

    void OnPreCull()
    {
        if ( onPreCullEvent != null )
            onPreCullEvent( _camera );
    }

    void OnPreRender()
    {
        if ( onPostCullEvent != null )
            onPostCullEvent( _camera );
    }

    void OnPostRender()
    {
        if ( onPostRenderEvent != null )
            onPostRenderEvent( _camera );
    }
}

[System.Serializable]
public class ICameraListenerContainer : IUnifiedContainer<ICameraListener> {}
