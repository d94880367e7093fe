// Stands in for the Unity flavour of ZXing.Net's ZXing.BarcodeWriter, whose Write answers Unity
// pixels: here a BarcodeWriter<Color32[]> of the ZXing.Net package with a renderer to Color32.
using UnityEngine;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing
{
    public class BarcodeWriter : BarcodeWriter<Color32[]>
    {
        public BarcodeWriter()
        {
            Renderer = new Color32Renderer();
        }
    }

    /// <summary>
    /// Black for set modules, white for the rest; rows run from the bottom up, as
    /// Texture2D.SetPixels32 takes them.
    /// </summary>
    internal class Color32Renderer : IBarcodeRenderer<Color32[]>
    {
        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content)
        {
            Color32[] pixels = new Color32[matrix.Width * matrix.Height];
            for (int y = 0; y < matrix.Height; y++)
            {
                for (int x = 0; x < matrix.Width; x++)
                {
                    byte shade = matrix[x, y] ? (byte)0 : (byte)255;
                    pixels[(matrix.Height - 1 - y) * matrix.Width + x] = new Color32(shade, shade, shade, 255);
                }
            }
            return pixels;
        }

        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            return Render(matrix, format, content);
        }
    }
}
