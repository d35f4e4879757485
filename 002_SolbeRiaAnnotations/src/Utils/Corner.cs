/*
 * Rectangle corners clockwise from top-left, followed by None with value 4.
 */
namespace SolbeRia.Annotations.Utils
{
	public enum Corner
	{
		TopLeft,
		TopRight,
		BottomRight,
		BottomLeft,
		None
	}
}
