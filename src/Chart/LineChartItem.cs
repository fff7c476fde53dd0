/*
 * Holds one series of points with its drawing options and derives the smallest rectangle around
 * those points.
 */
using System.Collections.Generic;
using System.Linq;
using Solvolia.Utils;

namespace Solvolia.Chart;

// Manages a single Graph
public class LineChartItem
{
    public List<GraphPnt> Points { get; set; } = new();

    public string? Name { get; set; }

    public float Size { get; set; } = 1;

    public float PointSize { get; set; } = 1.5f;

    public bool Fill { get; set; }

    public bool ShowPoints { get; set; }

    public GraphColor? Color { get; set; }

    public string? DashArray { get; set; }

    public BBox? BBox
    {
        get
        {
            // An empty series has no box; otherwise the X and Y bounds are found separately, so
            // the corners need not be data points.
            if (!Points.Any())
            {
                return null;
            }

            return new BBox()
            {
                XMin = Points.Min(x => x.X),
                XMax = Points.Max(x => x.X),
                YMin = Points.Min(x => x.Y),
                YMax = Points.Max(x => x.Y)
            };
        }
    }
}
