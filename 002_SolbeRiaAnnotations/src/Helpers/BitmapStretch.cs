/*
 * How a bitmap scales into its target; the Aspect names alias Uniform and UniformToFill.
 */
namespace SolbeRia.Annotations.Helpers
{
	public enum BitmapStretch
	{
		None,
		Fill,
		Uniform,
		UniformToFill,
		AspectFit = Uniform,
		AspectFill = UniformToFill,
	}
}
