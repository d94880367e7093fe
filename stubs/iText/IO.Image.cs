// Stands in for iText's iText.IO.Image ImageDataFactory and ImageData: the encoded bytes of an image.
namespace iText.IO.Image
{
    public class ImageData
    {
        internal readonly byte[] bytes;

        internal ImageData(byte[] bytes)
        {
            this.bytes = bytes;
        }
    }

    public static class ImageDataFactory
    {
        public static ImageData CreatePng(byte[] bytes)
        {
            return new ImageData(bytes);
        }
    }
}
