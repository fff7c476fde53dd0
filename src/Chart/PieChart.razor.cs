/*
 * Builds the SVG geometry for a pie chart in a viewBox 100 units wide, with the height set by
 * AspectRatio. GetSlices keeps only items with a positive Value and walks them clockwise from
 * twelve o'clock. For each one it yields the wedge path from BuildSlicePath, a color from
 * GetColor, and a label point and percent text. F formats every number placed in a path.
 */
using Solvolia.Chart;
using Solvolia.Utils;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Solvolia.Chart;

public partial class PieChart
{
    #region CONST

    private const int VPWidth = 100;
    private const float VPPadding = 2;
    private const float LabelSize = 4;
    private const float MinLabelFrac = 0.05f;

    #endregion
    #region INJECTS

    [Inject] private LayoutService Layout { get; set; } = default!;

    #endregion
    #region PARAMETERS

    [Parameter] public double AspectRatio { get; set; } = 1.5;
    [Parameter] public bool ShowPercent { get; set; } = true;

    #endregion

    #region EDITOR-REQUIRED

    [EditorRequired]
    [Parameter] public List<PieChartItem> Items { get; set; } = null!;

    #endregion

    private int ViewWidth => VPWidth;
    /// <summary>
    /// The height is truncated to an int. For example, AspectRatio 1.5 gives 66, so Radius is 66/2
    /// - 2 = 31.
    /// </summary>
    private int ViewHeight => (int)(ViewWidth / AspectRatio);
    private float Cx => ViewWidth / 2f;
    private float Cy => ViewHeight / 2f;
    private float Radius => MathF.Min(ViewWidth, ViewHeight) / 2 - VPPadding;
    private float Total => Items.Where(x => x.Value > 0).Sum(x => x.Value);

    private IEnumerable<SliceInfo> GetSlices() 
    {
        List<PieChartItem> positive = Items.Where(x => x.Value > 0).ToList();
        float total = positive.Sum(x => x.Value);
        if (total <= 0) yield break;

        float angle = 0f;
        foreach (PieChartItem x in positive)
        {
            float frac = x.Value / total;
            // Angles run clockwise from the top, because x adds Sin and y subtracts Cos while the
            // SVG y axis points down.
            float angleEnd = angle + (frac * 2 * MathF.PI);
            float angleMid = (angle + angleEnd) / 2;

            // Each label sits at 60% of the radius, on the slice's middle angle.
            float labelRadius = Radius * 0.6f;
            float labelX = Cx + labelRadius * MathF.Sin(angleMid);
            float labelY = Cy - labelRadius * MathF.Cos(angleMid);

            // ShowLabel hides the label of any slice under 5% of the total, even when ShowPercent
            // is on.
            yield return new(
                BuildSlicePath(angle, angleEnd, frac),
                GetColor(x),
                labelX, labelY,
                $"{frac * 100:0.#}%",
                ShowPercent && frac >= MinLabelFrac
            );
            angle = angleEnd;
        }
    }

    private string BuildSlicePath(float a0, float a1, float frac)
    {
        // A full circle can't be one arc, because its start and end points are the same. It is
        // drawn as two half-circle arcs, from top to bottom and back.
        if (frac >= 0.9999f)
        {
            float x0 = Cx, y0 = Cy - Radius;
            float x1 = Cx, y1 = Cy + Radius;
            return $"M {F(x0)} {F(y0)} A {F(Radius)} {F(Radius)} 0 1 1 {F(x1)} {F(y1)} " +
                   $"A {F(Radius)} {F(Radius)} 0 1 1 {F(x0)} {F(y0)} Z";
        }

        float x0s = Cx + Radius * MathF.Sin(a0);
        float y0s = Cy - Radius * MathF.Cos(a0);
        float x1e = Cx + Radius * MathF.Sin(a1);
        float y1e = Cy - Radius * MathF.Cos(a1);
        // The large-arc flag must be set past a half turn. A 0.75 slice spans 1.5π > π, so it gets
        // 1.
        int largeArc = (a1 - a0) > MathF.PI ? 1 : 0;

        return $"M {F(Cx)} {F(Cy)} L {F(x0s)} {F(y0s)} " +
               $"A {F(Radius)} {F(Radius)} 0 {largeArc} 1 {F(x1e)} {F(y1e)} Z";
    }

    private string GetColor(PieChartItem item)
    {
        GraphColor? enm = item.Color;
        if (enm.HasValue) return Layout.GetColor(enm.Value);
        // The palette index is the item's position in the full Items list, so skipped non-positive
        // items still use up indices.
        int i = Items.IndexOf(item);
        return Layout.GetChartColor(i);
    }

    /// <summary>
    /// InvariantCulture keeps the decimal separator as '.', which SVG path syntax requires.
    /// </summary>
    private static string F(float fVal) => fVal.ToString("0.###", CultureInfo.InvariantCulture);

    public readonly record struct SliceInfo(string Path, string Color, float LabelX, float LabelY, string Label, bool ShowLabel);
}
