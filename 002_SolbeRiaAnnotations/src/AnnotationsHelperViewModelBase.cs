/*
 * Base for helper view models: stores the annotations view model given at construction for
 * subclasses to use.
 */
using SolbeRia.Annotations.Utils;
using SkiaSharp;

namespace SolbeRia.Annotations {
    public class AnnotationsHelperViewModelBase : NotificationObject {

        /// <summary>
        /// Assigned without a null check, so it holds whatever the constructor received.
        /// </summary>
        protected AnnotationsViewModelBase _annotationsVM;

        public AnnotationsHelperViewModelBase(AnnotationsViewModelBase annotVM) {
            _annotationsVM =  annotVM;
        }
    }
}
