/*
 * Edit-mode component with no members and no behaviour of its own.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PrepareRacetrack: MonoBehaviour {
}
