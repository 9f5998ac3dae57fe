// Stand-in for Unity's event system (UnityEngine.EventSystems): pointer event data, the pointer handler interfaces and
// ExecuteEvents, which delivers an event to the handlers of a GameObject as Unity's EventSystem does.
// How the host's pointer reaches the game (what Unity's EventSystem does for the object its raycast hit):
//   var data = new PointerEventData { pointerCurrentRaycast = new RaycastResult { gameObject = go, worldPosition = p, worldNormal = n } };
//   tap:   ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
//          ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler);   // Button.onClick runs from here
//   hover: ExecuteEvents.Execute(old, data, ExecuteEvents.pointerExitHandler); ExecuteEvents.Execute(go, data, ExecuteEvents.pointerEnterHandler);
// Stand-in only: PointerEventData/BaseEventData are made without an EventSystem argument.
using System;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public RaycastResult pointerCurrentRaycast { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public Vector3 worldPosition, worldNormal;
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick((PointerEventData)d);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit((PointerEventData)d);

        // Calls functor on every active and enabled component of target that implements T; true if there was one.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var found = false;
            if (target == null) return false;
            foreach (var h in target._components.OfType<T>().ToArray())
            {
                if (!(h is Behaviour b) || !b.isActiveAndEnabled) continue;
                found = true;
                try { functor(h, eventData); } catch (Exception e) { Debug.LogException(e); }
            }
            return found;
        }

        // Sends the event to the first object from root up its parents that has a handler; returns that object or null.
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }
    }
}
