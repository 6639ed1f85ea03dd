using UnityEngine.UI;

/// <summary>
/// A scroll rect inside another one (a friend row inside the friend list), linked to the outer one.
/// </summary>
public class SecondScrollRect : ScrollRect
{
	public ScrollRect OtherScrollRect;
}
