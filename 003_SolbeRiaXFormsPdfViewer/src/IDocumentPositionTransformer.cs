namespace SolbeRia.XForms.PdfViewer
{
    public interface IDocumentPositionTransformer
    {
        /// <summary>
        /// Given a point in the PDF document, return its position in this view.
        /// </summary>
        void Transform(double documentX, double documentY, out double viewX, out double viewY);

        /// <summary>
        /// Given a position in this view, return its position in the PDF document.
        /// </summary>
        void TransformReverse(double viewX, double viewY, out double documentX, out double documentY);

        /// <summary>
        /// Clears any state the transformer keeps.
        /// </summary>
        void Reset();
    }
}
