/*
 * Keeps a separate trigger object trailing behind the car on the track spline. Awake creates it
 * unparented on layer 15, with a back-reference and a box collider. Start then repositions it
 * every four fixed timesteps from the car's progress and speed, so the gap behind the car shrinks
 * as the car speeds up.
 */
using UnityEngine;

[RequireComponent(typeof(CarBehavior))]
[RequireComponent(typeof(CarPivot))]
public class CarTrail : MonoBehaviour
{
    [HideInInspector]
    public OvertakeStatus overtakeStatus;
    [HideInInspector]
    public GameObject carTrail;
    CarBehavior carBehavior;
    /// <summary>
    /// Track fraction of the trail, in [0, 1), recomputed on each UpdateTrailPosition call.
    /// </summary>
    float percent;

    [HideInInspector]
    public enum OvertakeStatus
    {
        None,
        Overtake,
        TryOutside
    }

    void Awake ()
    {
        // Refs
        carBehavior = this.gameObject.GetComponent<CarBehavior>();

        // Set enums
        overtakeStatus = OvertakeStatus.None;
        
        // Add car trail
        carTrail = new GameObject();
        carTrail.layer = 15;
        carTrail.name = "CarTrail";
        carTrail.transform.parent = null;
        CarTrailParent trailParentScript = carTrail.AddComponent <CarTrailParent>();
        trailParentScript.carTrail = this;

        // Add collider                
        BoxCollider carTrailCollider = carTrail.AddComponent<BoxCollider>();
        // Collider spans 14 wide, 4 high and 6 deep; with center y 1.5 it covers heights -0.5 to
        // 3.5, the same rectangle OnDrawGizmos outlines.
        carTrailCollider.size = new Vector3(7 * 2, 2 * 2, 3 * 2);
        carTrailCollider.center = new Vector3(0, 1.5f, 3);
        carTrailCollider.isTrigger = true;
    }
    
    // Use this for initialization
    void Start()
    {
        // The first call waits carBehavior.calcStartTime seconds; at a 0.02 s fixed step it then
        // repeats every 0.08 s.
        InvokeRepeating("UpdateTrailPosition", carBehavior.calcStartTime, Time.fixedDeltaTime * 4);     
    }

    void UpdateTrailPosition()
    {        
        // Gap in track units is 60 - speed²/8 clamped to 10..50, turned into a fraction by
        // trackLength and wrapped. Example: speed 10 gives 47.5; with trackLength 1000 and car
        // percent 0.02, that gives 0.02 - 0.0475, wrapped to 0.9725.
        percent = (Mathf.Repeat(carBehavior.percent - Mathf.Clamp(60 - carBehavior.speed * carBehavior.speed / 8, 10, 50) / carBehavior.trackLength, 1));
        carTrail.transform.position = carBehavior.trackSpline.GetPositionOnSpline(percent);
        carTrail.transform.rotation = carBehavior.trackSpline.GetOrientationOnSpline(percent);
        // Keeps only the spline's yaw so the collider stays level regardless of the spline's pitch
        // and roll.
        carTrail.transform.localEulerAngles = new Vector3(0, carTrail.transform.localEulerAngles.y, 0);
    }  

    /// <summary>
    /// Outlines the collider's width and height at the trail origin, without the collider's z
    /// offset of 3.
    /// </summary>
    void OnDrawGizmos()
    {
        if(carTrail != null)
        {
            Gizmos.color = new Color(0, 1, 0, 1);

            Gizmos.DrawLine(carTrail.transform.position + carTrail.transform.right * 7 + carTrail.transform.up * 3.5f,
                            carTrail.transform.position - carTrail.transform.right * 7 + carTrail.transform.up * 3.5f);

            Gizmos.DrawLine(carTrail.transform.position + carTrail.transform.right * 7 - carTrail.transform.up * 0.5f,
                            carTrail.transform.position - carTrail.transform.right * 7 - carTrail.transform.up * 0.5f);

            Gizmos.DrawLine(carTrail.transform.position + carTrail.transform.right * 7 + carTrail.transform.up * 3.5f,
                            carTrail.transform.position + carTrail.transform.right * 7 - carTrail.transform.up * 0.5f);
            
            Gizmos.DrawLine(carTrail.transform.position - carTrail.transform.right * 7 + carTrail.transform.up * 3.5f,
                            carTrail.transform.position - carTrail.transform.right * 7 - carTrail.transform.up * 0.5f);
        }      
    }
}
