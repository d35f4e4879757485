/*
 * Undoes a deletion by appending the stored container instance to the end of the list, not at its
 * former index.
 */
using SolbeRia.Annotations.Tools;
using System.Collections.Generic;

namespace SolbeRia.Annotations.History
{
    public class DeletionAnnotationHistory : IAnnotationHistory
    {
        private readonly SKPathContainer _container;

        public DeletionAnnotationHistory(SKPathContainer container)
        {
            _container = container;
        }

        public void RollBack(ref List<SKPathContainer> currentPaths, SKImageContainer image)
        {
            currentPaths.Add(_container);
        }
    }
}
