using UnityEngine;

/// <summary>
/// Car pivot. This class will have all neccesary info to calculate the movement. Will calculate the position of the rigidboy asociated
/// </summary>
[RequireComponent(typeof(CarBehavior))]
public class CarPivot : MonoBehaviour 
{
	/// <summary>
	/// Holds a target point ahead of the car on the spline, shifted sideways to a lane, for
	/// steering to aim at.
	/// </summary>
	[HideInInspector]
	public enum LaneType {Left, Center, Right }

	[HideInInspector]
	public GameObject carPivot;
	private float strafeValue = 2.4f;
	private float advanceValue = 10f;
	private float percent;
	private CarBehavior carBehavior;
	[HideInInspector]
	public float currentStrafe, firstStrafe, secondStrafe;
	[HideInInspector]
	public float overtakeHelper;

	void Awake()
	{
		carBehavior = gameObject.GetComponent<CarBehavior> ();
		// The pivot lives at the scene root so it never inherits the car's movement.
		carPivot = new GameObject ();
		carPivot.transform.parent = null;
	}
		
	public void UpdatePivotPosition(){
		// calculamos el procentaje de indice de spline donde esta el coche en funcion de su distancia.
		// le damos una proyeccion por delante de la velocidad pasada al porcentaje total de la carrera
		// para que el pivot se mueva adelantado a su posición en relación con la velocidad.
		if (carBehavior.isSlowedDown) {
			advanceValue = 5f;
			// Lookahead is clamped speed plus a fixed distance, converted to a fraction of track
			// length and wrapped to 0..1; e.g. speed 30 normal gives 10 + 10 = 20 units ahead.
			percent = Mathf.Repeat ((float)carBehavior.percent + (Mathf.Clamp ((float)carBehavior.speed / 5, 1, 17) + advanceValue - overtakeHelper) / carBehavior.trackLength, 1f);
		} else {
			advanceValue = 10;
			percent = Mathf.Repeat ((float)carBehavior.percent + (Mathf.Clamp ((float)carBehavior.speed / 3, 1, 17) + advanceValue - overtakeHelper) / carBehavior.trackLength, 1f);
		}

		// ponemos el pivot en el punto del spline que queremos.
		carPivot.transform.position = carBehavior.trackSpline.GetPositionOnSpline(percent);
		carPivot.transform.rotation = carBehavior.trackSpline.GetOrientationOnSpline(percent);

		// offsetamos la posicion la posicion.
		carPivot.transform.position += transform.right * currentStrafe;
	}		

	/// <summary>
	/// Stores both lane offsets (±2.4 or 0) but only the first becomes the current one.
	/// </summary>
	public void DoStrafe(LaneType firstLane, LaneType secondLane){
		switch (firstLane) {
		case LaneType.Center:
			firstStrafe = 0;
			break;
		case LaneType.Left:
			firstStrafe = -strafeValue;
			break;
		case LaneType.Right:
			firstStrafe = strafeValue;
			break;
		}

		switch (secondLane) {
		case LaneType.Center:
			secondStrafe = 0;
			break;
		case LaneType.Left:
			secondStrafe = -strafeValue;
			break;
		case LaneType.Right:
			secondStrafe = strafeValue;
			break;
		}

		currentStrafe = firstStrafe;
	}

	void OnDrawGizmos()
	{
		//Aqui pintamos los pivots
		if (carPivot != null) {
			Gizmos.color = new Color (0, 1, 0, 1);
			Gizmos.DrawWireSphere (carPivot.transform.position, 0.4f);
		}
	}
}
