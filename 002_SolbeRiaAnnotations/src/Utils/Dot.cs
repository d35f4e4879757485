/*
 * Start and End name the two ends, and None names neither.
 */
namespace SolbeRia.Annotations.Utils
{
	public enum Dot { Start, End, None }
}
