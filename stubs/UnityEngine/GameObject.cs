// Stands in for UnityEngine.GameObject: components, active state, tag, Find by name or tag.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        /// <summary>False for a Resources template or a copy being built: no lifecycle, not found by Find.</summary>
        internal bool live;
        internal bool dontDestroyOnLoad;

        /// <summary>
        /// Any string can be assigned here, unlike Unity, where setting a tag that is not defined
        /// in the project throws.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool live)
        {
            this.name = name;
            AttachComponent(new Transform());
            if (live)
            {
                PlayerLoop.roots.Add(this);
                this.live = true;
            }
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return activeSelfValue; }
        }

        public bool activeInHierarchy
        {
            get { return live && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            if (!wasActive && activeInHierarchy)
            {
                Activate();
            }
            else if (wasActive && !activeInHierarchy)
            {
                Deactivate();
            }
        }

        /// <summary>Awake (once) and OnEnable of the behaviours in the tree that are now active.</summary>
        internal void Activate()
        {
            foreach (Component c in components.ToArray())
            {
                if (c is Behaviour b && !c.destroyed && activeInHierarchy)
                {
                    b.Wake();
                }
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.activeInHierarchy)
                {
                    child.gameObject.Activate();
                }
            }
        }

        /// <summary>OnDisable of the enabled behaviours in the tree; their coroutines stop.</summary>
        internal void Deactivate()
        {
            foreach (Component c in components.ToArray())
            {
                if (c is Behaviour b)
                {
                    b.Sleep();
                }
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.activeSelfValue)
                {
                    child.gameObject.Deactivate();
                }
            }
        }

        /// <summary>Puts a copied tree into the scene and wakes it.</summary>
        internal void MakeLive()
        {
            SetLive(this);
            if (transform.parent == null)
            {
                PlayerLoop.roots.Add(this);
            }
            if (activeInHierarchy)
            {
                Activate();
            }
        }

        private static void SetLive(GameObject go)
        {
            go.live = true;
            foreach (Transform child in go.transform.children)
            {
                SetLive(child.gameObject);
            }
        }

        internal void AttachComponent(Component component)
        {
            component.gameObjectValue = this;
            components.Add(component);
        }

        /// <summary>A UI object's Transform is a RectTransform: adding one replaces the plain Transform.</summary>
        internal RectTransform SwapToRectTransform()
        {
            if (transform is RectTransform rect)
            {
                return rect;
            }
            Transform old = transform;
            rect = new RectTransform();
            rect.gameObjectValue = this;
            rect.ReplaceInTree(old);
            components[0] = rect;
            old.destroyed = true;
            return rect;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform))
            {
                return SwapToRectTransform();
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(component);
            if (live && component is Behaviour b && activeInHierarchy)
            {
                b.Wake();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        /// <summary>
        /// With includeInactive false this checks only the active flags of this object and its
        /// descendants, never of its ancestors, so an object under an inactive parent still yields
        /// its components; Unity skips any object that is not active in the hierarchy.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeSelfValue)
            {
                return;
            }
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children)
            {
                Collect(child.gameObject, includeInactive, found);
            }
        }

        /// <summary>The first active object in the scene with this name ("a/b" walks down from a root named a).</summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject root in PlayerLoop.roots.ToArray())
            {
                GameObject found = name.Contains('/') ? FindPath(root, name) : FindByName(root, name);
                if ((object)found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static GameObject FindPath(GameObject root, string path)
        {
            int slash = path.IndexOf('/');
            if (root.name != path.Substring(0, slash))
            {
                return null;
            }
            Transform t = root.transform.Find(path.Substring(slash + 1));
            return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
        }

        private static GameObject FindByName(GameObject go, string name)
        {
            if (!go.activeSelfValue || go.destroyed)
            {
                return null;
            }
            if (go.name == name)
            {
                return go;
            }
            foreach (Transform child in go.transform.children)
            {
                GameObject found = FindByName(child.gameObject, name);
                if ((object)found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array here, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var found = new List<GameObject>();
            foreach (GameObject root in PlayerLoop.roots.ToArray())
            {
                foreach (Transform t in root.GetComponentsInChildren<Transform>())
                {
                    if (t.gameObject.tag == tag && !t.gameObject.destroyed)
                    {
                        found.Add(t.gameObject);
                    }
                }
            }
            return found.ToArray();
        }
    }
}
