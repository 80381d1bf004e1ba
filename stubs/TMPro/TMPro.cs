// Stand-in for TextMeshPro (TMP_Text, TextMeshPro, TextMeshProUGUI, TMP_FontAsset, TMP_InputField, FontStyles): components holding what is set on them; no mesh is built.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [System.Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, UpperCase = 16 }

    public partial class TMP_FontAsset : ScriptableObject { }

    public abstract partial class TMP_Text : MaskableGraphic
    {
        string _text = "";
        public virtual string text { get => _text; set => _text = value ?? ""; }
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public FontStyles fontStyle;
        public bool enableAutoSizing;
    }

    public partial class TextMeshPro : TMP_Text, ILayoutElement { }

    public partial class TextMeshProUGUI : TMP_Text, ILayoutElement { }

    public partial class TMP_InputField : Selectable
    {
        public string text = "";
        public bool isFocused { get; private set; }
        public void ActivateInputField() { isFocused = true; }
        public void DeactivateInputField() { isFocused = false; }
        protected override void OnSelect() => ActivateInputField();
    }
}
