/*
 * Keeps this panel's bottom edge following the vertical moves of the woodbase object, applying
 * each frame's change in its local Y to the rect's bottom offset.
 */
using UnityEngine;

public class GroupNavigationPanelResizer : MonoBehaviour {
    public GameObject woodbase;

    private float woodY;
    private float panelY;

    private RectTransform rect;
    // Use this for initialization
    void Start () {
        rect = GetComponent<RectTransform>();
        woodY = woodbase.transform.localPosition.y;
    }
	
	// Update is called once per frame
	void Update () {
		if(woodbase.transform.localPosition.y != woodY)
        {
            // Example: woodbase moving from local Y 5 to 3 gives yDifference 2, so offsetMin.y
            // drops by 2.
            float yDifference = woodY - woodbase.transform.localPosition.y;
            woodY = woodbase.transform.localPosition.y;
            panelY = rect.offsetMin.y - yDifference;
            rect.offsetMin = new Vector2(rect.offsetMin.x, panelY);
        }
	}
}
