/*
 * Undoes an annotation's creation by removing the container with the stored Id.
 */
using SolbeRia.Annotations.Tools;
using System.Collections.Generic;

namespace SolbeRia.Annotations.History
{
    public class CreationAnnotationHistory : IAnnotationHistory
    {
        private readonly SKPathContainer _container;

        public CreationAnnotationHistory(SKPathContainer container)
        {
            _container = container;
        }

        public void RollBack(ref List<SKPathContainer> currentPaths, SKImageContainer image)
        {
            // With no matching Id, FindIndex returns -1 and RemoveAt throws
            // ArgumentOutOfRangeException.
            var index = currentPaths.FindIndex(p => p.Id == _container.Id);
            currentPaths.RemoveAt(index);
        }
    }
}
