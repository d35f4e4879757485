/*
 * Holds a container's earlier style values by Id, restores them on rollback, and tells whether new
 * values differ from them.
 */
using SolbeRia.Annotations.Tools;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace SolbeRia.Annotations.History
{
    public class StyleChangeHistory : IAnnotationHistory
    {
        private readonly int _containerId;

        private readonly SKColor _internalColor;

        private readonly SKColor _externalColor;

        private readonly SKColor _backgroundColor;

        private readonly float _size;

        private readonly byte _alpha;

        /// <summary>
        /// The values are taken as given, not read from a container; rollback writes exactly these
        /// back.
        /// </summary>
        public StyleChangeHistory(int id, SKColor internalColor, SKColor externalColor, SKColor backgroundColor, float size, byte alpha)
        {
            _containerId = id;
            _internalColor = internalColor;
            _externalColor = externalColor;
            _backgroundColor = backgroundColor;
            _size = size;
            _alpha = alpha;
        }

        public void RollBack(ref List<SKPathContainer> currentPaths, SKImageContainer image)
        {
            // A container removed since the snapshot is skipped.
            var currentContainer = currentPaths.FirstOrDefault(p => p.Id == _containerId);
            if (currentContainer != null)
            {
                currentContainer.StrokeSize = _size;
                currentContainer.InternalColor = _internalColor;
                currentContainer.ExternalColor = _externalColor;
                currentContainer.BackgroundColor = _backgroundColor;
                currentContainer.Alpha = _alpha;
                // Runs after all five fields are restored, so it works from the restored values.
                currentContainer.ConvertShapeAnnot();
            }
        }

        public bool HasChanged(SKColor internalNewColor, SKColor externalNewColor, SKColor backgroundNewColor, float newSize, byte alpha)
        {
            // True if any one of the five values differs: same colors and alpha with size 4
            // against a stored 3 gives true.
            return (_size != newSize) || (internalNewColor != _internalColor) || (externalNewColor != _externalColor) || (backgroundNewColor != _backgroundColor) || (alpha != _alpha);
        }
    }
}
