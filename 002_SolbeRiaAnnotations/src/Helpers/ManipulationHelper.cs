using System;
using SkiaSharp;

namespace SolbeRia.Annotations.Helpers
{
    /// <summary>
    /// Result of manipulation.
    /// </summary>
    public struct ManipulationResult
    {
        /// <summary>
        /// Gets or sets the matrix.
        /// </summary>
        /// <value>The matrix.</value>
        public SKMatrix Matrix { get; set; }
        /// <summary>
        /// Gets or sets the angle.
        /// </summary>
        /// <value>The angle.</value>
        public float Angle { get; set; }

        public ManipulationResult(SKMatrix matrix, float angle)
        {
            Matrix = matrix;
            Angle = angle;
        }
    }

    /// <summary>
    /// Helper class for matrices.
    /// </summary>
    public static class ManipulationHelper
    {
        /// <summary>
        /// Length of the vector, sqrt(x² + y²).
        /// </summary>
        private static float Magnitude(SKPoint point)
        {
            return (float)Math.Sqrt(Math.Pow(point.X, 2) + Math.Pow(point.Y, 2));
        }

        public static double DegreeToRad(double degree)
        {
            return (Math.PI / 180) * degree;
        }

        public static double RadToDegree(double rad)
        {
            return (180 / Math.PI) * rad;
        }

        /// <summary>
        /// Create a manipulation matrix for a single point.
        /// </summary>
        /// <param name="prevPoint">Previous point.</param>
        /// <param name="newPoint">New point.</param>
        /// <returns>The manipulate matrix.</returns>
        public static ManipulationResult OneFingerManipulate(SKPoint prevPoint, SKPoint newPoint)
        {
            SKMatrix manipulationMatrix = SKMatrix.MakeIdentity();
            // A single finger only translates, by the finger's movement, and reports an angle of
            // 0.
            var diff = newPoint - prevPoint;
            SKMatrix.PostConcat(ref manipulationMatrix, SKMatrix.MakeTranslation(diff.X, diff.Y));
            return new ManipulationResult(manipulationMatrix, 0);
        }

        /// <summary>
        /// Creates a manipulation matrix for two points.
        /// </summary>
        /// <param name="prevPoint">Original point.</param>
        /// <param name="newPoint">New point.</param>
        /// <returns>The manipulate matrix.</returns>
        public static ManipulationResult TwoFingerManipulate(SKPoint prevPoint, SKPoint newPoint, SKPoint pivotPoint, bool needRotation = true)
        {
            float angle = 0;
            SKMatrix manipulationMatrix = SKMatrix.MakeIdentity();

            // Both vectors start at the fixed finger (the pivot). Rotation and zoom are measured
            // around the midpoint of the two fingers.
            var oldVector = prevPoint - pivotPoint;
            var newVector = newPoint - pivotPoint;
            var oldCenter = new SKPoint((prevPoint.X + pivotPoint.X) / 2, (prevPoint.Y + pivotPoint.Y) / 2);
            var newCenter = new SKPoint((newPoint.X + pivotPoint.X) / 2, (newPoint.Y + pivotPoint.Y) / 2);

            if (needRotation)
            {
                // Arctangants of points
                var oldAngle = (float)Math.Atan2(oldVector.Y, oldVector.X);
                // Atan2 gives the angle in radians, so the difference is the rotation in radians.
                angle = (float)Math.Atan2(newVector.Y, newVector.X) - oldAngle;
                // Translate, and rotate around pivot
                manipulationMatrix = SKMatrix.MakeRotation(angle, newCenter.X, newCenter.Y);
                // oldVector is rescaled to the new direction with its old length. Only lengths
                // matter for the zoom below, so the factor is the same as without rotation.
                var scale = Magnitude(oldVector) / Magnitude(newVector);
                oldVector.X = scale * newVector.X;
                oldVector.Y = scale * newVector.Y;
            }

            // Moves the content with the midpoint of the two fingers after the rotation.
            SKMatrix.PostConcat(ref manipulationMatrix, SKMatrix.MakeTranslation(newCenter.X - oldCenter.X, newCenter.Y - oldCenter.Y));
            // Scale the matrix
            var zoom = Magnitude(newVector) / Magnitude(oldVector);
            // A zero-length old vector gives an infinite or NaN ratio, and the scale step is then
            // skipped.
            if (!float.IsNaN(zoom) && !float.IsInfinity(zoom))
            {
                SKMatrix.PostConcat(ref manipulationMatrix, SKMatrix.MakeScale(zoom, zoom, newCenter.X, newCenter.Y));
            }

            return new ManipulationResult(manipulationMatrix, angle);
        }
    }
}
