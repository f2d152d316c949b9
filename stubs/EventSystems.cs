// Plain stand-in for Unity's UnityEngine.EventSystems (no rendering): pointer handler interfaces, event data, EventTrigger and ExecuteEvents delivery.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    // The scene's event system: `current` is the first enabled one. Its UI raycast hits every enabled
    // graphic with raycastTarget under a canvas whose rect holds the screen point (CanvasGroups with
    // blocksRaycasts off let the pointer through); the topmost (last drawn) graphic comes first.
    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> _systems = new List<EventSystem>();

        public static EventSystem current => _systems.Count > 0 ? _systems[0] : null;

        private void OnEnable() => _systems.Add(this);

        private void OnDisable() => _systems.Remove(this);

        public bool IsPointerOverGameObject()
        {
            if (Mouse.current == null)
                return false;

            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData { position = Mouse.current.position.ReadValue() }, results);
            return results.Count > 0;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<Graphic>();
            foreach (Graphic graphic in FindObjectsByType<Graphic>(FindObjectsSortMode.None))
            {
                if (graphic.enabled && graphic.raycastTarget && HitsGraphic(graphic, eventData.position))
                    hits.Add(graphic);
            }
            hits.Sort((a, b) => CompareDrawOrder(b.transform, a.transform));
            foreach (Graphic graphic in hits)
                raycastResults.Add(new RaycastResult { gameObject = graphic.gameObject });
        }

        private static bool HitsGraphic(Graphic graphic, Vector2 screenPoint)
        {
            Canvas canvas = graphic.GetComponentInParent<Canvas>();
            if (canvas == null || !canvas.enabled)
                return false;

            for (Transform t = graphic.transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.blocksRaycasts)
                        return false;
                }
            }

            Camera eventCamera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null
                : canvas.worldCamera != null ? canvas.worldCamera
                : canvas.renderMode == RenderMode.WorldSpace ? Camera.main : null;
            return RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, screenPoint, eventCamera);
        }

        // Hierarchy draw order: roots by creation, then parents before children, siblings in order.
        private static int CompareDrawOrder(Transform a, Transform b)
        {
            List<int> pathA = DrawPath(a);
            List<int> pathB = DrawPath(b);
            for (int i = 0; i < pathA.Count && i < pathB.Count; i++)
            {
                if (pathA[i] != pathB[i])
                    return pathA[i].CompareTo(pathB[i]);
            }
            return pathA.Count.CompareTo(pathB.Count);
        }

        private static List<int> DrawPath(Transform t)
        {
            var path = new List<int>();
            for (; t.parent != null; t = t.parent)
                path.Insert(0, t.GetSiblingIndex());
            path.Insert(0, t.gameObject.GetInstanceID());
            return path;
        }
    }

    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4
    }

    public class EventTrigger : MonoBehaviour,
        IPointerEnterHandler,
        IPointerExitHandler,
        IPointerDownHandler,
        IPointerUpHandler,
        IPointerClickHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray())
            {
                if (entry.eventID == id && entry.callback != null)
                    entry.callback.Invoke(eventData);
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);

        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);

        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);

        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);

        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } =
            (handler, data) => handler.OnPointerEnter((PointerEventData)data);

        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } =
            (handler, data) => handler.OnPointerExit((PointerEventData)data);

        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } =
            (handler, data) => handler.OnPointerDown((PointerEventData)data);

        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } =
            (handler, data) => handler.OnPointerUp((PointerEventData)data);

        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } =
            (handler, data) => handler.OnPointerClick((PointerEventData)data);

        // Calls the function on every component of the target that implements T and is active and enabled.
        // Returns true when at least one component handled the event.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor)
            where T : IEventSystemHandler
        {
            if (target == null)
                return false;

            bool handled = false;
            foreach (Component component in target.GetComponents<Component>())
            {
                if (!(component is T handler))
                    continue;
                if (component is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                    continue;

                functor(handler, eventData);
                handled = true;
            }
            return handled;
        }
    }
}
