// Stands in for iText's iText.Kernel.Geom.PageSize: a page's width and height in points.
namespace iText.Kernel.Geom
{
    public class PageSize
    {
        internal readonly float width;
        internal readonly float height;

        public PageSize(float width, float height)
        {
            this.width = width;
            this.height = height;
        }
    }
}
