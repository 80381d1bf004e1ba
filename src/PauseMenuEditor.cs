/*
 * Runs in edit mode as well. Each frame it stacks the option rects in a column: the first sits
 * topMargin below the top edge of rt, and each next one sits midMargin lower.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PauseMenuEditor : MonoBehaviour
{
    public RectTransform rt;

    public GameObject[] options;

    public float topMargin;

    public float midMargin;

    private void Awake()
    {
    }

    private void Update()
    {
        // Half the height gives the top edge from the center; for example, height 400, topMargin
        // 50 and midMargin 60 give y = 150, 90, 30.
        float num = rt.sizeDelta.y / 2f;
        for (int i = 0; i < options.Length; i++)
        {
            ((RectTransform)options[i].transform).anchoredPosition = new Vector2(0f, num - topMargin - midMargin * (float)i);
        }
    }
}
