/*
 * Attaches this object's Canvas to the GUI camera on the GUI sorting layer, at order 1000 plus
 * sort. Update retries every frame until the camera instance exists.
 */
using UnityEngine;

public class FindGUICamera : MonoBehaviour {

    UnityEngine.Canvas canvas;
    public int sort;
	void Start () {
        canvas = GetComponent<UnityEngine.Canvas>();

        if (canvas && GUICameraScript.instance)
        {
            canvas.worldCamera = GUICameraScript.instance.cam;
            canvas.sortingLayerName = "GUI";
            canvas.sortingOrder = 1000 + sort;
        }
	}
	
	// Update is called once per frame
	void Update () {
        // Start assigns the camera only when the instance already exists, so this check covers one
        // that appears later.
        if (canvas.worldCamera == null && GUICameraScript.instance)
        {
            canvas.worldCamera = GUICameraScript.instance.cam;
            canvas.sortingLayerName = "GUI";
            canvas.sortingOrder = 1000 + sort;
        }
	}
}
