// Stands in for UnityEngine.Object: name, the null comparison of destroyed objects, Destroy,
// Instantiate (a deep copy of a GameObject tree) and DontDestroyOnLoad; and for HeaderAttribute.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName = "";

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        /// <summary>A destroyed object compares equal to null, as in Unity.</summary>
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || x.destroyed;
            bool yNull = (object)y == null || y.destroyed;
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object o)
        {
            return (object)o != null && !o.destroyed;
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>Queues the object for destruction at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if ((object)obj != null)
            {
                PlayerLoop.QueueDestroy(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null);
        }

        /// <summary>
        /// Copies a GameObject tree (or the tree of a component's GameObject) with its components: public
        /// fields of the app's components and all fields of the stand-in components are copied, references
        /// to objects of the tree point at the copies, and the copy then wakes up (Awake, OnEnable).
        /// Any other object (a material, a sprite) is copied member by member.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if ((object)original == null || original.destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if ((object)source == null)
            {
                // A shallow copy that keeps the name unchanged; Unity appends "(Clone)" to the
                // name of any instantiated object.
                return (T)original.MemberwiseClone();
            }
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Transform transform)
                {
                    ((Transform)pair.Value).CopyFrom(transform);
                }
                else if (pair.Key is Component component)
                {
                    CopyFields(component, (Component)pair.Value, map);
                }
            }
            copy.transform.SetParentInternal(parent);
            copy.MakeLive();
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, false);
            copy.tag = source.tag;
            copy.activeSelfValue = source.activeSelf;
            map[source] = copy;
            foreach (Component component in source.components)
            {
                map[component] = component is Transform ? component is RectTransform ? copy.SwapToRectTransform() : copy.transform
                    : copy.AddComponent(component.GetType());
            }
            foreach (Transform child in source.transform.children)
            {
                CopyTree(child.gameObject, map).transform.SetParentInternal(copy.transform);
            }
            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool standIn = from.GetType().Assembly == typeof(Object).Assembly;
            for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private fields of the app's components are skipped even when marked
                    // [SerializeField], unlike Unity, which copies every serialized field, private
                    // ones included.
                    if ((f.IsPublic || standIn) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)))
                    {
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
                    }
                }
            }
        }

        /// <summary>References into the tree are remapped, lists and arrays are copied, events start empty.</summary>
        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Events.UnityEventBase e:
                    return Activator.CreateInstance(e.GetType());
                case Array a:
                    Array array = (Array)a.Clone();
                    for (int i = 0; i < array.Length; i++)
                    {
                        array.SetValue(CopyValue(array.GetValue(i), map), i);
                    }
                    return array;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        copy.Add(CopyValue(item, map));
                    }
                    return copy;
                default:
                    // Any other reference, such as a plain class instance or a dictionary, is
                    // shared between the original and the copy; Unity's Instantiate gives the copy
                    // its own instance of each serializable class held in a field.
                    return value;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }
}
