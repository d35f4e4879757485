// Stand-in for the native PDF renderer of a platform: it reads the document with PdfSharpCore,
// keeps the scale and the reference point a native view would, and calls the view's Notify...
// methods where a native view would. It draws nothing.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PdfSharpCore.Pdf.IO;
using SolbeRia.XForms.PdfViewer;
using Xamarin.Forms;

namespace Stubs.PdfRenderer
{
    public class StubPdfRenderer : INativeHandler, IDocumentPositionTransformer, IDocumentSizeGetter
    {
        private readonly IDocumentView _view;
        private Size _pageSize;
        private float _scale = 1;
        private Point _referencePoint;

        public bool IsMoveEnabled { get; private set; } = true;

        public StubPdfRenderer() { }

        public StubPdfRenderer(IDocumentView view)
        {
            _view = view;
        }

        /// <summary>
        /// Reads the first page's size in points and the page count.
        /// </summary>
        private static (Size size, int pageCount) ReadDocument(Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            using (var document = PdfReader.Open(stream, PdfDocumentOpenMode.InformationOnly))
            {
                var page = document.Pages[0];
                return (new Size(page.Width.Point, page.Height.Point), document.PageCount);
            }
        }

        public Task<Size> GetPDFSizeFromStreamAsync(Stream stream) => Task.Run(() => ReadDocument(stream).size);

        public async Task<ErrorType> LoadDocAsync(Stream source, CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return ErrorType.CANCELLED;
            }
            (Size size, int pageCount) document;
            try
            {
                document = await Task.Run(() => ReadDocument(source), token);
            }
            catch (OperationCanceledException)
            {
                return ErrorType.CANCELLED;
            }
            catch (Exception)
            {
                return ErrorType.INVALID_FORMAT;
            }
            if (token.IsCancellationRequested)
            {
                return ErrorType.CANCELLED;
            }

            _pageSize = document.size;
            _scale = 1;
            _referencePoint = Point.Zero;
            if (_view != null)
            {
                _view.PageCount = document.pageCount;
                _view.CurrentPage = 1;
                _view.NotifyDocumentLoaded();
                _view.NotifyPositionChange();
                _view.NotifyDocumentRendered();
            }
            return ErrorType.OK;
        }

        public Task UnloadDocAsync()
        {
            _pageSize = Size.Zero;
            return Task.CompletedTask;
        }

        public void SetCurrentReferencePoint(Point point)
        {
            if (point == _referencePoint)
            {
                return;
            }
            _referencePoint = point;
            _view?.NotifyPositionChange();
        }

        public Point GetCurrentReferencePoint() => _referencePoint;

        public Size GetPDFCurrentSize() => new Size(_pageSize.Width * _scale, _pageSize.Height * _scale);

        public float GetPDFScale() => _scale;

        /// <summary>
        /// A zoom set from code runs the same notifications as a pinch.
        /// </summary>
        public void SetPDFScale(float scale) => Pinch(scale);

        public void SetIsMoveEnabled(bool isEnabled) => IsMoveEnabled = isEnabled;

        /// <summary>
        /// A pinch to the given scale, as the native view reports it.
        /// </summary>
        public void Pinch(float scale)
        {
            _view?.NotifyZoomStart();
            _scale = scale;
            _view?.NotifyZoomChanged();
            _view?.NotifyZoomStop();
        }

        /// <summary>
        /// A one-finger drag by (dx, dy) view points; refused with MoveTried while moves are off.
        /// </summary>
        public void Drag(double dx, double dy)
        {
            if (!IsMoveEnabled)
            {
                _view?.NotifyMoveTried((int)dx, (int)dy);
                return;
            }
            _view?.NotifyMoveStart();
            _referencePoint = new Point(_referencePoint.X - dx, _referencePoint.Y - dy);
            _view?.NotifyMoved();
            _view?.NotifyMoveStop();
            _view?.NotifyTouchUp();
        }

        public void Tap(float x, float y) => _view?.NotifySingleTapped(x, y);

        public void LongTap(float x, float y) => _view?.NotifyLongTapped(x, y);

        public void Transform(double documentX, double documentY, out double viewX, out double viewY)
        {
            Size size = GetPDFCurrentSize();
            viewX = documentX * size.Width - _referencePoint.X;
            viewY = documentY * size.Height - _referencePoint.Y;
        }

        public void TransformReverse(double viewX, double viewY, out double documentX, out double documentY)
        {
            Size size = GetPDFCurrentSize();
            documentX = size.Width != 0 ? (viewX + _referencePoint.X) / size.Width : 0;
            documentY = size.Height != 0 ? (viewY + _referencePoint.Y) / size.Height : 0;
        }

        /// <summary>
        /// Nothing to clear: positions are computed from the page size, scale and reference
        /// point at each call.
        /// </summary>
        public void Reset() { }
    }
}
