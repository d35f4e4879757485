/*
 * Where a bitmap sits along one axis; the crop view centres it on both.
 */
namespace SolbeRia.Annotations.Helpers
{
	public enum BitmapAlignment
	{
		Start,
		Center,
		End
	}
}
