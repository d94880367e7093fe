// Stands in for iText's iText.Layout.Element.Image: an image that a Document adds to its page.
using iText.IO.Image;

namespace iText.Layout.Element
{
    public class Image
    {
        internal readonly ImageData data;

        public Image(ImageData data)
        {
            this.data = data;
        }
    }
}
