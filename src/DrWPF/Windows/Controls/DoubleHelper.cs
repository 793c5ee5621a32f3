namespace DrWPF.Windows.Controls
{
    using System;
    using System.Windows;

    /// <summary>
    /// Compares double values and rectangles, counting two values within a tiny tolerance of each other as equal,
    /// so that floating point error in layout arithmetic does not decide a comparison.
    /// </summary>
    internal static class DoubleHelper
    {
        //the tolerance is relative to the magnitude of the values compared
        private const double Tolerance = 1.0e-10;

        /// <summary>
        /// Determines whether two values are equal or differ by no more than a tiny tolerance. Equal infinities are equal.
        /// </summary>
        public static bool AreVirtuallyEqual(double value1, double value2)
        {
            // the exact test comes first, so that equal infinities, whose difference is NaN, are equal.
            if (value1 == value2)
            {
                return true;
            }
            return Math.Abs(value1 - value2) < Tolerance * (Math.Abs(value1) + Math.Abs(value2) + 1.0);
        }

        /// <summary>
        /// Determines whether two rectangles have virtually equal positions and sizes.
        /// </summary>
        public static bool AreVirtuallyEqual(Rect rect1, Rect rect2)
        {
            return AreVirtuallyEqual(rect1.X, rect2.X) && AreVirtuallyEqual(rect1.Y, rect2.Y)
                && AreVirtuallyEqual(rect1.Width, rect2.Width) && AreVirtuallyEqual(rect1.Height, rect2.Height);
        }

        /// <summary>
        /// Determines whether the first value is less than or virtually equal to the second.
        /// </summary>
        public static bool LessThanOrVirtuallyEqual(double value1, double value2)
        {
            return value1 < value2 || AreVirtuallyEqual(value1, value2);
        }

        /// <summary>
        /// Determines whether the first value is greater than the second and not virtually equal to it.
        /// </summary>
        public static bool StrictlyGreaterThan(double value1, double value2)
        {
            return value1 > value2 && !AreVirtuallyEqual(value1, value2);
        }

        /// <summary>
        /// Determines whether the first value is less than the second and not virtually equal to it.
        /// </summary>
        public static bool StrictlyLessThan(double value1, double value2)
        {
            return value1 < value2 && !AreVirtuallyEqual(value1, value2);
        }
    }
}
