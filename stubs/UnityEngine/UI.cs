// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, Canvas, RectTransform, Font):
// not the real Unity UI. Nothing is drawn; each element keeps what is set on it, buttons and
// sliders raise their UnityEvents, and the EventSystem keeps the current selection.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Font : Object { }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public class Canvas : Behaviour { }

    /// <summary>The transform of a UI element: a Transform with a size and an anchored position.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        Material _material;
        public Material material { get { return _material ?? (_material = new Material()); } set { _material = value; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Image image;
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        public float minValue = 0f, maxValue = 1f;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        [SerializeField] float m_Value;
        /// <summary>Setting the value clamps it and raises onValueChanged when it changes.</summary>
        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        public string text = "";
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    /// <summary>The enabled event system is the current one; it keeps the selected object.</summary>
    public class EventSystem : Behaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
        void OnEnable() { current = this; }
        void OnDisable() { if (current == this) current = null; }
    }

    public enum EventTriggerType { Deselect = 10, Submit = 15 }

    /// <summary>Raises the callbacks of its entries for the events it receives.</summary>
    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }
        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        public virtual void OnSubmit(BaseEventData eventData) { Execute(EventTriggerType.Submit, eventData); }
        public virtual void OnDeselect(BaseEventData eventData) { Execute(EventTriggerType.Deselect, eventData); }

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers) if (entry.eventID == id) entry.callback.Invoke(eventData);
        }
    }
}
