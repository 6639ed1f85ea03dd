/*
 * Keeps one page of UI under this transform and switches pages by sliding. LoadFirstPage clears
 * the children and places the named prefab at the origin as currentPage. LoadNewPage needs a
 * currentPage, spawns the named prefab as nextPage one gap away, and repeatedly invokes
 * UpdateScrolling. UpdateScrolling slides both pages until the new one sits at the origin, then
 * destroys the old page and promotes the new one. Both loaders match prefabs by name and return
 * null when none matches.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIItemPageManager : MonoBehaviour {
	
	public enum TransitionDirection{
		Up,
		Down,
		Left,
		Right
	}
	
	public TransitionDirection transitionDirection = TransitionDirection.Down; 
	
	[HideInInspector]
	public GameObject currentPage, nextPage;
	
	public GameObject[] availablePages;
	
	public float pageGapX = 850, pageGapY = 850;
	
	private Vector2 finalPosition;
	private float transitionTime;
	
	public GameObject LoadFirstPage(string pageName){
		
		CancelInvoke("UpdateScrolling");
		if (this.transform.childCount > 0){
			
			foreach (Transform t in this.transform){
				// Destroy takes effect at the end of the frame, so iterating the children while
				// destroying them is allowed here.
				Destroy (t.gameObject);
			}
			
		}
		
		
		for (int i = 0; i < availablePages.Length; i ++){
			if (pageName == availablePages [i].name){
				GameObject go = Instantiate (availablePages[i]);
				
				go.transform.SetParent (this.transform);
				go.transform.localScale = Vector3.one;
				
				go.GetComponent <RectTransform>().anchoredPosition = Vector2.zero;
				
				currentPage = go;
				
				return go;
			}
		}
		
		return null;
	}
	
	public GameObject LoadNewPage(string pageName, TransitionDirection direction){
		
		if (!currentPage){
			return null;
		}
		
		// Check if started another transiction
		if (IsInvoking("UpdateScrolling")){
			CancelInvoke("UpdateScrolling");
			transitionTime = 1;
			UpdateScrolling ();
		}
		
		for (int i = 0; i < availablePages.Length; i ++){
			if (pageName == availablePages [i].name){
				
				// The direction is where the old page goes, and the new page starts at the
				// opposite offset. For example, Up sends currentPage to (0, 850) and the new page
				// slides up from (0, -850) with the default gaps.
				switch (direction){
				case TransitionDirection.Up:
					finalPosition = new Vector2(0, pageGapY);
					break;
					
				case TransitionDirection.Down:
					finalPosition = new Vector2(0, -pageGapY);
					break;
					
				case TransitionDirection.Left:
					finalPosition = new Vector2(-pageGapX, 0);
					break;
					
				case TransitionDirection.Right:
					finalPosition = new Vector2(pageGapX, 0);
					break;
				}
				
				GameObject go = Instantiate (availablePages[i]);
				
				go.transform.SetParent (this.transform);
				go.transform.localScale = Vector3.one;
				
				go.GetComponent <RectTransform>().anchoredPosition = -finalPosition;
				
				nextPage = go;
				
				transitionTime = 0;
				InvokeRepeating("UpdateScrolling", 0, 0.0166666f);
				
				AkSoundEngine.PostEvent("bubble_gui_play", GameManager.Instance.gameObject);
				return go;
			}
		}
		
		return null;
	}
	
	private void UpdateScrolling(){
		
		try {
			GameObject aux = nextPage;
			GameObject aux2 = currentPage;
		} catch {
			return;
		}
		
		if (nextPage == null || currentPage == null){
			return;
		}
		
		// Time advances by fixedDeltaTime on each invoked call, not by elapsed time; a
		// fixedDeltaTime of 0.02 gives 50 calls.
		transitionTime += Time.fixedDeltaTime;
		transitionTime = Mathf.Clamp01(transitionTime);
		
		float currentX = currentPage.GetComponent <RectTransform>().anchoredPosition.x;
		float currentY = currentPage.GetComponent <RectTransform>().anchoredPosition.y;
		float nextX = nextPage.GetComponent <RectTransform>().anchoredPosition.x;
		float nextY = nextPage.GetComponent <RectTransform>().anchoredPosition.y;
		
		// Each step eases from the page's current position rather than its start, with a rising
		// weight, so the motion chases the target and lands on it exactly when transitionTime
		// reaches 1.
		currentX = Mathf.SmoothStep (currentX, finalPosition.x, transitionTime);
		currentY = Mathf.SmoothStep (currentY, finalPosition.y, transitionTime);
		nextX = Mathf.SmoothStep (nextX, 0, transitionTime);
		nextY = Mathf.SmoothStep (nextY, 0, transitionTime);
		
		currentPage.GetComponent <RectTransform>().anchoredPosition = new Vector2 (currentX,currentY);
		
		nextPage.GetComponent <RectTransform>().anchoredPosition = new Vector2 (nextX,nextY);
		
		if (transitionTime >= 1){
			CancelInvoke ("UpdateScrolling");
			Destroy (currentPage);
			currentPage = nextPage;
			nextPage = null;
		}
	}
	
}
