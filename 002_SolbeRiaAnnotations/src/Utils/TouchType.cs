/*
 * Touch phases; crop-mode touch handling reacts to Pressed, Moved and Released.
 */
namespace SolbeRia.Annotations.Utils
{
	public enum TouchType
	{
		None,
		Pressed,
		Moved,
		Released
	}
}
