/*
 * Runs in edit mode as well and draws a horizontal LineRenderer segment through the object's world
 * position, lineLength to each side, refreshed every frame.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MenuOptionEditor : MonoBehaviour {
    LineRenderer line;
    RectTransform rt;
    public float lineLength;

	void Awake () {
        rt = (RectTransform)transform;
        line = GetComponent<LineRenderer>();
    }

    void Update()
    {
        float width;
        width = transform.localScale.x * rt.sizeDelta.x / 2;
        Vector3[] lineArray = { new Vector2(transform.position.x-lineLength, transform.position.y), new Vector2(transform.position.x+ lineLength, transform.position.y) };
        line.SetPositions(lineArray);
    }
}
