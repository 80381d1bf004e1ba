// Stand-in for UnityEngine.EventSystems (UIBehaviour, EventSystem): the current event system and the object it has selected.
namespace UnityEngine.EventSystems
{
    public partial class UIBehaviour : MonoBehaviour { }

    public partial class EventSystem : UIBehaviour
    {
        // The last enabled event system, null when the scene holds none.
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        protected virtual void OnEnable() { current = this; }
        protected virtual void OnDisable() { if (current == this) current = null; }
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
    }
}
