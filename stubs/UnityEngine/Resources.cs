// Stands in for UnityEngine.Resources, ResourceRequest and the asset types TextAsset, Sprite,
// Material and AudioClip. Assets are read from the folder Resources/ beside the program.
//
// Rules:
// - Load<TextAsset>(path): the file in Resources/ whose path without its extension is `path`
//   (text: UTF-8, bytes: the raw file); null if there is none.
// - Load<Sprite|Material|AudioClip>(path): there is no art, so any path gives a blank placeholder
//   of that type named after the last part of the path (the same object for the same path).
// - LoadAll<Sprite|Material|AudioClip>(folder): 32 blank placeholders named "<folder>/0" to "<folder>/31".
// - Load<GameObject>(path), Load(path) and LoadAsync(path) (no type: a prefab) read the prefab file
//   Resources/<path>.json and return its template: an object tree outside the scene that nothing
//   wakes or finds; Object.Instantiate copies it into the scene. Null if there is no file.
//   LoadAsync finishes at the end of the next frame.
//
// Prefab file format (JSON): one object per GameObject, the root at the top:
//   {
//     "name": "AlertDialogCanvas",                      (default: the file name)
//     "active": true,                                   (default true)
//     "tag": "Untagged",                                (default "Untagged")
//     "components": [
//       { "type": "UnityEngine.RectTransform", "fields": { "sizeDelta": { "x": 800, "y": 600 } } },
//       { "type": "AlertDialog", "fields": { "titleText": "Panel/Title", "buttons": [ "Panel/Ok", "Panel/Cancel" ] } },
//       { "type": "UnityEngine.UI.Image", "fields": { "sprite": "Image/play", "color": { "r": 1, "g": 1, "b": 1, "a": 1 } } }
//     ],
//     "children": [ { "name": "Panel", "components": [ ... ], "children": [ ... ] } ]
//   }
// "type" is the full type name (namespace and class; an app class without namespace is its class name).
// "fields" names public fields or settable properties of the component. A value is converted to the
// member's type by Json.NET (numbers, strings, enums by name, Vector3 {x,y,z}, Color {r,g,b,a}, ...),
// except for members that hold engine objects:
// - a GameObject or component member holds the path of an object of the tree: "" is the root,
//   "Panel/Title" is the child Title of the root's child Panel; for a component type the member gets
//   that object's first component of the member's type;
// - any other engine object (Sprite, Material, AudioClip, TextAsset) holds a Resources path, as above;
//   a RenderTexture (a Camera's targetTexture) is written in place as its size: { "width": 794, "height": 1123 };
// - an array or List<T> of these holds a JSON array of such strings.
// A Transform's localPosition, localRotation ({x,y,z,w}) and localScale are set through a component
// "UnityEngine.Transform" (or "UnityEngine.RectTransform", which makes the object a UI object).
// Fields are set after the whole tree exists, so paths may point anywhere in it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] data;

        internal TextAsset(string name, byte[] data)
        {
            this.name = name;
            this.data = data;
        }

        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
    }

    /// <summary>A blank placeholder: there is no art.</summary>
    public sealed class Sprite : Object
    {
    }

    /// <summary>A blank placeholder: there is no renderer.</summary>
    public class Material : Object
    {
    }

    /// <summary>A blank placeholder: there is no audio.</summary>
    public sealed class AudioClip : Object
    {
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        private const int PlaceholderCount = 32;
        private static readonly Dictionary<(Type, string), Object> loaded = new Dictionary<(Type, string), Object>();

        private static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path)
        {
            return Load<GameObject>(path);
        }

        public static T Load<T>(string path) where T : Object
        {
            if (!loaded.TryGetValue((typeof(T), path), out Object asset))
            {
                asset = LoadNew(typeof(T), path);
                if (asset != null)
                {
                    loaded[(typeof(T), path)] = asset;
                }
            }
            return (T)asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return Enumerable.Range(0, PlaceholderCount).Select(i => (T)Placeholder(typeof(T), path + "/" + i)).ToArray();
        }

        public static ResourceRequest LoadAsync(string path)
        {
            var request = new ResourceRequest();
            PlayerLoop.FinishLater(() =>
            {
                request.asset = Load(path);
                request.Finish();
            });
            return request;
        }

        private static Object LoadNew(Type type, string path)
        {
            if (type == typeof(TextAsset))
            {
                string file = FindFile(path);
                return file == null ? null : new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
            }
            if (type == typeof(GameObject))
            {
                string file = Path.Combine(Folder, path + ".json");
                return File.Exists(file) ? Prefab.Read(JObject.Parse(File.ReadAllText(file)), Path.GetFileName(path)) : null;
            }
            return Placeholder(type, path);
        }

        private static Object Placeholder(Type type, string path)
        {
            var placeholder = (Object)Activator.CreateInstance(type, true);
            placeholder.name = path.Substring(path.LastIndexOf('/') + 1);
            return placeholder;
        }

        private static string FindFile(string path)
        {
            string dir = Path.Combine(Folder, Path.GetDirectoryName(path) ?? "");
            string name = Path.GetFileName(path);
            return Directory.Exists(dir)
                ? Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name)
                : null;
        }

        /// <summary>Builds a template tree from a prefab file (format above).</summary>
        private static class Prefab
        {
            public static GameObject Read(JObject json, string fileName)
            {
                var fields = new List<(Component, JObject)>();
                GameObject root = Build(json, fileName, fields);
                foreach ((Component component, JObject values) in fields)
                {
                    foreach (KeyValuePair<string, JToken> value in values)
                    {
                        Set(component, value.Key, value.Value, root);
                    }
                }
                return root;
            }

            private static GameObject Build(JObject json, string defaultName, List<(Component, JObject)> fields)
            {
                var go = new GameObject((string)json["name"] ?? defaultName, false);
                go.activeSelfValue = (bool?)json["active"] ?? true;
                go.tag = (string)json["tag"] ?? go.tag;
                foreach (JObject c in json["components"] ?? new JArray())
                {
                    string typeName = (string)c["type"];
                    Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null)
                        ?? throw new TypeLoadException("Prefab component type not found: " + typeName);
                    Component component = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                    if (c["fields"] is JObject values)
                    {
                        fields.Add((component, values));
                    }
                }
                foreach (JObject child in json["children"] ?? new JArray())
                {
                    Build(child, "GameObject", fields).transform.SetParentInternal(go.transform);
                }
                return go;
            }

            private static void Set(Component component, string member, JToken value, GameObject root)
            {
                Type type = component.GetType();
                FieldInfo field = type.GetField(member, BindingFlags.Instance | BindingFlags.Public);
                PropertyInfo property = field == null ? type.GetProperty(member, BindingFlags.Instance | BindingFlags.Public) : null;
                Type memberType = field?.FieldType ?? property?.PropertyType
                    ?? throw new MissingMemberException(type.FullName, member);
                object converted = Convert(value, memberType, root);
                if (field != null)
                {
                    field.SetValue(component, converted);
                }
                else
                {
                    property.SetValue(component, converted);
                }
            }

            private static object Convert(JToken value, Type type, GameObject root)
            {
                Type element = type.IsArray ? type.GetElementType()
                    : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
                if (element != null && typeof(Object).IsAssignableFrom(element))
                {
                    object[] items = value.Select(v => Convert(v, element, root)).ToArray();
                    IList list = type.IsArray ? Array.CreateInstance(element, items.Length) : (IList)Activator.CreateInstance(type);
                    for (int i = 0; i < items.Length; i++)
                    {
                        if (type.IsArray)
                        {
                            list[i] = items[i];
                        }
                        else
                        {
                            list.Add(items[i]);
                        }
                    }
                    return list;
                }
                if (!typeof(Object).IsAssignableFrom(type))
                {
                    return value.ToObject(type);
                }
                if (type == typeof(RenderTexture))
                {
                    return new RenderTexture((int)value["width"], (int)value["height"], 24);
                }
                string path = (string)value;
                if (path == null)
                {
                    return null;
                }
                if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                {
                    GameObject target = path == "" ? root : root.transform.Find(path)?.gameObject
                        ?? throw new ArgumentException("Prefab path not found: " + path);
                    return type == typeof(GameObject) ? target : target.components.FirstOrDefault(type.IsInstanceOfType);
                }
                return typeof(Resources).GetMethods().First(m => m.Name == nameof(Load) && m.IsGenericMethodDefinition).MakeGenericMethod(type).Invoke(null, new object[] { path })
                    ?? throw new ArgumentException("Prefab resource not found: " + path);
            }
        }
    }
}
