/*
 * Static helpers on WPF points and vectors for distances, lengths, in-place scaling and projecting
 * a point onto a line segment.
 */
using System;
using System.Windows;

namespace Machinations {
    public static class GeometryUtils {
        public static double PointDistance(Point p1, Point p2) {
            return Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
        }

        public static Vector Subtract(Point p1, Point p2) {
            return new Vector(p1.X - p2.X, p1.Y - p2.Y);
        }

        /// <summary>
        /// Scales the vector in place to length 1 and returns its former length; a zero vector is
        /// left as it is and 0 is returned, which avoids a division by zero.
        /// </summary>
        public static double Normalize(ref Vector vector) {
            var vectorLength = Length(vector);

            if (vectorLength != 0) {
                vector.X /= vectorLength;
                vector.Y /= vectorLength;
            }

            return vectorLength;
        }

        public static double Length(Vector vector) {
            return Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y);
        }

        public static void ScaleBy(ref Vector vector, double d) {
            vector.X *= d;
            vector.Y *= d;
        }

        public static void IncrementBy(ref Vector incremented, Vector adding) {
            incremented.X += adding.X;
            incremented.Y += adding.Y;
        }

        public static double DotProduct(Vector first, Vector other) {
            return first.X * other.X + first.Y * other.Y;
        }

        /// <summary>
        /// Projects the point onto the line with a dot product and clamps the result to
        /// 0..lineLength; the result is a distance along the line only if lineDirection has length
        /// 1. Example: start (0,0), direction (1,0), length 10 and point (12,3) give t = 12, which
        /// is clamped to 10.
        /// </summary>
        public static double ClosestPointOnLine(Point lineStart, Vector lineDirection, double lineLength,
            Point point) {
            double offsetX = point.X - lineStart.X;
            double offsetY = point.Y - lineStart.Y;
            double t = offsetX * lineDirection.X + offsetY * lineDirection.Y;

            if (t < 0) t = 0;
            if (t > lineLength) t = lineLength;
            return t;
        }

        public static Point Clone(this Point point) {
            return new Point(point.X, point.Y);
        }

        public static bool IsBetween(double minX, double maxX, double minY, double maxY, Point p) {
            return p.X >= minX && p.X <= maxX && p.Y >= minY && p.Y <= maxY;
        }
    }
}
