/*
 * Named color roles that the chart turns into color strings through LayoutService.GetColor.
 */
namespace Solvolia.Utils;

public enum GraphColor
{
    AxisLine, AxisText, Grid, Graph1, Graph2, Graph3, Graph4, Graph5, Graph6, Graph7, Graph8
}
