/*
 * Builds SkiaSharp overlay paths for cropping and manipulation, and renders stored annotations
 * onto a final bitmap. GetCornersFromSKRect draws corner marks and optional mid-edge bars sized by
 * GetCornerLengthFromRect. GetArrowsPathForManipulation builds a four-way arrow cross, optionally
 * with two rotation arcs, and caches each variant in a static field. DrawPathOnFinalCanvas maps
 * each PathDrawInfos from drawing space to image pixels, then sends shapes to DrawPathOnCanvas and
 * text to TextPathContainerHelper.DrawText. DrawHorodatageOnFinalCanvas lays out the horodatage
 * for the full image and draws its text the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeRia.Annotations.Style;
using SolbeRia.Annotations.Tools;
using SolbeRia.Annotations.Utils;
using SolbeRia.Annotations.Horodatage;
using SkiaSharp;

namespace SolbeRia.Annotations.Helpers
{
	public static class PathContainerHelper
	{
		/// <summary>
		/// Both lengths are read from StyleParameters.Density on every access, so they follow the
		/// current density.
		/// </summary>
		public static float	 CornerSize => 75 * StyleParameters.Density;
		public static float CornerSpacing => 5 * StyleParameters.Density;

		/// <summary>
		/// Arm ends use the rectangle's edges, but the stroked lines are inset by half the stroke
		/// width, so the stroke's outer side lines up with the rectangle. Each corner is its own
		/// MoveTo subpath. needEdges adds a bar of the same length centred on each side.
		/// </summary>
		public static SKPath GetCornersFromSKRect(SKRect rect, float cornerStrokeSize, bool needEdges = true)
		{
			SKPath path = new SKPath();
			float cornerLength = GetCornerLengthFromRect(rect);
			float right = rect.Right - cornerStrokeSize / 2;
			float left = rect.Left + cornerStrokeSize / 2;
			float top = rect.Top + cornerStrokeSize / 2;
			float bottom = rect.Bottom - cornerStrokeSize / 2;

			path.MoveTo(left, rect.Top + cornerLength);
			path.LineTo(left, top);
			path.LineTo(rect.Left + cornerLength, top);

			path.MoveTo(rect.Right - cornerLength, top);
			path.LineTo(right, top);
			path.LineTo(right, rect.Top + cornerLength);

			path.MoveTo(right, rect.Bottom - cornerLength);
			path.LineTo(right, bottom);
			path.LineTo(rect.Right - cornerLength, bottom);

			path.MoveTo(rect.Left + cornerLength, bottom);
			path.LineTo(left, bottom);
			path.LineTo(left, rect.Bottom - cornerLength);

			if (needEdges)
			{
				path.MoveTo(rect.MidX - cornerLength / 2, top);
				path.LineTo(rect.MidX + cornerLength / 2, top);

				path.MoveTo(right, rect.MidY - cornerLength / 2);
				path.LineTo(right, rect.MidY + cornerLength / 2);

				path.MoveTo(rect.MidX - cornerLength / 2, bottom);
				path.LineTo(rect.MidX + cornerLength / 2, bottom);


				path.MoveTo(left, rect.MidY - cornerLength / 2);
				path.LineTo(left, rect.MidY + cornerLength / 2);
			}

			return path;
		}

		/// <summary>
		/// Uses CornerSize unless the shorter side is under twice that plus CornerSpacing. In that
		/// case arms shrink to half the side minus the spacing, so opposite corners keep a gap. For
		/// example, at density 1 a 100-high rectangle gives 100/2 - 5 = 45.
		/// </summary>
		public static float GetCornerLengthFromRect(SKRect rect)
		{
			float cornerLength = CornerSize;
			var minSize = Math.Min(rect.Width, rect.Height);
			if (minSize < 2 * CornerSize + CornerSpacing)
			{
				cornerLength = minSize / 2 - CornerSpacing;
			}

			return cornerLength;
		}

		/// <summary>
		/// Cached glyphs, with and without rotation arcs, built on first use with the density
		/// current at that moment and never rebuilt. Every caller receives the same SKPath
		/// instance.
		/// </summary>
		private static SKPath ArrowsPath;
		private static SKPath ArrowsPathWORotation;
		public static SKPath GetArrowsPathForManipulation(bool needRotationArrows = true)
		{
			if ((needRotationArrows && ArrowsPath == null) || (!needRotationArrows && ArrowsPathWORotation == null))
			{
				SKPath toReturn = new SKPath();
				var armLength = 20 * StyleParameters.Density;
				var outerRadius = 30 * StyleParameters.Density;

				SKPoint center = new SKPoint(0, 0);
				Vector toppoint = new Vector(0, -armLength);
				Vector rightpoint = new Vector(armLength, 0);
				Vector bottompoint = new Vector(0, armLength);
				Vector leftpoint = new Vector(-armLength, 0);

				float followingLength = 5 * StyleParameters.Density;
				float outLength = 5 * StyleParameters.Density;
				Vector up = toppoint / toppoint.Length();
				// cross is up turned a quarter turn: with up = (0,-1) it is (1,0). All four
				// arrowheads below are built from these two unit vectors.
				Vector cross = new Vector(-up.Y, up.X);

				// Each arm's tip gets two barbs, stepped back along the arm by followingLength and
				// out sideways by outLength.
				var upLeft = toppoint - up * followingLength - cross * outLength;
				var upRight = toppoint - up * followingLength + cross * outLength;
				toReturn.MoveTo(center);
				toReturn.LineTo(toppoint.ToSKPoint());
				toReturn.LineTo(upLeft.ToSKPoint());
				toReturn.MoveTo(toppoint.ToSKPoint());
				toReturn.LineTo(upRight.ToSKPoint());

				var rightLeft = rightpoint - cross * followingLength - up * outLength;
				var rightRight = rightpoint - cross * followingLength + up * outLength;
				toReturn.MoveTo(center);
				toReturn.LineTo(rightpoint.ToSKPoint());
				toReturn.LineTo(rightLeft.ToSKPoint());
				toReturn.MoveTo(rightpoint.ToSKPoint());
				toReturn.LineTo(rightRight.ToSKPoint());

				var bottomLeft = bottompoint + up * followingLength - cross * outLength;
				var bottomRight = bottompoint + up * followingLength + cross * outLength;
				toReturn.MoveTo(center);
				toReturn.LineTo(bottompoint.ToSKPoint());
				toReturn.LineTo(bottomLeft.ToSKPoint());
				toReturn.MoveTo(bottompoint.ToSKPoint());
				toReturn.LineTo(bottomRight.ToSKPoint());

				var leftTop = leftpoint + cross * followingLength - up * outLength;
				var leftBottom = leftpoint + cross * followingLength + up * outLength;
				toReturn.MoveTo(center);
				toReturn.LineTo(leftpoint.ToSKPoint());
				toReturn.LineTo(leftBottom.ToSKPoint());
				toReturn.MoveTo(leftpoint.ToSKPoint());
				toReturn.LineTo(leftTop.ToSKPoint());

				if (needRotationArrows)
				{
					// Two 135-degree arcs of outerRadius start at 90 and -90 degrees, ending at
					// 225 and 45 degrees.
					toReturn.AddArc(new SKRect(-outerRadius, -outerRadius, outerRadius, outerRadius), 90, 135);
					toReturn.AddArc(new SKRect(-outerRadius, -outerRadius, outerRadius, outerRadius), -90, 135);

					// r·√2/2 is the x and y of the 45-degree point on the circle, where the arc
					// starting at -90 ends. Each head is aimed from a point on the x axis at twice
					// that distance toward an arc end, drawn without a shaft.
					var arrowCenter = (float)(Math.Sqrt(2) / 2) * outerRadius;
					var topArrowEnd = new Vector(arrowCenter - 1 * StyleParameters.Density, arrowCenter);
					var topMed = new Vector(arrowCenter * 2, 0);
					DrawArrowOnPath(toReturn, followingLength, outLength, topMed.ToSKPoint(), topArrowEnd.ToSKPoint(), false);

					var bottomArrowEnd = new Vector(-arrowCenter + 1 * StyleParameters.Density, -arrowCenter);
					var bottomMed = new Vector(-arrowCenter * 2, 0);
					DrawArrowOnPath(toReturn, followingLength, outLength, bottomMed.ToSKPoint(), bottomArrowEnd.ToSKPoint(), false);

					ArrowsPath = toReturn;
				}
				else
				{
					ArrowsPathWORotation = toReturn;
				}
			}

			return needRotationArrows ? ArrowsPath : ArrowsPathWORotation;
		}

		/// <summary>
		/// Adds an arrowhead at endP pointing away from startP. Its barbs sit h back along the
		/// direction and w to each side. With drawLine false, no shaft is drawn between the two
		/// points.
		/// </summary>
		public static void DrawArrowOnPath(SKPath path, float h, float w, SKPoint startP, SKPoint endP, bool drawLine = true)
		{
			Vector endPoint = new Vector(endP.X, endP.Y);
			Vector startPoint = new Vector(startP.X, startP.Y);
			var direction = endPoint - startPoint;
			var up = direction / direction.Length();
			var cross = new Vector(-up.Y, up.X);

			var upLeft = endPoint - up * h - cross * w;
			var upRight = endPoint - up * h + cross * w;
			path.MoveTo(startPoint.ToSKPoint());
			if (drawLine)
			{
				path.LineTo(endPoint.ToSKPoint());
			}
			else
			{
				path.MoveTo(endPoint.ToSKPoint());
			}
			path.LineTo(upLeft.ToSKPoint());
			path.MoveTo(endPoint.ToSKPoint());
			path.LineTo(upRight.ToSKPoint());
		}

		/// <summary>
		/// Each annotation's path and paint are copied, so the stored ones are not changed. The
		/// copy is transformed by the annotation's matrix, shifted so the drawing rectangle starts
		/// at zero, then scaled by image size over drawing size. For example, a 500-wide drawing
		/// area over a 2000-pixel image gives a ratio of 4.
		/// </summary>
		public static void DrawPathOnFinalCanvas(SKCanvas canvas, List<PathDrawInfos> paths, SKBitmap image, SKRect drawingRect)
		{
			foreach (var info in paths)
			{
				using var path = new SKPath(info.Path);
				using var paint = info.Paint.Clone();
				var text = info.Text;
				var insideColor = info.InternalColor;
				var outsideColor = info.ExternalColor;
				var backColor = info.BackgroundColor;
				var tool = info.Tool;

				var horizontalRatio = image.Width / drawingRect.Width;
				var verticalRatio = image.Height / drawingRect.Height;

				// set scale to expand the path
				path.Transform(info.Matrix);
				path.Transform(SKMatrix.MakeTranslation(-drawingRect.Left, -drawingRect.Top));
				path.Transform(SKMatrix.MakeScale(horizontalRatio, verticalRatio));
				// Scales a copy, so the stored paint keeps its stroke width for later exports.
				paint.StrokeWidth *= horizontalRatio;

				if (info.Tool != AnnotationToolType.Text)
				{
					DrawPathOnCanvas(canvas, path, paint, insideColor, outsideColor, tool);
					continue;
				}

				// Text uses the transformed path's bounds as its layout box and is drawn rotated
				// by info.Angle about the box centre. The auto-restore undoes the rotation before
				// the next annotation.
				path.GetBounds(out var textBounds);
				using var textPaint = paint.Clone();
				textPaint.StrokeWidth = 0;
				textPaint.MeasureText(text);

				// Text size, like the stroke width, scales by the horizontal ratio only.
				textPaint.TextSize *= horizontalRatio;
				using (var canvasRestore = new SKAutoCanvasRestore(canvas))
				{
					canvas.RotateRadians(info.Angle, textBounds.MidX, textBounds.MidY);
					TextPathContainerHelper.DrawText(canvas, text, textBounds, textPaint, info.Angle, insideColor, outsideColor, backColor, info.IsUnderlined, false);
				}
			}
		}

		/// <summary>
		/// Lines and pencil strokes are only stroked. Other tools are first filled with the
		/// internal colour, then stroked with the external colour on top.
		/// </summary>
		public static void DrawPathOnCanvas(SKCanvas canvas, SKPath path, SKPaint paint, SKColor internalColor, SKColor externalColor, AnnotationToolType tool)
		{
			if (tool != AnnotationToolType.Line && tool != AnnotationToolType.Pencil)
			{
				using (var insidePaint = paint.Clone())
				{
					insidePaint.Style = SKPaintStyle.Fill;
					insidePaint.Color = internalColor;
					canvas.DrawPath(path, insidePaint);
				}
			}

			using (var outsidePaint = paint.Clone())
			{
				outsidePaint.Style = SKPaintStyle.Stroke;
				outsidePaint.Color = externalColor;
				// Arrows get a fixed stroke of 2 density units, replacing the paint's possibly
				// rescaled width.
				outsidePaint.StrokeWidth = tool == AnnotationToolType.Arrow ? 2f * StyleParameters.Density : outsidePaint.StrokeWidth;
				canvas.DrawPath(path, outsidePaint);
			}
		}

		/// <summary>
		/// The horodatage is laid out against a rectangle the size of the image before its final
		/// path is requested. Its text is then drawn unrotated, with no background.
		/// </summary>
		public static void DrawHorodatageOnFinalCanvas(SKCanvas annotCanvas, HorodatageViewModel horodatageViewModel, SKBitmap image)
		{
			horodatageViewModel.UpdateHorodatage(new SKRect(0, 0, image.Width, image.Height));
			var info = horodatageViewModel.GetFinalPath(image.Width, image.Height);
			info.Path.GetBounds(out var textBounds);
			using var textPaint = info.Paint.Clone();
			textPaint.StrokeWidth = 0;
			TextPathContainerHelper.DrawText(annotCanvas, info.Text, textBounds, textPaint, 0, info.InternalColor, info.ExternalColor, null, false);
		}
	}

	/// <summary>
	/// Holds everything needed to redraw one annotation. Path and Paint are held by reference.
	/// IsHorodatage is derived from Tool in the constructor but can also be set separately.
	/// </summary>
	public struct PathDrawInfos
	{
		public SKPath Path { get; set; }
		public SKPaint Paint { get; set; }
		public SKMatrix Matrix { get; set; }
		public float Angle { get; set; }
		public string Text { get; set; }
		public bool IsHorodatage { get; set; }
		public SKColor InternalColor { get; set; }
		public SKColor ExternalColor { get; set; }
		public SKColor? BackgroundColor { get; set; }
		public bool IsUnderlined { get; set; }
		public AnnotationToolType Tool { get; set; }

		public PathDrawInfos(SKPath path, SKPaint paint, SKMatrix matrix, float angle, string text, SKColor internalColor, SKColor externalColor, SKColor? backgroundColor, bool isUnderlined, AnnotationToolType tool)
		{
			Path = path;
			Paint = paint;
			Matrix = matrix;
			Angle = angle;
			Text = text;
			InternalColor = internalColor;
			ExternalColor = externalColor;
			BackgroundColor = backgroundColor;
			IsUnderlined = isUnderlined;
			Tool = tool;
			IsHorodatage = Tool == AnnotationToolType.Horodatage;
		}
	}
}
