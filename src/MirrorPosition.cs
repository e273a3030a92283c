/*
 * Every frame, copies the target transform's world position onto this object, limited to the axes
 * whose inspector flags are set; the other axes keep this object's own value.
 */
using UnityEngine;

public class MirrorPosition : MonoBehaviour
{
    public Transform mirrorObject;

    [SerializeField]
    private bool x = true;

    [SerializeField]
    private bool y = true;

    [SerializeField]
    private bool z = true;

    private void Update()
    {
        if (mirrorObject == null)
        {
            return;
        }

        // With all three flags set, the whole position is copied at once.
        if (x && y && z)
        {
            transform.position = mirrorObject.position;
            return;
        }

        // Vector3 is a struct, so the edits go to a copy that is written back at the end.
        var position = transform.position;
        if (x)
        {
            position.x = mirrorObject.position.x;
        }

        if (y)
        {
            position.y = mirrorObject.position.y;
        }

        if (z)
        {
            position.z = mirrorObject.position.z;
        }

        transform.position = position;
    }
}
