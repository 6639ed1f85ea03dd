/*
 * Moves the object along its own axes by movementDirection each physics step, then adds
 * rotationDelta to its local Euler angles.
 */
using UnityEngine;

public class DollyCamera : MonoBehaviour
{
    public Vector3 movementDirection;
    public Vector3 rotationDelta = Vector3.zero;

    void FixedUpdate()
    {
        transform.position += transform.up * movementDirection.y;
        transform.position += transform.right * movementDirection.x;
        transform.position += transform.forward * movementDirection.z;

        transform.localEulerAngles += rotationDelta;
    }
}
