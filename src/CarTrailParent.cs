/*
 * Holds a reference from the spawned trail object back to its CarTrail.
 */
using UnityEngine;

public class CarTrailParent : MonoBehaviour
{
    public CarTrail carTrail;
}
