using UnityEngine;

/// <summary>
/// Rotate the transform of this object to face the user 
/// </summary>
public class LookAtCamera : MonoBehaviour
{
    void LateUpdate()
    {
        var camera = Camera.main;
        // Matches the camera's forward and up rather than aiming at its position.
        transform.LookAt(transform.position + camera.transform.rotation * Vector3.forward, camera.transform.rotation * Vector3.up);
    }
}
