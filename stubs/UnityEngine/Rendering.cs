// Stands in for UnityEngine's host pieces: Camera, Canvas, Texture, RenderTexture, Texture2D (pixels in
// memory, PNG out and in), TextureFormat, Renderer, MeshRenderer, LineRenderer, AudioSource, Input,
// KeyCode, Physics, Rigidbody, Collision, RaycastHit and JsonUtility. There is no renderer, audio
// device, input device or physics: those calls do nothing or find nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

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

        /// <summary>An 8-bit RGBA PNG of the pixels.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    raw.Write(new[] { c.r, c.g, c.b, c.a });
                }
            }
            var idat = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true))
            {
                raw.Position = 0;
                raw.CopyTo(z);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", idat.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>Reads a non-interlaced 8-bit PNG (grey, RGB, grey+alpha or RGBA); false for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data.Length < 33 || Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
            {
                return false;
            }
            int w = (int)ReadBigEndian(data, 16), h = (int)ReadBigEndian(data, 20);
            int channels = data[25] switch { 0 => 1, 2 => 3, 4 => 2, 6 => 4, _ => 0 };
            if (data[24] != 8 || channels == 0 || data[28] != 0)
            {
                return false;
            }
            var idat = new MemoryStream();
            for (int at = 8; at + 8 <= data.Length;)
            {
                int length = (int)ReadBigEndian(data, at);
                if (Encoding.ASCII.GetString(data, at + 4, 4) == "IDAT")
                {
                    idat.Write(data, at + 8, length);
                }
                at += length + 12;
            }
            idat.Position = 0;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
            {
                z.CopyTo(raw);
            }
            byte[] bytes = raw.ToArray();
            int stride = w * channels;
            var previous = new byte[stride];
            Resize(w, h);
            for (int row = 0; row < h; row++)
            {
                int start = row * (stride + 1) + 1;
                var line = new byte[stride];
                Array.Copy(bytes, start, line, 0, stride);
                Unfilter(bytes[start - 1], line, previous, channels);
                for (int x = 0; x < w; x++)
                {
                    byte[] p = line.Skip(x * channels).Take(channels).ToArray();
                    pixels[(h - 1 - row) * w + x] = channels switch
                    {
                        1 => new Color32(p[0], p[0], p[0], 255),
                        2 => new Color32(p[0], p[0], p[0], p[1]),
                        3 => new Color32(p[0], p[1], p[2], 255),
                        _ => new Color32(p[0], p[1], p[2], p[3]),
                    };
                }
                previous = line;
            }
            return true;
        }

        private static void Unfilter(byte filter, byte[] line, byte[] previous, int bpp)
        {
            for (int i = 0; i < line.Length; i++)
            {
                int a = i >= bpp ? line[i - bpp] : 0, b = previous[i], c = i >= bpp ? previous[i - bpp] : 0;
                int predictor = filter switch
                {
                    1 => a,
                    2 => b,
                    3 => (a + b) / 2,
                    4 => Paeth(a, b, c),
                    _ => 0,
                };
                line[i] = (byte)(line[i] + predictor);
            }
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        private static void WriteChunk(Stream png, string type, byte[] body)
        {
            var head = new byte[8];
            WriteBigEndian(head, 0, (uint)body.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            png.Write(head);
            png.Write(body);
            var crc = new byte[4];
            WriteBigEndian(crc, 0, Crc32(head.Skip(4).Concat(body)));
            png.Write(crc);
        }

        private static uint Crc32(IEnumerable<byte> bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            return ~crc;
        }

        private static void WriteBigEndian(byte[] buffer, int at, uint value)
        {
            buffer[at] = (byte)(value >> 24);
            buffer[at + 1] = (byte)(value >> 16);
            buffer[at + 2] = (byte)(value >> 8);
            buffer[at + 3] = (byte)value;
        }

        private static uint ReadBigEndian(byte[] buffer, int at)
        {
            return (uint)(buffer[at] << 24 | buffer[at + 1] << 16 | buffer[at + 2] << 8 | buffer[at + 3]);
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
