// Stand-in for UnityEngine.UI's graphics (Graphic, MaskableGraphic, Image, RawImage, Text): components holding what is set on them; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement { }

    [RequireComponent(typeof(RectTransform))]
    public partial class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public Material material;
    }

    public partial class MaskableGraphic : Graphic { }

    public partial class Image : MaskableGraphic, ILayoutElement
    {
        public Sprite sprite;
        float _fillAmount = 1f;
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
    }

    public partial class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public partial class Text : MaskableGraphic, ILayoutElement
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
    }
}
