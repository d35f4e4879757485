using System.Linq;
using SkiaSharp;
using SolbeRia.Annotations.Utils;

namespace SolbeRia.Annotations.Tools
{
    public static class AnnotationToolTypeExtensions
    {
        /// <summary>
        /// Text tools are sized by their text size rather than a stroke width.
        /// </summary>
        public static bool IsTextTool(this AnnotationToolType tool) => tool == AnnotationToolType.Text || tool == AnnotationToolType.Horodatage;

        /// <summary>
        /// Two-point shapes, manipulated by their end dots.
        /// </summary>
        public static bool IsStraighTool(this AnnotationToolType tool) => tool == AnnotationToolType.Line || tool == AnnotationToolType.Arrow;

        /// <summary>
        /// Tools drawn with their internal colour; the others are outlined with the external one.
        /// </summary>
        public static bool IsDefaultShapeSolid(this AnnotationToolType tool)
            => tool == AnnotationToolType.Arrow || tool == AnnotationToolType.Text || tool == AnnotationToolType.Line || tool == AnnotationToolType.Pencil;

        /// <summary>
        /// Builds the tool's shape from the raw path's first and last points; the pencil and the
        /// text tools keep the path. Each shape starts at the first point and ends on the last, so
        /// converting a shape again gives the same shape.
        /// </summary>
        public static SKPath ConvertPathToShape(AnnotationToolType tool, SKPath rawPath, float strokeSize)
        {
            if (!new[] { AnnotationToolType.Line, AnnotationToolType.Arrow, AnnotationToolType.Oval, AnnotationToolType.Rectangle, AnnotationToolType.Triangle }.Contains(tool) || rawPath.PointCount == 0)
            {
                return new SKPath(rawPath);
            }

            SKPoint first = rawPath.Points.First();
            SKPoint last = rawPath.LastPoint;
            SKRect rect = new SKRect(first.X, first.Y, last.X, last.Y).Standardized;
            SKPath shape = new SKPath();
            shape.MoveTo(first);

            switch (tool)
            {
                case AnnotationToolType.Line:
                    shape.LineTo(last);
                    break;
                case AnnotationToolType.Oval:
                    shape.AddOval(rect);
                    break;
                case AnnotationToolType.Rectangle:
                    shape.AddRect(rect);
                    break;
                case AnnotationToolType.Triangle:
                    shape.MoveTo(rect.MidX, rect.Top);
                    shape.LineTo(rect.Right, rect.Bottom);
                    shape.LineTo(rect.Left, rect.Bottom);
                    shape.Close();
                    break;
                case AnnotationToolType.Arrow:
                    Vector start = new Vector(first.X, first.Y);
                    Vector end = new Vector(last.X, last.Y);
                    float length = (end - start).Length();
                    if (length > 0)
                    {
                        // A shaft as wide as the stroke and a head three strokes long, no longer
                        // than the arrow itself.
                        Vector direction = (end - start) / length;
                        Vector normal = new Vector(-direction.Y, direction.X);
                        float headLength = System.Math.Min(3 * strokeSize, length);
                        Vector headBase = end - direction * headLength;
                        Vector shaft = normal * (strokeSize / 2);
                        Vector head = normal * (1.5f * strokeSize);
                        shape.MoveTo((start + shaft).ToSKPoint());
                        shape.LineTo((headBase + shaft).ToSKPoint());
                        shape.LineTo((headBase + head).ToSKPoint());
                        shape.LineTo(last);
                        shape.LineTo((headBase - head).ToSKPoint());
                        shape.LineTo((headBase - shaft).ToSKPoint());
                        shape.LineTo((start - shaft).ToSKPoint());
                        shape.Close();
                    }
                    break;
            }

            shape.MoveTo(last);
            return shape;
        }
    }
}
