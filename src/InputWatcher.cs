/*
 * Moves a marker to the cursor while the left mouse button is held, fading and scaling its
 * CanvasGroup in, and fades it out in place when released.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputWatcher : MonoBehaviour
{
	//-----------------------------------------------------------------------
	// Member Variables

	private CanvasGroup canvas_group;

	void Start()
	{
		canvas_group = this.gameObject.GetComponent<CanvasGroup>();
	}
	
	// Update is called once per frame
	void Update()
	{
		bool firing = false;
		Vector2 position = new Vector2(0f, 0f);
		firing = Input.GetMouseButton(0);
		position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		if(firing)
		{
			// At 10 per second alpha goes from 0 to 1 in 0.1 s; scale follows alpha below, so the
			// marker shrinks as it fades.
			canvas_group.alpha = Mathf.Min(1f, canvas_group.alpha +  10f * Time.deltaTime);
			this.transform.position = position;
		}
		else
		{
			canvas_group.alpha = Mathf.Max(0f, canvas_group.alpha -  10f * Time.deltaTime);
		}

		canvas_group.transform.localScale = new Vector3(canvas_group.alpha, canvas_group.alpha, 1f);
	}
}
