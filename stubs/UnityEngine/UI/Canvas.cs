// Stand-in for UnityEngine.Canvas: holds its camera and sorting (the game's own global Canvas class shadows this name in src).
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed partial class Canvas : Behaviour
    {
        public Camera worldCamera;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        // Nothing is drawn, so there is no pending canvas geometry to bring up to date.
        public static void ForceUpdateCanvases() { }
    }
}
