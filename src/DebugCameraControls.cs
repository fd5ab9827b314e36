/*
 * Moves and rotates the object each frame as a free-flying debug camera, and ignores input while
 * the mouse is over UI. Movement along the three local axes reads configurable input axes, scaled
 * by flySpeed and frame time. Shift and Control multiply the speed, and holding the left mouse
 * button turns the mouse axes into yaw and pitch.
 */
using UnityEngine;


using Input = UnityEngine.Input;

/// <summary>
/// Adapted From UnityStandardAssets.Cameras.FreeLookCam
/// </summary>
public class DebugCameraControls : MonoBehaviour
{
	//------------------------------------------------------
	// Variables

    public float flySpeed = 0.25f; // How fast to fly / pan
    /// <summary>
    /// Applied while either Shift key is held; with Control held as well, both ratios apply, e.g.
    /// 0.25 × 4 × 0.25 = 0.25.
    /// </summary>
    public float speedUpRatio = 4.0f;
	public float slowDownRatio = 0.25f;

	/// <summary>
	/// Setting any axis name to an empty string turns off that movement or rotation axis.
	/// </summary>
	public string moveForwardAxisName = "Forward";
    public string moveRightAxisName = "Horizontal";
    public string moveUpAxisName = "Vertical";

    public string rotateRightAxisName = "Mouse X";
    public string rotateUpAxisName = "Mouse Y";    

    //------------------------------------------------------
	// MonoBehaviour Messages

    public void Update()
    {
        if ( Utils.Input.IsMouseOverUI() == false )
        {
            float moveSpeed = flySpeed;

            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                moveSpeed *= speedUpRatio;
            }

            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
	            moveSpeed *= slowDownRatio;
            }

            if (moveForwardAxisName != string.Empty)
                transform.Translate( Time.deltaTime * moveSpeed * Input.GetAxis( moveForwardAxisName ) * Vector3.forward);

            if (moveRightAxisName != string.Empty)
                transform.Translate( Time.deltaTime * moveSpeed * Input.GetAxis( moveRightAxisName ) * Vector3.right);

            if (moveUpAxisName != string.Empty)
                transform.Translate( Time.deltaTime * moveSpeed * Input.GetAxis( moveUpAxisName ) * Vector3.up );

			if (Input.GetMouseButton(MouseButtonIndex.lmb))
            {
                if (rotateRightAxisName != string.Empty)
                    transform.rotation = transform.rotation * Quaternion.AngleAxis( Input.GetAxis( rotateRightAxisName), Vector3.up);

                if (rotateUpAxisName != string.Empty)
                    transform.rotation = transform.rotation * Quaternion.AngleAxis( Input.GetAxis( rotateUpAxisName), Vector3.left);
			}
        }
    }
}
