/*
 * Each frame, sizes a pointer panel from its parent menu option's width and colors it from that
 * option's selection state.
 */
using UnityEngine;
using UnityEngine.UI;

public class DynamicTitlePanel : MonoBehaviour {
    RectTransform pointerRect;
    RectTransform parentRect;
    MenuOption parentOption;
    Image image;
    public float pointerSizeScale = 2;
    public float pointerSizeOffset = 200;
    public float pointerVerticalSize = 100;
    void Start () {
        parentRect = transform.parent.GetComponent<RectTransform>();
        parentOption = transform.parent.GetComponent<MenuOption>();
        pointerRect = GetComponent<RectTransform>();
        image = GetComponent<Image>();
	}
	
	void Update () {
        if (parentOption.selected){
            image.color = parentOption.UnselectedColor;
        }else{
            image.color = parentOption.SelectedColor;
        }
        // Width scales the parent width and adds an offset, so a 300-wide parent with scale 2 and
        // offset 200 gives 800, while height stays fixed.
        pointerRect.sizeDelta = new Vector2(parentRect.sizeDelta.x * pointerSizeScale + pointerSizeOffset, pointerVerticalSize);
    }
}
