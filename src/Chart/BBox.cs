/*
 * Models an axis-aligned rectangle in float coordinates by its minimum and maximum corners. It
 * derives width, height and an emptiness test, and Union returns a new box grown to cover another
 * one.
 */
using System;
using System.Diagnostics;

namespace Solvolia.Chart
{
    [DebuggerDisplay( "{GetType().Name,nq}: [{XMin}, {YMin}, {XMax}, {YMax}]" )]
    public class BBox
    {
        public float XMin { get; set; }
        public float XMax { get; set; }
        public float YMin { get; set; }
        public float YMax { get; set; }

        /// <summary>
        /// True only when both extents are zero, so a zero-width box with nonzero height is not
        /// empty.
        /// </summary>
        public bool IsEmpty => XMin == XMax && YMin == YMax;

        public float Width => XMax - XMin;
        public float Height => YMax - YMin;

        public BBox Union( BBox rhs )
        {
            // Works on a clone, so the receiver is never changed and a null rhs yields a plain
            // copy. Example: [0,0,2,2] with [1,-1,3,1] gives [0,-1,3,2].
            var result = (BBox)MemberwiseClone();
            if( rhs != null )
            {
                result.XMin = MathF.Min( result.XMin, rhs.XMin );
                result.XMax = MathF.Max( result.XMax, rhs.XMax );
                result.YMin = MathF.Min( result.YMin, rhs.YMin );
                result.YMax = MathF.Max( result.YMax, rhs.YMax );
            }
            return result;
        }
    }
}
