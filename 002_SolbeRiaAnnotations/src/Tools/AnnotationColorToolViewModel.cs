/*
 * A toolbar colour swatch: the base item holds its SKColor and the command that picks it, and this
 * class adds the no-colour flag.
 */
using SkiaSharp;
using SolbeRia.Annotations.Utils;

namespace SolbeRia.Annotations.Tools
{
    public class AnnotationColorToolViewModel : AnnotationItemViewModel<SKColor>
    {
        /// <summary>
        /// The swatch that stands for "no colour".
        /// </summary>
        public bool IsNoColor { get; }

        /// <summary>
        /// A swatch is an ordinary colour unless it is built with isNoColor set to true.
        /// </summary>
        public AnnotationColorToolViewModel(SKColor value, MutexCommand command, bool isNoColor = false) : base(value, command)
        {
            IsNoColor = isNoColor;
        }
    }
}
