// Stand-in for UnityEngine.UI's controls and layout (Selectable, InputField, HorizontalLayoutGroup, LayoutRebuilder): they hold their state; a rebuild lays children out in a row.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public partial class Selectable : UIBehaviour
    {
        // Makes this the event system's selection, as a click or navigation would.
        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
            OnSelect();
        }
        protected virtual void OnSelect() { }
    }

    public partial class InputField : Selectable
    {
        public string text = "";
        public bool isFocused { get; private set; }
        public void ActivateInputField() { isFocused = true; }
        public void DeactivateInputField() { isFocused = false; }
        protected override void OnSelect() => ActivateInputField();
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract partial class LayoutGroup : UIBehaviour
    {
        public abstract void SetLayout();
    }

    public partial class HorizontalLayoutGroup : LayoutGroup
    {
        public float spacing;
        // Active children go left to right from the group's top-left corner, each by its own width, as with upper-left alignment.
        public override void SetLayout()
        {
            float x = 0;
            foreach (Transform c in transform)
            {
                if (!c.gameObject.activeSelf || !(c is RectTransform child)) continue;
                Vector2 size = child.sizeDelta;
                child.anchorMin = child.anchorMax = new Vector2(0, 1);
                child.anchoredPosition = new Vector2(x + size.x * child.pivot.x, -size.y * (1 - child.pivot.y));
                x += size.x + spacing;
            }
        }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            foreach (var g in layoutRoot.GetComponentsInChildren<LayoutGroup>()) g.SetLayout();
        }
        // No layout pass runs later in the stand-in, so the rebuild is done at once.
        public static void MarkLayoutForRebuild(RectTransform rect) => ForceRebuildLayoutImmediate(rect);
    }
}
