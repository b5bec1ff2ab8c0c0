// Plain stand-in for the Unity engine's object model: lifetime, look-ups, copies and the scene hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661 // identity stays by reference, so a destroyed key can still be found in a dictionary
    public class Object
    {
        // Every object still alive, in creation order, for FindObjectsOfTypeAll.
        internal static readonly List<Object> Live = new();
        private static readonly List<Object> PendingDestroy = new();
        private bool _destroyed;

        private string _name = "";

        // A component goes by its object's name.
        public string name
        {
            get => this is Component c ? c.gameObject.name : _name;
            set
            {
                if (this is Component c) c.gameObject.name = value;
                else _name = value;
            }
        }
        public HideFlags hideFlags { get; set; }

        public Object()
        {
            Live.Add(this);
        }

        public override string ToString() => name;

        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        private static bool Alive(Object o) => !ReferenceEquals(o, null) && !o._destroyed;

        // Destroyed at the end of the frame, as the engine does.
        public static void Destroy(Object obj)
        {
            if (Alive(obj) && !PendingDestroy.Contains(obj)) PendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!Alive(obj)) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.Children.ToList()) DestroyImmediate(child.gameObject);
                foreach (var c in go.Components.ToList()) DestroyImmediate(c);
                go.transform.Detach();
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b) b.Kill();
                c.gameObject.Components.Remove(c);
            }
            obj._destroyed = true;
            Live.Remove(obj);
        }

        internal static void FlushDestroyed()
        {
            var pending = PendingDestroy.ToList();
            PendingDestroy.Clear();
            foreach (var obj in pending) DestroyImmediate(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.Scene = SceneManager.DontDestroyOnLoadScene;
        }

        public static T Instantiate<T>(T original, Transform parent = null, bool instantiateInWorldSpace = false) where T : Object
        {
            var sourceGo = original as GameObject ?? ((Component)(object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(sourceGo, map);
            copy.name = sourceGo.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component).ToList())
            {
                CopyFields((Component)pair.Key, (Component)pair.Value, map);
            }
            copy.transform.SetParent(parent, instantiateInWorldSpace);
            return (T)map[original];
        }

        // Built inactive, so no message runs before the fields are copied; SetParent then sends them.
        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { ActiveSelf = false };
            var initial = copy.transform;
            copy.Components.Clear();
            DestroyImmediate(initial);
            map[source] = copy;
            foreach (var c in source.Components)
            {
                var made = (Component)Activator.CreateInstance(c.GetType(), true);
                made.gameObject = copy;
                copy.Components.Add(made);
                if (made is Transform t) copy.transform = t;
                map[c] = made;
            }
            foreach (var child in source.transform.Children)
            {
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            copy.ActiveSelf = source.ActiveSelf;
            return copy;
        }

        // References inside the copied hierarchy point at the copies; events start without runtime listeners.
        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every field not marked NonSerialized is copied here, including private ones
                    // without SerializeField, while Unity copies only the fields it serializes.
                    if (f.IsNotSerialized) continue;
                    var value = f.GetValue(from);
                    if (value is Object o && map.TryGetValue(o, out var mapped)) value = mapped;
                    else if (value is UnityEventBase) value = Activator.CreateInstance(value.GetType());
                    f.SetValue(to, value);
                }
            }
        }
    }
#pragma warning restore CS0660, CS0661

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new();
        internal bool ActiveSelf = true;
        internal Scene Scene = SceneManager.GetActiveScene();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            Components.Add(transform);
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(type);
        }

        public Transform transform { get; internal set; }
        public GameObject gameObject => this;
        public bool activeSelf => ActiveSelf;
        public bool activeInHierarchy => ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => transform.root.gameObject.Scene;

        public void SetActive(bool value)
        {
            if (ActiveSelf == value) return;
            ActiveSelf = value;
            Behaviour.Sync(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            Components.Add(c);
            if (c is Behaviour b) Behaviour.Sync(b);
            return c;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();
        public Component GetComponent(Type type) => Components.FirstOrDefault(type.IsInstanceOfType);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.Components.OfType<T>());
            foreach (var child in go.transform.Children.ToList()) Collect(child.gameObject, includeInactive, found);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] private Transform _parent;
        [NonSerialized] internal List<Transform> Children = new();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        public Transform parent => _parent;

        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => Children.Count;

        public Vector3 lossyScale => _parent == null ? localScale : Scale(_parent.lossyScale, localScale);

        public Vector3 position
        {
            // There is no rotation here, so world position is the parent's position plus the local
            // position scaled by the parent's lossyScale, while Unity also applies rotations.
            get => _parent == null ? localPosition : _parent.position + Scale(_parent.lossyScale, localPosition);
            set
            {
                var s = _parent == null ? new Vector3(1f, 1f, 1f) : _parent.lossyScale;
                var d = _parent == null ? value : value - _parent.position;
                localPosition = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
            }
        }

        private static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            var world = position;
            Detach();
            _parent = parent;
            parent?.Children.Add(this);
            if (worldPositionStays) position = world;
            Behaviour.Sync(gameObject);
        }

        internal void Detach()
        {
            if (_parent == null) return;
            // A root keeps the scene it was in.
            gameObject.Scene = _parent.gameObject.scene;
            _parent.Children.Remove(this);
            _parent = null;
        }

        public Transform GetChild(int index) => Children[index];
        /// <summary>
        /// A root always reports index 0 here, and SetSiblingIndex leaves it alone, while Unity
        /// orders root objects within their scene.
        /// </summary>
        public int GetSiblingIndex() => _parent == null ? 0 : _parent.Children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            _parent.Children.Remove(this);
            _parent.Children.Insert(Math.Max(0, Math.Min(index, _parent.Children.Count)), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        // A path of child names, as "Row/Button".
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t?.Children.FirstOrDefault(c => c.name == part);
            }
            return t;
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t._parent)
            {
                if (t == parent) return true;
            }
            return false;
        }

        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }
        /// <summary>
        /// offsetMin, offsetMax, anchoredPosition and sizeDelta are independent values here, while
        /// in Unity setting one of them changes the others.
        /// </summary>
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }

        /// <summary>
        /// The rect here is sizeDelta placed about the pivot, with the anchors ignored, while in
        /// Unity sizeDelta equals the size only when both anchors meet and the parent's size adds
        /// in otherwise; for example, pivot (0.5, 0.5) and sizeDelta (100, 40) give x -50, y -20,
        /// width 100, height 40.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        // Clockwise from the bottom left.
        public void GetWorldCorners(Vector3[] corners)
        {
            var p = position;
            var s = lossyScale;
            var r = rect;
            corners[0] = p + new Vector3(r.xMin * s.x, r.yMin * s.y, 0f);
            corners[1] = p + new Vector3(r.xMin * s.x, r.yMax * s.y, 0f);
            corners[2] = p + new Vector3(r.xMax * s.x, r.yMax * s.y, 0f);
            corners[3] = p + new Vector3(r.xMax * s.x, r.yMin * s.y, 0f);
        }
    }
}
