/*
 * Names the parts of the crop rectangle a touch can grab and gives each one an anchor point: the
 * centre for Global, a corner, or an edge midpoint. ManageTouch stores the finger's offset from
 * this anchor, so a dragged handle keeps its distance from the finger.
 */
using SkiaSharp;

namespace SolbeRia.Annotations.CropRotate
{
	public enum TouchZone
	{
		None,
		Global,
		CornerLeftTop,
		CornerRightTop,
		CornerRightBottom,
		CornerLeftBottom,
		EdgeLeft,
		EdgeTop,
		EdgeRight,
		EdgeBottom,
	}

	public static class TouchZoneExtensions
	{
		public static SKPoint GetPointFromRect(this TouchZone zone, SKRect rect)
		{
			switch (zone)
			{
				case TouchZone.Global:
					return new SKPoint(rect.MidX, rect.MidY);
				case TouchZone.CornerLeftTop:
					return new SKPoint(rect.Left, rect.Top);
				case TouchZone.CornerRightTop:
					return new SKPoint(rect.Right, rect.Top);
				case TouchZone.CornerRightBottom:
					return new SKPoint(rect.Right, rect.Bottom);
				case TouchZone.CornerLeftBottom:
					return new SKPoint(rect.Left, rect.Bottom);
				case TouchZone.EdgeLeft:
					return new SKPoint(rect.Left, rect.MidY);
				case TouchZone.EdgeTop:
					return new SKPoint(rect.MidX, rect.Top);
				case TouchZone.EdgeRight:
					return new SKPoint(rect.Right, rect.MidY);
				case TouchZone.EdgeBottom:
					return new SKPoint(rect.MidX, rect.Bottom);
                default:
                    // None, or any other value, gives SKPoint.Empty, the origin.
                    return SKPoint.Empty;
            }
		}
	}
}
