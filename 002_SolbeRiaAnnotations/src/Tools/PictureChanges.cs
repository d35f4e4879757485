/*
 * Bit flags that combine, so Rotate | Crop equals 3.
 */
using System;

namespace SolbeRia.Annotations.Tools
{
	[Flags]
	public enum PictureChanges
	{
		None = 0,
		Rotate = 1 << 0,
		Crop = 1 << 1,
		Annotation = 1 << 2,
		Timestamp = 1 << 3
	}
}
