/*
 * Asynchronously measures a PDF supplied as a stream and returns its size.
 */
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SolbeRia.XForms.PdfViewer
{
    public interface IDocumentSizeGetter
    {
        Task<Size> GetPDFSizeFromStreamAsync(Stream stream);
    }
}
