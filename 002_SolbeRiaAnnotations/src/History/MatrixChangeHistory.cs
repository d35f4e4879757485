/*
 * Records one container's matrix by Id and puts it back on rollback, if that container is still in
 * the list.
 */
using SolbeRia.Annotations.Tools;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace SolbeRia.Annotations.History
{
    public class MatrixChangeHistory : IAnnotationHistory
    {
        private readonly int _containerId;

        private readonly SKMatrix _previousMatrix;

        public MatrixChangeHistory(SKPathContainer container)
        {
            _containerId = container.Id;
            // SKMatrix is a struct, so this keeps a copy that later changes to the container's
            // matrix do not touch.
            _previousMatrix = container.Matrix;
        }

        public void RollBack(ref List<SKPathContainer> currentPaths, SKImageContainer image)
        {
            var currentContainer = currentPaths.FirstOrDefault(p => p.Id == _containerId);
            if (currentContainer != null)
            {
                currentContainer.SetMatrix(_previousMatrix);
            }
        }
    }
}
