/*
 * Content layer that fills its parent; inside an AbsoluteLayout, proportional bounds (0, 0, 1, 1)
 * with all flags make it cover the whole layout.
 */
using Xamarin.Forms;

namespace SolbeRia.XForms.PdfViewer.Layers
{
    public class CanvasPdfContentLayer : PdfContentLayer
    {
        public CanvasPdfContentLayer()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.All);
        }
    }
}
