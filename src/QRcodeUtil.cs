/*
 * Encodes text as a 256x256 QR code texture using ZXing.
 */
using UnityEngine;
using ZXing;
using ZXing.QrCode;

public class QRcodeUtil
{
    public static Texture2D CreateQRcode(string qrString)
    {
        var texture = new Texture2D(256, 256);

        // The writer is given the texture's width and height, so the pixels it returns are
        // requested at the texture's size before SetPixels32 and Apply upload them.
        var color32 = useEncode(qrString, texture.width, texture.height);
        texture.SetPixels32(color32);
        texture.Apply();
        return texture;
    }

    private static Color32[] useEncode(string textForEncoding, int width, int height)
    {
        var writer = new BarcodeWriter
        {
            Format = BarcodeFormat.QR_CODE,
            Options = new QrCodeEncodingOptions
            {
                Height = height,
                Width = width
            }
        };

        return writer.Write(textForEncoding);
    }
}
