// Stands in for UnityEngine.Component, Transform, RectTransform, Behaviour and MonoBehaviour
// (lifecycle messages found by name, as Unity does, and coroutines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectValue;

        public GameObject gameObject
        {
            get { return gameObjectValue; }
        }

        public Transform transform
        {
            get { return gameObjectValue.transform; }
        }

        public override string name
        {
            get { return gameObjectValue.name; }
            set { gameObjectValue.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObjectValue.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObjectValue.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObjectValue.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObjectValue.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return parentValue; }
            // In this stub, local position, rotation and scale are kept, so the world pose moves
            // with the new parent. Assigning parent in Unity keeps the world pose and changes the
            // local values instead.
            set { SetParentInternal(value); }
        }

        public Transform root
        {
            get { return parentValue == null ? this : parentValue.root; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>A child by name, or a path of names ("a/b") below this transform.</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        /// <summary>World rotation of this transform (its parents' rotations times its own).</summary>
        internal Quaternion WorldRotation
        {
            get { return parentValue == null ? localRotation : parentValue.WorldRotation * localRotation; }
        }

        private Vector3 WorldScale
        {
            get { return parentValue == null ? localScale : Vector3.Scale(parentValue.WorldScale, localScale); }
        }

        public Vector3 position
        {
            get { return parentValue == null ? localPosition : parentValue.position + parentValue.WorldRotation * Vector3.Scale(parentValue.WorldScale, localPosition); }
            set
            {
                localPosition = parentValue == null ? value
                    : Vector3.Scale(Quaternion.Inverse(parentValue.WorldRotation) * (value - parentValue.position), Vector3.Reciprocal(parentValue.WorldScale));
            }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public void Rotate(Vector3 eulers)
        {
            localRotation = localRotation * Quaternion.Euler(eulers);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle));
        }

        public void Translate(Vector3 translation)
        {
            position = position + WorldRotation * translation;
        }

        internal virtual void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
        }

        /// <summary>Moves this transform under another (null: to the scene root); activation follows the new parent.</summary>
        internal void SetParentInternal(Transform newParent)
        {
            GameObject go = gameObject;
            bool wasActive = go.activeInHierarchy;
            if (parentValue != null)
            {
                parentValue.children.Remove(this);
            }
            else
            {
                PlayerLoop.roots.Remove(go);
            }
            parentValue = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
                go.live = newParent.gameObject.live;
            }
            else if (go.live)
            {
                PlayerLoop.roots.Add(go);
            }
            if (!wasActive && go.activeInHierarchy)
            {
                go.Activate();
            }
            else if (wasActive && !go.activeInHierarchy)
            {
                go.Deactivate();
            }
        }

        /// <summary>Takes over the place of another transform (when a GameObject gets a RectTransform).</summary>
        internal void ReplaceInTree(Transform old)
        {
            CopyFrom(old);
            parentValue = old.parentValue;
            if (parentValue != null)
            {
                parentValue.children[parentValue.children.IndexOf(old)] = this;
            }
            children = old.children;
            foreach (Transform child in children)
            {
                child.parentValue = this;
            }
        }
    }

    /// <summary>Holds a size only: there is no layout, so rect is the size around the centre.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        public Rect rect
        {
            // In Unity, rect equals this only when the anchors meet at one point and the pivot is
            // the centre. Here it always does, since there are no anchors or pivot.
            get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); }
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform r)
            {
                sizeDelta = r.sizeDelta;
            }
        }
    }

    public class Behaviour : Component
    {
        private bool enabledValue = true;
        internal bool awoken;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (value == enabledValue)
                {
                    return;
                }
                enabledValue = value;
                if (awoken && gameObject.activeInHierarchy)
                {
                    Send(value ? "OnEnable" : "OnDisable");
                }
            }
        }

        /// <summary>The object became active: Awake the first time, then OnEnable if enabled.</summary>
        internal void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
            }
            if (enabledValue && !destroyed)
            {
                Send("OnEnable");
            }
        }

        /// <summary>The object became inactive.</summary>
        internal virtual void Sleep()
        {
            if (awoken && enabledValue)
            {
                Send("OnDisable");
            }
        }

        internal virtual void Send(string message)
        {
        }
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal bool started;

        /// <summary>Calls a lifecycle method (Awake, Start, Update, ...) if the class has one; exceptions are logged.</summary>
        internal override void Send(string message)
        {
            if (message == "Awake")
            {
                PlayerLoop.behaviours.Add(this);
            }
            MethodInfo method = FindMessage(GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                object result = method.Invoke(this, null);
                // Here any message method that returns an IEnumerator is run as a coroutine. Unity
                // does this for Start, but not for Awake or Update.
                if (result is IEnumerator routine)
                {
                    StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static MethodInfo FindMessage(Type type, string message)
        {
            lock (messages)
            {
                if (!messages.TryGetValue((type, message), out MethodInfo method))
                {
                    for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    }
                    messages[(type, message)] = method;
                }
                return method;
            }
        }

        internal override void Sleep()
        {
            base.Sleep();
            PlayerLoop.StopCoroutines(this);
        }

        /// <summary>Runs the routine up to its first yield now and the rest on later frames.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            PlayerLoop.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.done = true;
        }
    }
}
