/*
 * Base view for layers drawn over a PDF. SetMatrix stores a PlanTransformationMatrix and then
 * calls OnMatrixChanged, so the matrix is always in place before the hook runs. By default the
 * layer then requests the matrix width and height as its size and moves by the matrix
 * translations. OnSourceChanged and OnParentSizeChanged do nothing here; subclasses override them
 * to react to a new document or a resized parent.
 */
using Xamarin.Forms;

namespace SolbeRia.XForms.PdfViewer
{
    public class PdfContentLayer : ContentView
    {
        public static readonly BindableProperty DisplayOnMoveProperty = BindableProperty.Create("DisplayOnMove", typeof(bool), typeof(PdfContentLayer), true);

        public static readonly BindableProperty PdfInfosExporterProperty = BindableProperty.Create("PdfInfosExporter", typeof(PdfInfosExporter), typeof(PdfContentLayer), default(PdfInfosExporter));

        public bool DisplayOnMove
        {
            get => (bool)GetValue(DisplayOnMoveProperty);
            set => SetValue(DisplayOnMoveProperty, value);
        }

        public PdfInfosExporter PdfInfosExporter
        {
            get => (PdfInfosExporter)GetValue(PdfInfosExporterProperty);
            set => SetValue(PdfInfosExporterProperty, value);
        }

        public IDocumentPositionTransformer Transformer { get; set; }

        public PlanTransformationMatrix Matrix { get; set; }

        public virtual void OnSourceChanged() { }

        public virtual void OnParentSizeChanged() { }

        /// <summary>
        /// Requires a non-null Matrix, which SetMatrix assigns just before calling this.
        /// </summary>
        public virtual void OnMatrixChanged()
        {
            WidthRequest = Matrix.Width;
            HeightRequest = Matrix.Height;
            TranslationX = Matrix.XTranslation;
            TranslationY = Matrix.YTranslation;
        }

        public virtual void SetMatrix(PlanTransformationMatrix matrix)
        {
            Matrix = matrix;
            OnMatrixChanged();
        }
    }
}
