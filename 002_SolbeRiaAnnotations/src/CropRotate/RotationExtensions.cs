/*
 * Defines the four quarter-turn orientations of the image, converts each to degrees, and steps to
 * the next one in a cycle.
 */
using System.Collections.Generic;
using System.Linq;

namespace SolbeRia.Annotations.CropRotate
{
    public enum Rotation
    {
        ORIGINAL,
        ROTATION90,
        ROTATION180,
        ROTATION270
    }

    public static class RotationExtensions
    {
		public static int GetAngleFromRotation(this Rotation rotation)
		{
			switch (rotation)
			{
				case Rotation.ROTATION90:
					return 90;
				case Rotation.ROTATION180:
					return 180;
				case Rotation.ROTATION270:
					return 270;
			}

			// Any value outside the three named turns, ORIGINAL included, counts as 0 degrees.
			return 0;
		}

        public static Rotation GetNext90Rotation(this Rotation rotation)
        {
            // Depends on declaration order, ORIGINAL then 90, 180 and 270, and wraps from the last
            // back to the first.
            List<Rotation> rotations = ((Rotation[])System.Enum.GetValues(typeof(Rotation))).ToList();
            int nextID = rotations.IndexOf(rotation) + 1;
            return nextID != rotations.Count ? rotations.ElementAt(nextID) : rotations.First();
		}
    };
}
