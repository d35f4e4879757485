/*
 * Mutable 2D float vector with componentwise addition and subtraction, scaling by a float,
 * Euclidean length, and conversion to SkiaSharp's SKPoint for drawing.
 */
using System;
using SkiaSharp;

namespace SolbeRia.Annotations.Utils
{
    /// <summary>
    /// A 2D vector for building paths.
    /// </summary>
    public struct Vector
    {
        public float X { get; set; }

        public float Y { get; set; }

        public Vector(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector operator +(Vector a, Vector b) => new Vector(a.X + b.X, a.Y + b.Y);

        public static Vector operator -(Vector a, Vector b) => new Vector(a.X - b.X, a.Y - b.Y);

        public static Vector operator *(Vector a, float factor) => new Vector(a.X * factor, a.Y * factor);

        /// <summary>
        /// Dividing by zero follows float rules: components become infinity or NaN, and nothing
        /// throws.
        /// </summary>
        public static Vector operator /(Vector a, float divisor) => new Vector(a.X / divisor, a.Y / divisor);

        /// <summary>
        /// For (3, 4) this gives sqrt(9 + 16) = 5.
        /// </summary>
        public float Length() => (float)Math.Sqrt(X * X + Y * Y);

        public SKPoint ToSKPoint() => new SKPoint(X, Y);
    }
}
