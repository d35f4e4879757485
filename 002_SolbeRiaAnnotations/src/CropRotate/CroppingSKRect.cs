/*
 * Keeps a crop rectangle inside a bounding rectangle and reshapes it as the user drags. The
 * constructor stores the bounds and insets the crop from them. HitTest maps a touch point to a
 * handle zone, to the interior (Global), or to nothing. MoveCorner then moves that handle or the
 * whole rectangle, clamped to the bounds and to a minimum size. SetMaxRect only replaces the
 * bounds, so the current crop stays as it is until InitCropRect or the next move.
 */
using System;
using System.Linq;
using SolbeRia.Annotations.Style;
using SkiaSharp;

namespace SolbeRia.Annotations.CropRotate
{
	public class CroppingSKRect
	{
		private SKRect _maxRect;
		private SKRect _rect;
		/// <summary>
		/// Smallest width and height that dragging an edge or corner may leave. Each moved edge is
		/// clamped against the opposite edge plus or minus this value.
		/// </summary>
		private const float Minimum = 100;

		public SKRect Rect
		{
			get => _rect;
			set => _rect = value;
		}

		public CroppingSKRect(SKRect maxRect)
		{
			_maxRect = maxRect;
			InitCropRect();
		}

		/// <summary>
		/// Places each edge 10% of the bounds' size in from the matching bound edge. For example,
		/// bounds 0..1000 wide give Left 100 and Right 900.
		/// </summary>
		public void InitCropRect()
		{
			_rect = new SKRect(
				0.9f * _maxRect.Left   + 0.1f * _maxRect.Right,
				0.9f * _maxRect.Top    + 0.1f * _maxRect.Bottom,
				0.1f * _maxRect.Left   + 0.9f * _maxRect.Right,
				0.1f * _maxRect.Top    + 0.9f * _maxRect.Bottom);
		}

		/// <summary>
		/// Tests zones in enum order, skipping None and Global, and returns the first whose point
		/// lies strictly within the hit radius. Only if no zone matches does a point inside the
		/// rectangle yield Global.
		/// </summary>
		public TouchZone HitTest(SKPoint point, float radius)
		{
			foreach (TouchZone corner in Enum.GetValues(typeof(TouchZone)).Cast<TouchZone>().ToList())
			{
				if (corner == TouchZone.None || corner == TouchZone.Global)
				{
					continue;
				}

				SKPoint cornerPoint = corner.GetPointFromRect(Rect);
				var diff = point - cornerPoint;
				// The radius is capped at half the shorter side minus the corner stroke width, so
				// on a small rectangle the zones shrink. For example, a 100-wide rectangle with
				// stroke 4 and radius 60 uses 46.
				if ((float)Math.Sqrt(diff.X * diff.X + diff.Y * diff.Y) < Math.Min(radius, Math.Min(_rect.Width, _rect.Height) / 2 - SkiaPaintFactory.CroppingCornersStroke.StrokeWidth))
				{
					return corner;
				}
			}

			if (_rect.Contains(point))
			{
				return TouchZone.Global;
			}

			return TouchZone.None;
		}

		public void MoveCorner(TouchZone corner, SKPoint point)
		{
			switch (corner)
			{
				case TouchZone.CornerLeftTop:
					// Left may go no lower than the bound's Left and no higher than Right minus
					// Minimum, so a handle dragged past the opposite side stops Minimum short of
					// it.
					_rect.Left = Math.Min(Math.Max(point.X, _maxRect.Left), _rect.Right - Minimum); //L
					_rect.Top = Math.Min(Math.Max(point.Y, _maxRect.Top), _rect.Bottom - Minimum);  //T
					break;
				case TouchZone.CornerRightTop:
					_rect.Right = Math.Max(Math.Min(point.X, _maxRect.Right), _rect.Left + Minimum); //R
					_rect.Top = Math.Min(Math.Max(point.Y, _maxRect.Top), _rect.Bottom - Minimum);   //T
					break;
				case TouchZone.CornerRightBottom:
					_rect.Right = Math.Max(Math.Min(point.X, _maxRect.Right), _rect.Left + Minimum);  //R
					_rect.Bottom = Math.Max(Math.Min(point.Y, _maxRect.Bottom), _rect.Top + Minimum); //B
					break;
				case TouchZone.CornerLeftBottom:
					_rect.Left = Math.Min(Math.Max(point.X, _maxRect.Left), _rect.Right - Minimum);   //L
					_rect.Bottom = Math.Max(Math.Min(point.Y, _maxRect.Bottom), _rect.Top + Minimum); //B
					break;
				case TouchZone.Global:
					// The shift is the offset from the point GetPointFromRect gives for Global.
					// The origin is clamped so that the moved rectangle, at its current size,
					// stays within the bounds.
					SKPoint diff = point - TouchZone.Global.GetPointFromRect(Rect);
					var width = _rect.Width;
					var height = _rect.Height;
					_rect.Left = Math.Max(_maxRect.Left, Math.Min(_rect.Left + diff.X, _maxRect.Right - width));
					_rect.Top = Math.Max(_maxRect.Top, Math.Min(_rect.Top + diff.Y, _maxRect.Bottom - height));
					// Right and Bottom are rebuilt from the saved size after clamping, so a Global
					// move never changes width or height.
					_rect.Right = _rect.Left + width;
					_rect.Bottom = _rect.Top + height;
					break;
				case TouchZone.EdgeLeft:
					_rect.Left = Math.Min(Math.Max(point.X, _maxRect.Left), _rect.Right - Minimum); //L
					break;
				case TouchZone.EdgeTop:
					_rect.Top = Math.Min(Math.Max(point.Y, _maxRect.Top), _rect.Bottom - Minimum);  //T
					break;
				case TouchZone.EdgeRight:
					_rect.Right = Math.Max(Math.Min(point.X, _maxRect.Right), _rect.Left + Minimum); //R
					break;
				case TouchZone.EdgeBottom:
					_rect.Bottom = Math.Max(Math.Min(point.Y, _maxRect.Bottom), _rect.Top + Minimum);//B
					break;
			}
		}

		public void SetMaxRect(SKRect maxRect)
		{
			_maxRect = maxRect;
		}
	}
}
