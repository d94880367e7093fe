// Stands in for the Graph and Chart asset's radar chart (ChartAndGraph.RadarChart and its data
// source): groups (the axes), categories and their values are held in memory; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace ChartAndGraph
{
    public class RadarChart : MonoBehaviour
    {
        public RadarChartData DataSource { get; } = new RadarChartData();
    }

    public class RadarChartData
    {
        private class Category
        {
            internal Material fillMaterial;
            internal Material lineMaterial;
            internal readonly Dictionary<string, double> values = new Dictionary<string, double>();
        }

        private readonly List<string> groups = new List<string>();
        private readonly Dictionary<string, Category> categories = new Dictionary<string, Category>();

        public void ClearGroups()
        {
            groups.Clear();
        }

        public void ClearCategories()
        {
            categories.Clear();
        }

        public void AddGroup(string group)
        {
            groups.Add(group);
        }

        public void AddCategory(string category, Material fillMaterial, Material lineMaterial)
        {
            categories.Add(category, new Category { fillMaterial = fillMaterial, lineMaterial = lineMaterial });
        }

        /// <summary>
        /// The category's value on the group's axis.
        /// </summary>
        public void SetValue(string category, string group, double value)
        {
            categories[category].values[group] = value;
        }
    }
}
