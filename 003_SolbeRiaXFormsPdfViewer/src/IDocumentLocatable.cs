/*
 * Describes an item at a document position that can be shown or hidden.
 */
namespace SolbeRia.XForms.PdfViewer
{
    public interface IDocumentLocatable
    {
        double DocumentX { get; }

        double DocumentY { get; }

        bool IsVisible { get; set; }
    }
}
