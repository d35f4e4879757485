/*
 * Undo contract: RollBack takes the path list by ref, so it may replace it.
 */
using SolbeRia.Annotations.Tools;
using System.Collections.Generic;

namespace SolbeRia.Annotations.History
{
	public interface IAnnotationHistory
	{
		void RollBack(ref List<SKPathContainer> currentPaths, SKImageContainer image);
	}
}
