// Stand-in for the Unity engine's UI, events and event system: graphics that hold their colour,
// text and texture, buttons, toggles with groups, sliders, a layout group's padding, UnityEvent,
// and an EventSystem through which the start sends pointer actions to objects.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events {
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public class UnityEventBase<T> where T : Delegate {
        protected readonly List<T> listeners = new List<T>();
        public void AddListener(T call) { listeners.Add(call); }
        public void RemoveListener(T call) { listeners.Remove(call); }
        // As in the engine, a listener whose target is a destroyed Object is not called.
        protected static bool Allowed(T call) { return !(call.Target is UnityEngine.Object o) || o; }
    }

    // Invoke calls a copy of the listener list, skipping listeners of destroyed objects.
    public class UnityEvent : UnityEventBase<UnityAction> {
        public void Invoke() { foreach (var l in listeners.ToList()) if (Allowed(l)) l(); }
    }
    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>> {
        public void Invoke(T0 a) { foreach (var l in listeners.ToList()) if (Allowed(l)) l(a); }
    }
    public class UnityEvent<T0, T1> : UnityEventBase<UnityAction<T0, T1>> {
        public void Invoke(T0 a, T1 b) { foreach (var l in listeners.ToList()) if (Allowed(l)) l(a, b); }
    }
    public class UnityEvent<T0, T1, T2> : UnityEventBase<UnityAction<T0, T1, T2>> {
        public void Invoke(T0 a, T1 b, T2 c) { foreach (var l in listeners.ToList()) if (Allowed(l)) l(a, b, c); }
    }
}

namespace UnityEngine.EventSystems {
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }

    public class PointerEventData { }

    public class EventSystem : Behaviour {
        public static EventSystem current;
        private GameObject target;

        void Awake() { current = this; }

        /// <summary>
        /// This stub answers from the last object given to Send, not from a raycast at the pointer
        /// as Unity does.
        /// </summary>
        public bool IsPointerOverGameObject() { return target && target.GetComponentInParent<Canvas>() != null; }

        // Sends a pointer action ("click", "enter", "exit", "down" or "up") to an active object.
        public void Send(GameObject go, string action) {
            target = go;
            if (!go.activeInHierarchy) return;
            var data = new PointerEventData();
            bool onCanvas = go.GetComponentInParent<Canvas>() != null;
            // Only the target object's own components get the action here, whereas Unity passes a
            // pointer event up to the nearest parent that handles it.
            foreach (var c in go.components.ToList()) {
                if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                switch (action) {
                    case "click": (c as IPointerClickHandler)?.OnPointerClick(data); break;
                    case "enter": (c as IPointerEnterHandler)?.OnPointerEnter(data); break;
                    case "exit": (c as IPointerExitHandler)?.OnPointerExit(data); break;
                    case "down": (c as IPointerDownHandler)?.OnPointerDown(data); break;
                    case "up": (c as IPointerUpHandler)?.OnPointerUp(data); break;
                }
                if (!onCanvas && c is MonoBehaviour)
                    Engine.Call(c, action == "enter" ? "OnMouseEnter" : action == "exit" ? "OnMouseExit" : "OnMouseDown");
            }
        }
    }
}

namespace UnityEngine.UI {
    public class Graphic : MonoBehaviour {
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
        internal override void CopyFrom(Component source) { base.CopyFrom(source); color = ((Graphic)source).color; }
    }

    public class Text : Graphic {
        public string text = "";
        public int fontSize = 14;
        internal override void CopyFrom(Component source) {
            base.CopyFrom(source);
            text = ((Text)source).text;
            fontSize = ((Text)source).fontSize;
        }
    }

    public class Image : Graphic {
        private float _fillAmount = 1;
        public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp(value, 0, 1); } }
        public bool fillClockwise = true;
    }

    public class RawImage : Graphic {
        public Texture texture;
        public void SetNativeSize() { if (texture != null) rectTransform.sizeDelta = new Vector2(texture.width, texture.height); }
        internal override void CopyFrom(Component source) { base.CopyFrom(source); texture = ((RawImage)source).texture; }
    }

    public class Button : MonoBehaviour, IPointerClickHandler {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        /// <summary>
        /// Unity's Button invokes onClick only when it is active and interactable, but this stub
        /// always invokes it.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { onClick.Invoke(); }
    }

    public class ToggleGroup : MonoBehaviour {
        internal readonly List<Toggle> toggles = new List<Toggle>();
    }

    public class Toggle : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {
        public class ToggleEvent : Events.UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool _isOn;
        private ToggleGroup _group;

        public bool isOn {
            get { return _isOn; }
            set {
                if (_isOn == value) return;
                _isOn = value;
                if (value && _group != null)
                    foreach (var other in _group.toggles.ToList()) if (other != this) other.isOn = false;
                onValueChanged.Invoke(value);
            }
        }

        public ToggleGroup group {
            get { return _group; }
            set {
                if (_group != null) _group.toggles.Remove(this);
                _group = value;
                if (_group != null) _group.toggles.Add(this);
            }
        }

        protected virtual void Awake() { }
        protected virtual void Start() { }
        /// <summary>
        /// Unity checks interactable here and, with a group that doesn't allow switching off, keeps
        /// the last toggle on; this stub always flips the value.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { isOn = !isOn; }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    public class Slider : MonoBehaviour {
        public class SliderEvent : Events.UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue, maxValue = 1;
        private float _value;

        public float value {
            get { return _value; }
            set {
                value = Mathf.Clamp(value, minValue, maxValue);
                if (_value == value) return;
                _value = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class RectOffset {
        /// <summary>
        /// Only the right padding of Unity's RectOffset is defined in this stub.
        /// </summary>
        public int right;
    }

    public class HorizontalLayoutGroup : MonoBehaviour {
        public RectOffset padding = new RectOffset();
    }
}
