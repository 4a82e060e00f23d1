// Stand-in for the Unity engine: UnityEvent with persistent listeners, and the EventSystem side of pointer events.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Lacks Unity's EditorAndRuntime value, which is 1.
    /// </summary>
    public enum UnityEventCallState { Off = 0, RuntimeOnly = 2 }

    // Persistent listeners: what the editor stores on the event; each can be switched off and on.
    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> Calls = new List<Delegate>();
        internal readonly List<UnityEventCallState> States = new List<UnityEventCallState>();

        public int GetPersistentEventCount() => Calls.Count;

        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
            if (index >= 0 && index < States.Count) States[index] = state;
        }

        internal void AddCall(Delegate call)
        {
            Calls.Add(call);
            States.Add(UnityEventCallState.RuntimeOnly);
        }

        // Calls that are on and whose target object still exists.
        internal List<Delegate> Live()
        {
            var live = new List<Delegate>();
            for (int i = 0; i < Calls.Count; i++)
                if (States[i] != UnityEventCallState.Off && !(Calls[i].Target is Object o && o == null)) live.Add(Calls[i]);
            return live;
        }

        // A copy whose listeners on objects inside a cloned tree point at the clones.
        internal UnityEventBase CloneWith(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            for (int i = 0; i < Calls.Count; i++)
            {
                Delegate d = Calls[i];
                if (d.Target is Object o && map.TryGetValue(o, out Object target)) d = Delegate.CreateDelegate(d.GetType(), target, d.Method);
                copy.Calls.Add(d);
                copy.States.Add(States[i]);
            }
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddPersistentListener(UnityAction call) => AddCall(call);

        public void Invoke()
        {
            foreach (Delegate d in Live()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddPersistentListener(UnityAction<T0> call) => AddCall(call);

        /// <summary>
        /// Invoke is internal here, whereas Unity's UnityEvent&lt;T0&gt;.Invoke is public.
        /// </summary>
        internal void Invoke(T0 arg0)
        {
            foreach (Delegate d in Live()) ((UnityAction<T0>)d)(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is ignored here, while Unity's BaseEventData keeps it to reach
        /// the current input module and selected object.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        internal static readonly List<EventSystem> Enabled = new List<EventSystem>();

        public static EventSystem current => Enabled.Count > 0 ? Enabled[Enabled.Count - 1] : null;
        public GameObject currentSelectedGameObject { get; set; }
        internal bool PointerOverUI { get; set; }

        public bool IsPointerOverGameObject() => (current ?? this).PointerOverUI;

        internal override void EngineEnable()
        {
            Enabled.Remove(this);
            Enabled.Add(this);
        }

        internal override void EngineDisable() => Enabled.Remove(this);
    }
}
