/*
 * A mutable value-type point with float X and Y coordinates.
 */
using System.Diagnostics;

namespace Solvolia.Chart
{
    [DebuggerDisplay( "[GraphPnt]: {X}, {Y}" )]
    public struct GraphPnt
    {
        public float X { get; set; }
        public float Y { get; set; }
    }
}
