/*
 * Makes this object follow a target each late frame. The local position, rotation and scale it had
 * at Awake become offsets from the target's world position, rotation and local scale. With no
 * target set, editor reset or validation falls back to the parent.
 */
using UnityEngine;

public class SmoothFollow : MonoBehaviour
{
    public GameObject target;

    private Vector3 offsetPosition;
    private Quaternion offsetRotation;
    private Vector3 offsetScale;

    void Awake()
    {
        // Captured once, so later edits to the local transform are overwritten in LateUpdate while
        // a target exists.
        offsetPosition = transform.localPosition;
        offsetRotation = transform.localRotation;
        offsetScale = transform.localScale;
    }

    public void Reset()
    {
        CheckTarget();
    }

    public void OnValidate()
    {
        CheckTarget();
    }

    void CheckTarget()
    {
        if (target == null) target = transform.parent != null ? transform.parent.gameObject : null;
    }

    public void LateUpdate()
    {
        if ( target != null )
        {
            transform.position = target.transform.position + offsetPosition;
            // The rotation offset is applied in the target's frame, so it turns with the target;
            // the position offset does not rotate.
            transform.rotation = target.transform.rotation*offsetRotation;
            // Scale multiplies per axis, so a target of 2,1,1 with an offset of 0.5,1,1 gives
            // 1,1,1.
            transform.localScale = new Vector3(target.transform.localScale.x * offsetScale.x, target.transform.localScale.y * offsetScale.y, target.transform.localScale.z * offsetScale.z);
        }
    }
}
