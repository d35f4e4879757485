/*
 * Lays out multi-line text inside a box and either draws it on a canvas or returns its outline as
 * a path. SplitLines word-wraps each hard line to a width measured with the outline paint.
 * DrawText picks that width from the box and angle, stacks the lines centred vertically, and draws
 * a background, fill, outline and optional underline. ComputeFitRect runs DrawText in path mode
 * with no canvas and rotates the result to find the box the text needs.
 */
using System;
using System.Linq;
using System.Text;
using SkiaSharp;

namespace SolbeRia.Annotations.Helpers
{
	public static class TextPathContainerHelper
	{
		internal struct Line
		{
			public string Value { get; set; }
			public float Width { get; set; }

			public Line(string value, float width)
			{
				Value = value;
				Width = width;
			}
		}

		/// <summary>
		/// Splits on newlines after removing carriage returns, then adds words while the measured
		/// width stays within maxWidth plus 0.1. A word that would overflow starts a new line, so a
		/// single word wider than maxWidth still gets a line of its own. Empty tokens from repeated
		/// spaces are skipped. Every hard line yields at least one Line, possibly empty with width
		/// 0.
		/// </summary>
		private static Line[] SplitLines(string text, SKPaint paint, float maxWidth)
		{
			return text.Replace("\r", "").Split('\n').SelectMany(line =>
			{
				var arrayOfLines = new System.Collections.Generic.List<Line>();
				var tokens = line.Split(new[] {" "}, StringSplitOptions.None);
				StringBuilder lineText = new StringBuilder();

				foreach (var token in tokens)
				{
					if (string.IsNullOrEmpty(token))
					{
						continue;
					}
					var fullToken = $"{token} ";
					using (var fullMeasure = paint.GetTextPath(lineText + token, 0, 0))
					{
						if (fullMeasure.Bounds.Width > maxWidth + 0.1)
						{
							if (!string.IsNullOrEmpty(lineText.ToString()))
							{
								var finalText = lineText.ToString().Trim();
								using (var bounds = paint.GetTextPath(finalText, 0, 0))
								{
									arrayOfLines.Add(new Line(finalText, bounds.Bounds.Width));
								}
							}

							lineText = new StringBuilder(fullToken);
						}
						else
						{
							lineText.Append(fullToken);
						}
					}
				}

				var lastMeasureText = lineText.ToString().Trim();
				var lastMeasure = string.IsNullOrEmpty(lastMeasureText) ? null : paint.GetTextPath(lastMeasureText, 0, 0);
				arrayOfLines.Add(new Line(lastMeasureText, lastMeasure?.Bounds.Width ?? 0));
				lastMeasure?.Dispose();

				return arrayOfLines;
			}).ToArray();
		}

		/// <summary>
		/// Returns the box height for angles strictly between π/4 and 3π/4 or between 5π/4 and
		/// 7π/4, of either sign, where the text runs along the height. Otherwise, including exactly
		/// π/4, it returns the width.
		/// </summary>
		private static double GetWidthFromTextRect(SKRect area, double angle)
		{
			var angleStep = Math.PI / 4;
			if ((angle > angleStep && angle < 3 * angleStep) || (angle > 5 * angleStep && angle < 7 * angleStep))
			{
				return area.Height;
			}
			if ((angle < -angleStep && angle > -3 * angleStep) || (angle < -5 * angleStep && angle > -7 * angleStep))
			{
				return area.Height;
			}

			return area.Width;
		}

		public static SKPath DrawText(SKCanvas canvas, string text, SKRect area, SKPaint paint, double angle, SKColor internalColor, SKColor externalColor, SKColor? backgroundColor, bool isUnderlined, bool virtualPath = false)
		{
			using var borderPaint = paint.Clone();
			using var insidePaint = paint.Clone();
			using var backgroundPaint = paint.Clone();
			using var underlinePaint = paint.Clone();

			SKPath textPath = new SKPath();

			borderPaint.Style = SKPaintStyle.Stroke;
			borderPaint.IsStroke = true;
			borderPaint.Color = externalColor;
			// The outline thickens with text size, by one fortieth of it. This paint also measures
			// line widths for wrapping.
			borderPaint.StrokeWidth += borderPaint.TextSize / 40;

			insidePaint.Style = SKPaintStyle.Fill;
			insidePaint.Color = internalColor;

			backgroundPaint.Style = SKPaintStyle.StrokeAndFill;
			backgroundPaint.Color = backgroundColor ?? SKColors.Transparent;
			backgroundPaint.StrokeWidth = 2;

			underlinePaint.Style = SKPaintStyle.Fill;
			underlinePaint.Color = internalColor;
			underlinePaint.StrokeCap = SKStrokeCap.Square;
			underlinePaint.StrokeWidth = Math.Max(1, paint.TextSize / 12);
			
			
			var fontHeight = paint.TextSize * 1.2f;
			float virtualWidth = (float)GetWidthFromTextRect(area, angle);
			var lines = SplitLines(text, borderPaint, virtualWidth);


			// In path mode, any line wider than the box makes every line rewrap at the widest
			// measured width, so the path may be wider than area.
			if (virtualPath && lines.Any(l => l.Width > virtualWidth))
			{
				var maxW = lines.Max(l => l.Width);
				lines = SplitLines(text, borderPaint, maxW);
			}
			
			float textHeight = lines.Count() * fontHeight;


			// Lines take 1.2 × text size each and are centred on the box. For example, three lines
			// at size 20 take 72 units, starting 36 above MidY.
			float textY = area.MidY - textHeight / 2;
			float textWidth = lines.Max(l => l.Width);
			if (canvas != null)
			{
				// The background's left edge follows alignment. Centred text starts half the
				// widest line left of MidX, left text at the box's left, and right text so the
				// widest line ends at the box's right. The background is padded 4 units on each
				// side.
				float backMeasureTextX = area.MidX;
				backMeasureTextX += paint.TextAlign == SKTextAlign.Right ? virtualWidth / 2 - textWidth : 0;
				backMeasureTextX -= paint.TextAlign == SKTextAlign.Center ? textWidth / 2 : 0;
				backMeasureTextX -= paint.TextAlign == SKTextAlign.Left ? virtualWidth / 2 : 0;

				canvas.DrawRect(backMeasureTextX - 4, textY, textWidth + 8, textHeight, backgroundPaint);
			}

			foreach (var t in lines)
			{
				textY += fontHeight;
				float measureTextX = area.MidX;
				measureTextX += paint.TextAlign == SKTextAlign.Right ? virtualWidth / 2 : 0;
				measureTextX -= paint.TextAlign == SKTextAlign.Left ? virtualWidth / 2 : 0;

				// The baseline sits a quarter of the text size above the bottom of each line slot,
				// and x is nudged left by a twentieth of the size.
				var baselineY = textY - paint.TextSize / 4;
				var textX = measureTextX - paint.TextSize / 20;
				if (virtualPath)
				{
					// Path mode only collects glyph outlines; an empty line adds just a MoveTo at
					// its anchor.
					using var path = string.IsNullOrEmpty(t.Value) ? null : borderPaint.GetTextPath(t.Value, textX, baselineY);
					if (path != null)
						textPath.AddPath(path);
					else
						textPath.MoveTo(measureTextX, baselineY);
					continue;
				}

				canvas.DrawText(t.Value, textX, baselineY, insidePaint);
				canvas.DrawText(t.Value, textX, baselineY, borderPaint);

				// When drawing, the returned path is replaced by each non-empty line's outline, so
				// it ends up holding only the last such line.
				if (!string.IsNullOrEmpty(t.Value))
				{
					textPath.Dispose();
					textPath = borderPaint.GetTextPath(t.Value, textX, baselineY);
					var textBounds = textPath.Bounds;
					if (isUnderlined)
					{
						insidePaint.GetFontMetrics(out var metrics);
						var offsetUnderline = underlinePaint.StrokeWidth;
						// The underline spans the line's outline bounds, one underline thickness
						// below the baseline.
						canvas.DrawLine(textBounds.Left, baselineY + offsetUnderline, textBounds.Right, baselineY + offsetUnderline, underlinePaint);
					}
				}
			}

			return textPath;
		}

		/// <summary>
		/// Returns the bounds of the path-mode layout after rotating it about its own centre by
		/// angle, which MakeRotation takes in radians.
		/// </summary>
		public static SKRect ComputeFitRect(string text, SKRect area, SKPaint paint, double angle)
		{
			using var path = DrawText(null, text, area, paint, angle, SKColors.Black, SKColors.Black, null, false, true);
			var rect = path.Bounds;
			path.Transform(SKMatrix.MakeRotation((float)angle, rect.MidX, rect.MidY));
			return path.Bounds;
		}
	}
}
