/*
 * Pairs a hit zone with an offset point; it has no behaviour.
 */
using SolbeRia.Annotations.Utils;
using SkiaSharp;

namespace SolbeRia.Annotations.CropRotate
{
	public struct TouchPoint
	{
		public TouchZone Zone { get; set; }
		public SKPoint Offset { get; set; }
	}
}
