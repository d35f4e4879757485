/*
 * Pairs an AnnotationToolType value with a MutexCommand by handing both to the generic item base,
 * and adds nothing else.
 */
using SolbeRia.Annotations.Utils;

namespace SolbeRia.Annotations.Tools
{
    public class AnnotationToolViewModel : AnnotationItemViewModel<AnnotationToolType>
    {
        public AnnotationToolViewModel(AnnotationToolType value, MutexCommand command) : base(value, command)
        {
        }
    }
}
