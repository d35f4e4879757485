/*
 * Holds a layer's translation offsets, size and zoom; Zoom starts at 1, meaning unscaled.
 */
namespace SolbeRia.XForms.PdfViewer
{
    public class PlanTransformationMatrix
    {
        public float XTranslation { get; set; }

        public float YTranslation { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public float Zoom { get; set; } = 1.0f;
    }
}
