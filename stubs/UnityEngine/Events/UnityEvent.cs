// Stand-in for UnityEngine.Events (UnityAction, UnityEvent): listener lists invoked for real.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public partial class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }
}
