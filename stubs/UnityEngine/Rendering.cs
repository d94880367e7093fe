// Stands in for UnityEngine's host pieces: Camera, Canvas, Texture, RenderTexture, Texture2D (pixels in
// memory, PNG out and in), TextureFormat, Renderer, MeshRenderer, LineRenderer, AudioSource, Input,
// KeyCode, Physics, Rigidbody, Collision, RaycastHit and JsonUtility. There is no renderer, audio
// device, input device or physics: those calls do nothing or find nothing.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public RenderTexture targetTexture;

        /// <summary>The first enabled camera tagged "MainCamera" in the scene.</summary>
        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera")
            .Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled && c.gameObject.activeInHierarchy);

        /// <summary>Draws nothing: the target stays blank.</summary>
        public void Render()
        {
        }

        /// <summary>No projection: a ray from the camera along its view direction.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(transform.position, transform.WorldRotation * new Vector3(0, 0, 1));
        }
    }

    public sealed class Canvas : Behaviour
    {
        /// <summary>There is no layout to update.</summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>Nothing draws into it, so it stays blank.</summary>
    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public void Release()
        {
        }
    }

    public enum TextureFormat
    {
        ARGB32 = 5,
    }

    /// <summary>Pixels kept in memory, bottom row first as in Unity.</summary>
    public sealed class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
        }

        private void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color32[w * h];
        }

        public void SetPixels32(Color32[] colors)
        {
            Array.Copy(colors, pixels, pixels.Length);
        }

        /// <summary>Copies from RenderTexture.active, which nothing draws into: the area becomes blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = destY; y < Math.Min(height, destY + (int)source.height); y++)
            {
                Array.Clear(pixels, y * width + destX, Math.Min(width - destX, (int)source.width));
            }
        }

        /// <summary>No GPU copy to update.</summary>
        public void Apply()
        {
        }

        /// <summary>An 8-bit RGBA PNG of the pixels, written by StbImageWriteSharp.</summary>
        public byte[] EncodeToPNG()
        {
            byte[] rgba = Enumerable.Range(0, height).Reverse()
                .SelectMany(y => pixels.Skip(y * width).Take(width))
                .SelectMany(c => new[] { c.r, c.g, c.b, c.a }).ToArray();
            var png = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(rgba, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
            return png.ToArray();
        }

        /// <summary>Reads a PNG or JPEG (any image StbImageSharp reads); false for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            Resize(image.Width, image.Height);
            for (int i = 0; i < pixels.Length; i++)
            {
                int at = ((height - 1 - i / width) * width + i % width) * 4;
                pixels[i] = new Color32(image.Data[at], image.Data[at + 1], image.Data[at + 2], image.Data[at + 3]);
            }
            return true;
        }
    }

    public class Renderer : Component
    {
        private Material[] materialArray = new Material[0];

        /// <summary>A copy of the array, as in Unity; setting replaces it.</summary>
        public Material[] materials
        {
            get { return (Material[])materialArray.Clone(); }
            set { materialArray = (Material[])value.Clone(); }
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public void SetPositions(Vector3[] newPositions)
        {
            positions = (Vector3[])newPositions.Clone();
        }
    }

    /// <summary>No audio device: Play does nothing.</summary>
    public sealed class AudioSource : Behaviour
    {
        public void Play()
        {
        }
    }

    public enum KeyCode
    {
        Tab = 9,
        Return = 13,
        A = 97,
        RightShift = 303,
        LeftShift = 304,
    }

    /// <summary>No input device: no key or button is ever down and the mouse stays at the origin.</summary>
    public static class Input
    {
        public static Vector3 mousePosition => Vector3.zero;
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static float GetAxis(string axisName) => 0;
    }

    /// <summary>No physics scene: a ray hits nothing.</summary>
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            return false;
        }
    }

    public struct RaycastHit
    {
        public Rigidbody rigidbody { get; internal set; }
    }

    /// <summary>Holds a velocity; no physics moves it.</summary>
    public sealed class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }
    }
}
