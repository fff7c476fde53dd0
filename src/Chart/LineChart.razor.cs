/*
 * Draws a set of line graphs as an SVG chart through a hand-built Blazor render tree, with a
 * legend of named graphs below it. OnParametersSet only marks the layout stale. Update recomputes
 * the layout lazily, the first time a coordinate or label helper needs it. It widens the combined
 * data box out to whole axis steps, builds the tick labels and reserves margins for them. ToViewX
 * and ToViewY then map data values into a viewBox 100 units wide and 100/AspectRatio high,
 * flipping Y so that larger values sit higher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvolia.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Solvolia.Chart;

public partial class LineChart : ComponentBase
{
    /// <summary>
    /// Width over height of the drawing; the default 1.5 gives a viewBox height of 66 units and an
    /// svg height of 66%.
    /// </summary>
    [Parameter]
    public double AspectRatio { get; set; } = 3.0 / 2.0;

    [Parameter]
    public bool ShowXAxis { get; set; } = true;

    /// <summary>
    /// Number of X ticks used when no XAxisStep is given, both ends included; 1 or less gives no
    /// ticks.
    /// </summary>
    [Parameter]
    public int XAxisCount { get; set; } = 5;

    [Parameter]
    public bool ShowYAxis { get; set; } = true;

    /// <summary>
    /// Same as XAxisCount, for the vertical ticks.
    /// </summary>
    [Parameter]
    public int YAxisCount { get; set; } = 3;

    #region Settings

    /// <summary>
    /// Fixed viewBox width; every coordinate, stroke width and font size drawn is in these units.
    /// </summary>
    private const int VPWidth = 100;
    /// <summary>
    /// Blank margin kept on each side of the plot inside the viewBox.
    /// </summary>
    private const int VPPadding = 1;
    private const double GridWidth = 0.2;
    private const double AxisWidth = 0.5;
    /// <summary>
    /// Fraction of one step's size in view units used as the label font size.
    /// </summary>
    private const float LabelSizeScale = 0.22f;

    #endregion

    #region Values

    /// <summary>
    /// Set on every parameter change and cleared by Update, so the layout is recomputed at most
    /// once per parameter set.
    /// </summary>
    private bool _bDirty = true;
    /// <summary>
    /// Data-space rectangle the chart shows: the union of all graph boxes, pushed outward to step
    /// multiples by Update.
    /// </summary>
    private BBox _graphArea = new();

    // View port offset in px
    private int _nVPXOffset = 10, _nVPYOffset = 5;

    // Distance between the axis ticks
    private float? _fXAxisStep, _fYAxisStep;

    /// <summary>
    /// Tick labels keyed by their data value; ticks whose text is empty are left out.
    /// </summary>
    private Dictionary<float, string> _xLabels = new(), _yLabels = new();

    #endregion

    #region Services

    /// <summary>
    /// Supplies the theme colours for the graphs, grid, axis lines and text.
    /// </summary>
    [Inject]
    private LayoutService Layout { get; set; } = null!;

    #endregion

    #region Overrides

    /// <summary>
    /// Only flags the layout as stale; the layout work waits until rendering asks for coordinates.
    /// </summary>
    protected override void OnParametersSet()
    {
        _bDirty = true;
        base.OnParametersSet();
    }

    private void Update()
    {
        if (!_bDirty)
        {
            return;
        }

        // Cleared first, so helper calls later in the same render reuse this result.
        _bDirty = false;
        _graphArea = BBox ?? new();

        // X-Axis and Y-Axis hints
        _fXAxisStep = null;
        if (ShowXAxis)
        {
            if (XAxisStep.HasValue)
            {
                // A zero or negative explicit step turns the X ticks off; a zero step would never
                // advance the tick loops.
                _fXAxisStep = XAxisStep.Value > 0 ? XAxisStep.Value : null;
            }
            else if (XAxisCount > 1 && _graphArea.Width != 0)
            {
                // Spreads XAxisCount ticks evenly over the data with both ends included. Example:
                // width 20 and count 5 give step 5.
                _fXAxisStep = _graphArea.Width / (XAxisCount - 1);
            }

            if (_fXAxisStep.HasValue)
            {
                // Snaps XMin down and XMax up to step multiples. The int cast truncates toward
                // zero, so a result on the wrong side moves one step further. Example: with step
                // 2, XMin -3.2 gives -2, which is above it, so -4; XMax 9.1 gives 8, which is
                // below it, so 10.
                float fTmp = (int) (_graphArea.XMin / _fXAxisStep.Value) * _fXAxisStep.Value;
                _graphArea.XMin = fTmp > _graphArea.XMin ? fTmp - _fXAxisStep.Value : fTmp;
                fTmp = (int) (_graphArea.XMax / _fXAxisStep.Value) * _fXAxisStep.Value;
                _graphArea.XMax = fTmp < _graphArea.XMax ? fTmp + _fXAxisStep.Value : fTmp;
            }
        }

        _fYAxisStep = null;
        // Same step and snapping rules as for X, applied to the vertical range.
        if (ShowYAxis)
        {
            if (YAxisStep.HasValue)
            {
                _fYAxisStep = YAxisStep.Value > 0 ? YAxisStep.Value : null;
            }
            else if (YAxisCount > 1 && _graphArea.Height != 0)
            {
                _fYAxisStep = _graphArea.Height / (YAxisCount - 1);
            }

            if (_fYAxisStep.HasValue)
            {
                float fTmp = (int) (_graphArea.YMin / _fYAxisStep.Value) * _fYAxisStep.Value;
                _graphArea.YMin = fTmp > _graphArea.YMin ? fTmp - _fYAxisStep.Value : fTmp;
                fTmp = (int) (_graphArea.YMax / _fYAxisStep.Value) * _fYAxisStep.Value;
                _graphArea.YMax = fTmp < _graphArea.YMax ? fTmp + _fYAxisStep.Value : fTmp;
            }
        }

        // Build Y Labels
        _yLabels.Clear();
        // Reset so that a chart without Y labels gets no left margin.
        _nVPXOffset = 0;
        if (_fYAxisStep.HasValue)
        {
            // Runs half a step past YMax so that float rounding in the running sum neither drops
            // the top tick nor adds an extra one.
            for (float fY = _graphArea.YMin; fY <= _graphArea.YMax + _fYAxisStep.Value / 2; fY += _fYAxisStep.Value)
            {
                // The caller's formatter takes precedence; returning null falls back to the
                // default format, and an empty string hides that label.
                var strTmp = OnYAxisName?.Invoke(fY);
                if (strTmp == null)
                {
                    // Decimal places for Y labels follow the step's own decimals. Example: step
                    // 0.05 has two, so format "0.##"; a whole step gives no decimals.
                    int nTmp = ((decimal) _fYAxisStep.Value).Scale;
                    if (nTmp > 0)
                    {
                        var strFormat = "0." + new string('#', nTmp);
                        strTmp = fY.ToString(strFormat);
                    }
                    else
                    {
                        // A whole-number step gives labels rounded to integers, printed without a
                        // decimal point.
                        strTmp = fY.ToString("0.");
                    }
                }

                if (!string.IsNullOrEmpty(strTmp))
                {
                    _yLabels.Add(fY, strTmp);
                }
            }

            if (_yLabels.Any())
            {
                int nTemp = _yLabels.Max(x => x.Value.Length);
                // The left margin fits the longest label, counting each character as about one
                // font size wide. Example: a 4-character label at font size 4 gives 16, plus
                // padding 1, so 17 units.
                _nVPXOffset = (int) (nTemp * YLabelSize) + VPPadding;
            }
        }

        // Build X Labels
        _xLabels.Clear();
        // Reset so that a chart without X labels gets no bottom margin.
        _nVPYOffset = 0;
        if (_fXAxisStep.HasValue)
        {
            // Same half-step tolerance as the Y loop; the formatter rules also match.
            for (float fX = _graphArea.XMin; fX <= _graphArea.XMax + _fXAxisStep.Value / 2; fX += _fXAxisStep.Value)
            {
                var strTmp = OnXAxisName?.Invoke(fX);
                if (strTmp == null)
                {
                    // Fractional X steps get as many fixed decimals as the step has. Example: step
                    // 2.5 gives N1, step 0.25 N2; a whole step prints whole numbers.
                    int nTmp = -((decimal) _fXAxisStep.Value).Scale;
                    if (nTmp >= 0)
                    {
                        strTmp = fX.ToString("0.");
                    }
                    else
                    {
                        strTmp = string.Format($"{{0:N{-nTmp}}}", fX);
                    }
                }

                if (!string.IsNullOrEmpty(strTmp))
                {
                    _xLabels.Add(fX, strTmp);
                }
            }

            if (_xLabels.Any())
            {
                // The bottom band is one label height plus padding and one extra unit, room for
                // labels placed two units below the plot bottom.
                _nVPYOffset = (int) XLabelSize + VPPadding + 1;
            }
        }
    }

    #endregion

    #region Rendering

    /// <summary>
    /// Builds the markup by hand with fixed sequence numbers per element kind, which Blazor uses to
    /// match elements between renders; the first ToViewX call below runs Update before any layout
    /// value is read.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "svg");
        builder.AddAttribute(1, "width", "100%");
        // Height as a percentage that matches the aspect ratio. Example: 1.5 gives 66%.
        builder.AddAttribute(2, "height", ((int) (100d / AspectRatio)).ToString() + "%");
        builder.AddAttribute(3, "viewBox", "0 0 " + ViewWidth.ToString() + " " + ViewHeight.ToString());

        // View positions of zero and of the plot edges; nYMin is the bottom edge because Y is
        // flipped.
        int nXZero = ToViewX(0);
        int nXMin = ToViewX(_graphArea.XMin);
        int nXMax = ToViewX(_graphArea.XMax);
        int nYZero = ToViewY(0);
        int nYMin = ToViewY(_graphArea.YMin);
        int nYMax = ToViewY(_graphArea.YMax);

        // Grid
        builder.OpenElement(4, "g");
        builder.AddAttribute(5, "stroke", GetGridColor());
        builder.AddAttribute(6, "stroke-width", GridWidth);
        // Vertical grid lines at each X tick across the full plot height; they use the same
        // stepping as the X labels, so lines and labels line up.
        foreach (int nX in GetXAxis())
        {
            builder.OpenElement(7, "line");
            builder.AddAttribute(8, "x1", nX);
            builder.AddAttribute(9, "x2", nX);
            builder.AddAttribute(10, "y1", nYMin);
            builder.AddAttribute(11, "y2", nYMax);
            builder.CloseElement();
        }

        foreach (int nY in GetYAxis())
        {
            builder.OpenElement(12, "line");
            builder.AddAttribute(13, "x1", nXMin);
            builder.AddAttribute(14, "x2", nXMax);
            builder.AddAttribute(15, "y1", nY);
            builder.AddAttribute(16, "y2", nY);
            builder.CloseElement();
        }

        builder.CloseElement();

        // Graphs
        foreach (var graph in Graphs!.Where(x => x.Points.Any()))
        {
            string strColor = GetGraphColor(graph);
            // The translucent area under the line is drawn first so the line stays on top of it.
            if (graph.Fill)
            {
                builder.OpenElement(17, "polygon");
                builder.AddAttribute(18, "stroke", "transparent");
                builder.AddAttribute(19, "fill", strColor);
                builder.AddAttribute(20, "fill-opacity", "0.3");
                builder.AddAttribute(21, "points", GetGraphPntString(graph, true));
                builder.CloseElement();
            }

            builder.OpenElement(22, "polyline");
            builder.AddAttribute(23, "stroke", strColor);
            builder.AddAttribute(24, "stroke-width", graph.Size);
            builder.AddAttribute(25, "stroke-dasharray", graph.DashArray);
            builder.AddAttribute(26, "fill", "none");
            builder.AddAttribute(27, "points", GetGraphPntString(graph, false));
            builder.CloseElement();

            // Markers go at each data point and are drawn after the line so they cover it.
            if (graph.ShowPoints)
            {
                foreach (var pt in GetGraphPnts(graph, false))
                {
                    builder.OpenElement(28, "circle");
                    builder.AddAttribute(29, "cx", pt.Item1);
                    builder.AddAttribute(30, "cy", pt.Item2);
                    builder.AddAttribute(31, "r", graph.PointSize);
                    builder.AddAttribute(32, "fill", strColor);
                    builder.AddAttribute(33, "stroke", "black");
                    builder.AddAttribute(34, "stroke-width", "0.1");
                    builder.CloseElement();
                }
            }
        }

        // Axis lines
        builder.OpenElement(35, "g");
        builder.AddAttribute(36, "stroke", GetAxisColor());
        builder.AddAttribute(37, "stroke-width", AxisWidth);
        // The horizontal axis is drawn only when Y = 0 lies inside the plot range; the vertical
        // axis likewise needs X = 0.
        if (_graphArea.YMin <= 0 && 0 <= _graphArea.YMax)
        {
            builder.OpenElement(38, "line");
            builder.AddAttribute(39, "x1", nXMin);
            builder.AddAttribute(40, "x2", nXMax);
            builder.AddAttribute(41, "y1", nYZero);
            builder.AddAttribute(42, "y2", nYZero);
            builder.CloseElement();
        }

        if (_graphArea.XMin <= 0 && 0 <= _graphArea.XMax)
        {
            builder.OpenElement(43, "line");
            builder.AddAttribute(44, "x1", nXZero);
            builder.AddAttribute(45, "x2", nXZero);
            builder.AddAttribute(46, "y1", nYMin);
            builder.AddAttribute(47, "y2", nYMax);
            builder.CloseElement();
        }

        builder.CloseElement();

        // Y labels
        foreach (var label in GetYLabels())
        {
            string strBaseline = "central";
            // The bottom and top labels are aligned inward so their text stays within the plot
            // height.
            if (label.Item1 == nYMin)
            {
                strBaseline = "baseline";
            }
            else if (label.Item1 == nYMax)
            {
                strBaseline = "hanging";
            }

            builder.OpenElement(48, "g");
            builder.AddAttribute(49, "fill", GetAxisTextColor());
            builder.AddAttribute(50, "font-size", YLabelSize);
            builder.OpenElement(51, "text");
            // Right-aligned one unit left of the plot, inside the left margin reserved by Update.
            builder.AddAttribute(52, "x", nXMin - 1);
            builder.AddAttribute(53, "y", label.Item1);
            builder.AddAttribute(54, "text-anchor", "end");
            builder.AddAttribute(55, "alignment-baseline", strBaseline);
            builder.AddContent(56, label.Item2);
            builder.CloseElement();
            builder.CloseElement();
        }

        // X labels
        foreach (var label in GetXLabels())
        {
            string strAnchor = "middle";
            // The leftmost and rightmost labels are anchored at their outer edge so they don't run
            // past the plot sides.
            if (label.Item1 == nXMin)
            {
                strAnchor = "start";
            }
            else if (label.Item1 == nXMax)
            {
                strAnchor = "end";
            }

            builder.OpenElement(57, "g");
            builder.AddAttribute(58, "fill", GetAxisTextColor());
            builder.AddAttribute(59, "font-size", XLabelSize);
            builder.OpenElement(60, "text");
            builder.AddAttribute(61, "x", label.Item1);
            // Hangs two units below the plot bottom, inside the band reserved by Update.
            builder.AddAttribute(62, "y", nYMin + 2);
            builder.AddAttribute(63, "text-anchor", strAnchor);
            builder.AddAttribute(64, "alignment-baseline", "hanging");
            builder.AddContent(65, label.Item2);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the svg; the legend is a sibling rendered below it.
        builder.CloseElement();

        // Legend
        builder.OpenComponent<MudStack>(67);
        builder.AddComponentParameter(68, "Row", true);
        builder.AddComponentParameter(69, "Spacing", 3);
        builder.AddComponentParameter(70, "Justify", Justify.Center);
        // One coloured text per named graph; unnamed graphs stay out of the legend but still hold
        // their palette index.
        builder.AddAttribute(71, "ChildContent", (RenderFragment) (legend =>
        {
            foreach (var graph in Graphs!.Where(x => !string.IsNullOrEmpty(x.Name)))
            {
                legend.OpenComponent<MudText>(72);
                legend.AddComponentParameter(73, "Typo", Typo.body1);
                legend.AddComponentParameter(74, "Style", "color: " + GetGraphColor(graph));
                legend.AddAttribute(75, "ChildContent", (RenderFragment) (text => text.AddContent(76, graph.Name)));
                legend.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    #endregion

    #region Markup Helpers

    /// <summary>
    /// Yields the view X of each tick and nothing when X ticks are off; the loop bound matches the
    /// label loop in Update.
    /// </summary>
    private IEnumerable<int> GetXAxis()
    {
        Update();
        if (_fXAxisStep.HasValue)
        {
            float fIter = _graphArea.XMin;
            while (fIter <= _graphArea.XMax + _fXAxisStep.Value / 2)
            {
                yield return ToViewX(fIter);
                fIter += _fXAxisStep.Value;
            }
        }
    }

    /// <summary>
    /// Same stepping as GetXAxis, giving horizontal grid lines at the Y label positions.
    /// </summary>
    private IEnumerable<int> GetYAxis()
    {
        Update();
        if (_fYAxisStep.HasValue)
        {
            float fIter = _graphArea.YMin;
            while (fIter <= _graphArea.YMax + _fYAxisStep.Value / 2)
            {
                yield return ToViewY(fIter);
                fIter += _fYAxisStep.Value;
            }
        }
    }

    /// <summary>
    /// Pairs each label with its view position for drawing.
    /// </summary>
    private IEnumerable<(int, string)> GetXLabels()
    {
        Update();
        foreach (var entry in _xLabels.Where(x => !string.IsNullOrEmpty(x.Value)))
        {
            yield return (ToViewX(entry.Key), entry.Value);
        }
    }

    private IEnumerable<(int, string)> GetYLabels()
    {
        Update();
        foreach (var entry in _yLabels.Where(x => !string.IsNullOrEmpty(x.Value)))
        {
            yield return (ToViewY(entry.Key), entry.Value);
        }
    }

    /// <summary>
    /// Formats the points as the space-separated "x,y" list that SVG polyline and polygon expect.
    /// </summary>
    private string GetGraphPntString(LineChartItem graph, bool bFill)
    {
        return string.Join(" ", GetGraphPnts(graph, bFill).Select(x => $"{x.Item1},{x.Item2}"));
    }

    /// <summary>
    /// Maps the data points to view units. For a fill, it adds one extra point before and after, at
    /// the X of the first and last point. That point sits at zero when zero is in range and at the
    /// bottom edge otherwise, closing the polygon. Example: points (0,3),(5,4) with zero in range
    /// give (0,0),(0,3),(5,4),(5,0) before mapping.
    /// </summary>
    private IEnumerable<(int, int)> GetGraphPnts(LineChartItem graph, bool bFill)
    {
        // Position to close the fill polygon
        float? fFillDivider = null;
        if (bFill)
        {
            if (_graphArea.YMin <= 0 && 0 <= _graphArea.YMax)
            {
                fFillDivider = 0;
            }
            else
            {
                fFillDivider = _graphArea.YMin;
            }
        }

        if (fFillDivider.HasValue)
        {
            yield return (ToViewX(graph.Points.First().X), ToViewY(fFillDivider.Value));
        }

        foreach (var pt in graph.Points.Select(x => (ToViewX(x.X), ToViewY(x.Y))))
        {
            yield return pt;
        }

        if (fFillDivider.HasValue)
        {
            yield return (ToViewX(graph.Points.Last().X), ToViewY(fFillDivider.Value));
        }
    }

    /// <summary>
    /// An explicit colour takes precedence; otherwise the graph's position in Graphs picks a
    /// palette colour, so the line, markers and legend agree.
    /// </summary>
    private string GetGraphColor(LineChartItem graph)
    {
        if (graph.Color.HasValue)
        {
            return Layout.GetColor(graph.Color.Value);
        }

        int nIdx = Graphs!.IndexOf(graph);
        return Layout.GetChartColor(nIdx);
    }

    private string GetGridColor()
    {
        return Layout.GetColor(GraphColor.Grid);
    }

    private string GetAxisColor()
    {
        return Layout.GetColor(GraphColor.AxisLine);
    }

    private string GetAxisTextColor()
    {
        return Layout.GetColor(GraphColor.AxisText);
    }

    #endregion

    #region View Port Functions

    private int ViewWidth => VPWidth;

    // Used for vertical space
    private int ViewHeight => (int) (ViewWidth / AspectRatio);

    // Equal vertical and horizontal label distributions; without Y ticks the X labels follow the
    // width of one X step instead.
    private float XLabelSize => _fYAxisStep.HasValue ? YLabelSize
        : (int) (LabelSizeScale * (int) (_graphArea.Width == 0 ? ViewWidth : ViewWidth * _fXAxisStep!.Value / _graphArea.Width));

    private float YLabelSize
    {
        get
        {
            // Without Y ticks there are no Y labels to size.
            if (!_fYAxisStep.HasValue)
            {
                return 0;
            }

            // Label font size follows the pixel height of one Y step; a flat range counts as one
            // step over the whole height. Example: view height 66, one step a third of the range,
            // gives 22, times 0.22 gives 4.
            int nTmp = _graphArea.Height == 0 ? ViewHeight : (int) (ViewHeight * _fYAxisStep.Value / _graphArea.Height);
            return (int) (LabelSizeScale * nTmp);
        }
    }

    /// <summary>
    /// Maps a data X to view units: the left padding plus the Y label margin, then the rest of the
    /// width, less the right padding, scaled by the value's share of the range. A zero-width range
    /// puts every value at the centre. Example: margin 17 leaves 81 units, so the middle of the
    /// range lands at 1 + 17 + 40.5, truncated to 58.
    /// </summary>
    private int ToViewX(float fVal)
    {
        Update();
        if (_graphArea.Width == 0)
        {
            return ViewWidth / 2;
        }

        fVal -= _graphArea.XMin;

        float fOffset = _yLabels.Any() ? _nVPXOffset : 0;
        float fVWidth = ViewWidth - 2 * VPPadding - fOffset;

        return (int) (VPPadding + fOffset + fVWidth * fVal / _graphArea.Width);
    }

    /// <summary>
    /// Same mapping for Y, with the X label band reserved at the bottom and the result subtracted
    /// from ViewHeight because SVG Y grows downward. Example: height 66 and band 6 leave 58 units,
    /// so YMin maps to 59 and YMax to 1.
    /// </summary>
    private int ToViewY(float fVal)
    {
        Update();
        if (_graphArea.Height == 0)
        {
            return ViewHeight / 2;
        }

        fVal -= _graphArea.YMin;

        float fOffset = _xLabels.Any() ? _nVPYOffset : 0;
        float fVHeight = ViewHeight - 2 * VPPadding - fOffset;

        float fYOffset = VPPadding + fOffset;
        return (int) (ViewHeight - (fYOffset + fVHeight * fVal / _graphArea.Height));
    }

    #endregion
}
