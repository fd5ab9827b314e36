/*
 * Exposes console commands that add or remove an FPSCounter component on the main camera's object.
 * Whether the counter is showing depends only on whether that component is present. The handlers
 * are registered in Awake and unregistered in OnDestroy.
 */
using UnityEngine;


using Opencoding.CommandHandlerSystem;

public class ShowHideFPSCounter : MonoBehaviour
{
	public bool IsShowingFPS()
	{
		return GetFPSCounter() != null;
	}
	
	[CommandHandler(Description = "Show Frames Per Second counter")]
	public void ShowFPS()
	{
		ShowFPS(true);
	}
	
	[CommandHandler(Description = "Hide Frames Per Second counter")]
	public void HideFPS()
	{
		ShowFPS(false);
	}

	[CommandHandler(Description = "Toggles showing and hiding the Frames Per Second counter")]
	public void ToggleFPS()
	{
		ShowFPS( IsShowingFPS() == false );
	}

	/// <summary>
	/// Acts only when the state changes, so repeated show or hide calls neither add a second
	/// counter nor destroy a counter that isn't there.
	/// </summary>
	public void ShowFPS(bool shouldShow )
	{
		bool isShowing = IsShowingFPS();
		
		if(shouldShow && !isShowing)
		{
			GetCameraObj().AddComponent<FPSCounter>();
		}
		else if(!shouldShow && isShowing)
		{
			Destroy( GetFPSCounter() );
        }
    }

    GameObject GetCameraObj()
    {
        var camera = Camera.main;
        var cameraObject = camera.gameObject;

        return cameraObject;
    }

    FPSCounter GetFPSCounter()
    {
        var counter = GetCameraObj().GetComponent<FPSCounter>();

        return counter;
    }

    void Awake()
	{
		CommandHandlers.RegisterCommandHandlers(this);
	}
	
	void OnDestroy()
	{
		CommandHandlers.UnregisterCommandHandlers(this);
	}
}
