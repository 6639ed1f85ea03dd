// Stand-in for the Wwise sound engine: the component that makes a GameObject a sound source.
using UnityEngine;

public class AkGameObj : MonoBehaviour
{
}
