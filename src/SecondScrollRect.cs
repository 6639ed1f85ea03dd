using UnityEngine.UI;

/// <summary>
/// A scroll rect inside another one (a friend row inside the friend list). In Unity it hands the
/// drags it does not use on to OtherScrollRect; the engine stand-in has no drag events, so here it
/// only keeps the link.
/// </summary>
public class SecondScrollRect : ScrollRect
{
	public ScrollRect OtherScrollRect;
}
