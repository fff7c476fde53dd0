/*
 * Declares the chart's data and axis-step parameters and derives one bounding box around all
 * graphs, which the layout code takes as its starting graph area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvolia.Utils;
using Microsoft.AspNetCore.Components;

namespace Solvolia.Chart;

public partial class LineChart
{
    [Parameter]
    [EditorRequired]
    public List<LineChartItem>? Graphs { get; set; }

    [Parameter]
    public float? XAxisStep { get; set; }

    [Parameter]
    public Func<float, string>? OnXAxisName { get; set; }

    [Parameter]
    public float? YAxisStep { get; set; }

    [Parameter]
    public Func<float, string>? OnYAxisName { get; set; }

    public BBox BBox
    {
        get
        {
            BBox? res = null;
            // Takes the first non-null box and widens it with Union for each later graph; an empty
            // Graphs list yields null, which Update replaces with a new box.
            foreach (var graph in Graphs!)
            {
                var bTmp = graph.BBox;
                if (res == null)
                {
                    res = bTmp;
                }
                else
                {
                    res = res.Union(bTmp);
                }
            }

            return res!;
        }
    }
}
