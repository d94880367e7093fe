// Stands in for the Graph and Chart asset's line graph (ChartAndGraph.GraphChart and its data
// source): categories and their points are held in memory; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ChartAndGraph
{
    public class GraphChart : MonoBehaviour
    {
        public GraphData DataSource { get; } = new GraphData();

        /// <summary>
        /// The x value at the left edge of the view.
        /// </summary>
        public double HorizontalScrolling { get; set; }
    }

    public class GraphData
    {
        private class Category
        {
            internal Material material;
            internal bool enabled = true;
            internal readonly List<(double x, double y)> points = new List<(double x, double y)>();
        }

        private readonly Dictionary<string, Category> categories = new Dictionary<string, Category>();
        private double verticalViewOrigin;
        private double verticalViewSize;

        /// <summary>
        /// The width of the view in x units.
        /// </summary>
        public double HorizontalViewSize { get; set; }

        /// <summary>
        /// While true, the vertical view is fitted to the points of the enabled categories whenever
        /// it is read; while false, it stays as it was last fitted.
        /// </summary>
        public bool AutomaticVerticallView { get; set; } = true;

        public double VerticalViewOrigin
        {
            get
            {
                FitVerticalView();
                return verticalViewOrigin;
            }
        }

        public double VerticalViewSize
        {
            get
            {
                FitVerticalView();
                return verticalViewSize;
            }
        }

        private void FitVerticalView()
        {
            List<double> ys = categories.Values.Where(c => c.enabled).SelectMany(c => c.points).Select(p => p.y).ToList();
            if (AutomaticVerticallView && ys.Count > 0)
            {
                verticalViewOrigin = ys.Min();
                verticalViewSize = ys.Max() - verticalViewOrigin;
            }
        }

        /// <summary>
        /// Removes every category.
        /// </summary>
        public void Clear()
        {
            categories.Clear();
        }

        public void AddCategory(string category, Material material)
        {
            categories.Add(category, new Category { material = material });
        }

        public void AddPointToCategory(string category, double x, double y)
        {
            categories[category].points.Add((x, y));
        }

        /// <summary>
        /// Removes the category's points; the category stays.
        /// </summary>
        public void ClearCategory(string category)
        {
            categories[category].points.Clear();
        }

        /// <summary>
        /// A disabled category keeps its points but leaves the vertical view.
        /// </summary>
        public void SetCategoryEnabled(string category, bool enabled)
        {
            categories[category].enabled = enabled;
        }

        /// <summary>
        /// A batch would hold back redrawing until EndBatch; nothing is drawn here, so points are
        /// held as soon as they are added.
        /// </summary>
        public void StartBatch()
        {
        }

        public void EndBatch()
        {
        }
    }
}
