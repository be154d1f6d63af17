// Stand-in for Unity's UI (UnityEngine.UI, .Events, .EventSystems, Canvas): a plain stand-in with
// no layout engine and no renderer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Minimal Canvas, UI, event and event-system types with no layout or rendering; EventSystem
    /// hit-tests active scene objects by rectangle arithmetic.
    /// </summary>
    public class Canvas : Behaviour { }

    public class CanvasRenderer : Component
    {
        Color color = Color.white;
        public void SetColor(Color c) { color = c; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }

        /// <summary>An exception of a listener is logged and the next listener runs.</summary>
        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToList())
            {
                try { call(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
        public int fontSize = 40;
        /// <summary>
        /// In this stub the width is characters times fontSize times 0.6, so 3 characters at size
        /// 40 give 72; Unity measures it from the font's glyphs instead.
        /// </summary>
        public float preferredWidth { get { return (text ?? string.Empty).Length * fontSize * 0.6f; } }
        public float preferredHeight { get { return string.IsNullOrEmpty(text) ? 0 : fontSize * 1.2f; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        [NonSerialized] ButtonClickedEvent clicked = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return clicked; } }
    }

    public class CanvasScaler : Behaviour
    {
        public Vector2 referenceResolution = new Vector2(1080, 1920);
        public float matchWidthOrHeight;
    }

    public class HorizontalLayoutGroup : Behaviour
    {
        public float spacing;
        public TextAnchor childAlignment;
    }

    public class VerticalLayoutGroup : Behaviour
    {
        public TextAnchor childAlignment;
    }
}

namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class PointerEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get { return FindObjectOfType<EventSystem>(); } }

        /// <summary>The active objects whose rect (world position plus or minus half the
        /// sizeDelta) holds the point, topmost (last drawn) first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            foreach (GameObject go in Player.SceneObjects(false).Reverse())
            {
                RectTransform rt = (RectTransform)go.transform;
                Vector3 p = rt.position;
                if (rt.sizeDelta.x > 0 && Math.Abs(eventData.position.x - p.x) <= rt.sizeDelta.x / 2 && Math.Abs(eventData.position.y - p.y) <= rt.sizeDelta.y / 2)
                {
                    raycastResults.Add(new RaycastResult { gameObject = go });
                }
            }
        }
    }
}
