/*
 * Resolves the platform IDocumentSizeGetter through DependencyService on each call and awaits its
 * PDF size for the stream.
 */
namespace SolbeRia.XForms.PdfViewer
{
    using System.IO;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public static class DocumentHelper
    {

        public async static Task<Size> GetDocumentSizeFromStreamAsync(Stream stream)
        {
            return await DependencyService.Get<IDocumentSizeGetter>().GetPDFSizeFromStreamAsync(stream);
        }
    }
}
