/*
 * Holds a 2D affine transform in six fields and composes two transforms by multiplication; the
 * offsets act as an implicit third row, so the product is a 3x3 matrix product with a fixed last
 * column.
 */
namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// A 2D affine transform: x' = x*M11 + y*M21 + OffsetX, y' = x*M12 + y*M22 + OffsetY.
    /// </summary>
    public struct Matrix
    {
        public double M11;
        public double M12;
        public double M21;
        public double M22;
        public double OffsetX;
        public double OffsetY;

        public Matrix(double m11, double m12, double m21, double m22, double offsetX, double offsetY)
        {
            M11 = m11;
            M12 = m12;
            M21 = m21;
            M22 = m22;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        public static Matrix Identity => new Matrix(1, 0, 0, 1, 0, 0);

        /// <summary>
        /// The product applies first, then second.
        /// </summary>
        public static Matrix operator *(Matrix first, Matrix second)
        {
            // Example: a translation by (5,0), then a scale by 2, gives OffsetX 5*2+0 = 10, so a
            // point at x=1 lands at 1*2+10 = 12.
            return new Matrix(
                first.M11 * second.M11 + first.M12 * second.M21,
                first.M11 * second.M12 + first.M12 * second.M22,
                first.M21 * second.M11 + first.M22 * second.M21,
                first.M21 * second.M12 + first.M22 * second.M22,
                first.OffsetX * second.M11 + first.OffsetY * second.M21 + second.OffsetX,
                first.OffsetX * second.M12 + first.OffsetY * second.M22 + second.OffsetY);
        }
    }
}
