/*
 * One pie entry. It is drawn only when Value is positive, and a null Color falls back to the
 * palette.
 */
using Solvolia.Utils;

namespace Solvolia.Chart;

public class PieChartItem
{
    public string Name { get; set; }
    public float Value { get; set; }
    public GraphColor? Color { get; set; }
}
