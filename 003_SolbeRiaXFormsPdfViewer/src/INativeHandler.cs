/*
 * Contract for platform code that loads a PDF from a stream with cancellation, reports an
 * ErrorType, unloads it, and exposes scale, reference point, size and panning.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SolbeRia.XForms.PdfViewer
{
    public interface INativeHandler
    {
        Task UnloadDocAsync();

        Task<ErrorType> LoadDocAsync(Stream source, CancellationToken token);

        void SetCurrentReferencePoint(Point point);

        Point GetCurrentReferencePoint();

        Size GetPDFCurrentSize();

        float GetPDFScale();

        void SetPDFScale(float scale);

        void SetIsMoveEnabled(bool isEnabled);
    }
}
