// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour): a plain in-memory scene that lets the project's scripts run outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Object {
        private string _name = "";
        internal bool destroyed;
        public HideFlags hideFlags;

        public virtual string name { get { return _name; } set { _name = value; } }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b) {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !(o is null) && !o.destroyed; }
        /// <summary>
        /// Unlike Unity, whose Equals treats a destroyed object as equal to null, this stub's
        /// Equals compares references only, so a destroyed object's Equals(null) is false while ==
        /// null is true.
        /// </summary>
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        public static T Instantiate<T>(T original) where T : Object {
            // A null original ends in a NullReferenceException here, while Unity throws an
            // ArgumentException.
            if (original is GameObject go) return Engine.Clone(go) as T;
            var component = original as Component;
            var copy = Engine.Clone(component.gameObject);
            return copy.components[component.gameObject.components.IndexOf(component)] as T;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
            var copy = Instantiate(original);
            var t = copy is GameObject go ? go.transform : ((Component)(Object)copy).transform;
            t.position = position;
            t.rotation = rotation;
            return copy;
        }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj) {
            if (obj) Engine.destroyQueue.Add(obj);
        }
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool isTemplate;
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) {
            this.name = name;
            isTemplate = Engine.loadingTemplate;
            // Unity gives a new GameObject a plain Transform, but this stub always gives it a
            // RectTransform, so GetComponent<RectTransform>() always finds one.
            transform = new RectTransform();
            transform.gameObject = this;
            components.Add(transform);
            if (!isTemplate) Engine.objects.Add(this);
        }

        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy {
            get { return !isTemplate && !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value) {
            if (activeSelfValue == value) return;
            var before = Engine.Behaviours(this).Where(b => b.isActiveAndEnabled).ToList();
            var awoken = Engine.Behaviours(this).Where(b => b.awoken).ToList();
            activeSelfValue = value;
            if (value) {
                Engine.AwakeAll(this);
                foreach (var b in awoken) if (b.isActiveAndEnabled) Engine.Call(b, "OnEnable");
            } else foreach (var b in before) Engine.Call(b, "OnDisable");
        }

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T), true);
        }

        internal Component AddComponent(Type type, bool awake) {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is Behaviour b && !isTemplate) {
                Engine.behaviours.Add(b);
                if (awake && activeInHierarchy) Engine.Awake(b);
            }
            return c;
        }

        public T GetComponent<T>() {
            foreach (var c in components) if (c is T t && !c.destroyed) return t;
            return default(T);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        /// <summary>
        /// Unlike Unity's GetComponentInParent, which by default skips inactive objects, this walks
        /// every parent whatever its active state.
        /// </summary>
        internal T GetComponentInParent<T>() where T : Component {
            for (var t = transform; t != null; t = t.parent) {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }

        private void Collect<T>(List<T> list, bool includeInactive) {
            if (!includeInactive && !activeSelfValue) return;
            foreach (var c in components) if (c is T t && !c.destroyed) list.Add(t);
            foreach (var child in transform.children) child.gameObject.Collect(list, includeInactive);
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }

        // Copies the stand-in's own state when a prefab or live object is instantiated.
        internal virtual void CopyFrom(Component source) { }
    }

    public class Behaviour : Component {
        private bool _enabled = true;
        internal bool awoken, started;

        public bool enabled {
            get { return _enabled; }
            set {
                if (_enabled == value) return;
                bool wasActive = isActiveAndEnabled;
                _enabled = value;
                if (wasActive) Engine.Call(this, "OnDisable");
                else if (isActiveAndEnabled && awoken) Engine.Call(this, "OnEnable");
            }
        }

        public bool isActiveAndEnabled { get { return _enabled && !destroyed && gameObject.activeInHierarchy; } }

        internal override void CopyFrom(Component source) { _enabled = ((Behaviour)source)._enabled; }
    }

    public class MonoBehaviour : Behaviour {
        // Runs to its first yield at once, then resumes once a frame.
        public Coroutine StartCoroutine(IEnumerator routine) {
            var co = new Coroutine { owner = this, routine = routine, frame = Time.frameCount };
            if (Engine.Step(co)) Engine.coroutines.Add(co);
            return co;
        }
    }

    public class Coroutine {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int frame;
    }

    /// <summary>
    /// Only two of Unity's HideFlags values are defined in this stub.
    /// </summary>
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class UnityException : Exception {
        public UnityException(string message) : base(message) { }
    }
}
