// Stand-in for Unity's UI (UnityEngine.UI Image, Slider, Button, ScrollRect; RectTransform;
// UnityEngine.Events; UnityEngine.EventSystems.EventSystem) and for TextMeshPro's
// TMPro.TextMeshProUGUI: the state the scripts read and write, and events the host invokes as a
// pointer would.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
        internal UnityEvent Copy()
        {
            var copy = new UnityEvent();
            copy.listeners.AddRange(listeners);
            return copy;
        }
    }

    public class UnityEvent<T>
    {
        readonly List<Action<T>> listeners = new List<Action<T>>();
        public void AddListener(Action<T> call) => listeners.Add(call);
        public void Invoke(T value)
        {
            foreach (Action<T> call in listeners.ToArray()) call(value);
        }
    }
}

namespace UnityEngine
{
    public class RectTransform : Component
    {
        public Vector2 anchoredPosition { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public Sprite sprite { get; set; }
    }

    public class Button : Behaviour
    {
        public Events.UnityEvent onClick { get; private set; } = new Events.UnityEvent();

        /// <summary>A copy gets its own onClick, holding the listeners wired in the scene.</summary>
        internal override Component CloneComponent()
        {
            var copy = (Button)base.CloneComponent();
            copy.onClick = onClick.Copy();
            return copy;
        }
    }

    public class Slider : Behaviour
    {
        float current;
        public Events.UnityEvent<float> onValueChanged { get; } = new Events.UnityEvent<float>();

        /// <summary>As in Unity, a change of value runs onValueChanged.</summary>
        public float value
        {
            get => current;
            set
            {
                if (current == value) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ScrollRect : Behaviour
    {
        public Vector2 normalizedPosition { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        /// <summary>Whether the pointer is over a UI element; the host sets it while it clicks one.</summary>
        public bool pointerOverUI { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }

        void Awake() => current = this;

        public bool IsPointerOverGameObject() => pointerOverUI;
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
    }
}
