/*
 * Records a text container's path bounds, text and underline flag by Id and restores them on
 * rollback.
 */
using SolbeRia.Annotations.Tools;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace SolbeRia.Annotations.History
{
    public class PathTextChangeHistory : IAnnotationHistory
    {
        private readonly int _containerId;

        private readonly SKRect _previousPathRect;

        private readonly string _previousText;

        private readonly bool _isUnderlined;

        public PathTextChangeHistory(TextSKPathContainer container)
        {
            _containerId = container.Id;
            // Only the tight bounds of the path are kept; rollback hands them to SetPathRect
            // instead of restoring the path itself.
            _previousPathRect = container.Path.ComputeTightBounds();
            _previousText = container.Text;
            _isUnderlined = container.IsUnderlined;
        }

        public void RollBack(ref List<SKPathContainer> currentPaths, SKImageContainer image)
        {
            // The as cast yields null when the Id is missing or belongs to a non-text container,
            // and then nothing is restored.
            var currentContainer = currentPaths.FirstOrDefault(p => p.Id == _containerId) as TextSKPathContainer;

            if (currentContainer != null)
            {
                currentContainer.SetPathRect(_previousPathRect);
                currentContainer.Text = _previousText;
                currentContainer.IsUnderlined = _isUnderlined;
            }
        }
    }
}
