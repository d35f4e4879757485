/*
 * Content layer whose size is set from a PlanTransformationMatrix only once, then zoomed through
 * Scale and moved through translation on each matrix change. A new source or parent size clears
 * the size flag, so the next matrix with positive width and height sizes it again.
 */
using Xamarin.Forms;

namespace SolbeRia.XForms.PdfViewer.Layers
{
    public class ScalablePdfContentLayer : PdfContentLayer
    {
        protected bool _isSizeInitialized;

        public ScalablePdfContentLayer()
        {
            // A top-left anchor makes Scale grow the layer from the same origin the translations
            // use.
            AnchorX = 0;
            AnchorY = 0;
        }

        protected virtual bool InitSizeIfNeeded()
        {
            if (Matrix.Height > 0 && Matrix.Width > 0 && !_isSizeInitialized)
            {
                HeightRequest = Matrix.Height;
                WidthRequest = Matrix.Width;
                _isSizeInitialized = true;
                return true;
            }

            return false;
        }

        public override void OnMatrixChanged()
        {
            if (Matrix != null)
            {
                InitSizeIfNeeded();
                // A NaN zoom leaves the previous Scale in place.
                if (!float.IsNaN(Matrix.Zoom))
                {
                    Scale = Matrix.Zoom;
                }

                TranslationX = Matrix.XTranslation;
                TranslationY = Matrix.YTranslation;
            }
        }

        public override void OnSourceChanged()
        {
            base.OnSourceChanged();
            _isSizeInitialized = false;
        }

        public override void OnParentSizeChanged()
        {
            base.OnParentSizeChanged();
            _isSizeInitialized = false;
        }
    }
}
