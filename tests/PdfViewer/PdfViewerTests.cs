/*
 * Tests the layered PDF viewer against a stub renderer and stub platform services. Each test
 * builds a Host. The Host wraps a LayeredPdfView holding two content layers, finds its inner
 * DocumentView, and installs a StubPdfRenderer as both position transformer and gesture handler.
 * Gestures and animation ticks are then simulated on the stub and on the stub ticker, and the test
 * reads positions, zoom, errors, events and layer state back. The view has bounds only after
 * LayOut, so tests that read positions call LayOut before LoadAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using PdfSharpCore.Pdf;
using SolbeRia.XForms.PdfViewer;
using SolbeRia.XForms.PdfViewer.Layers;
using Stubs.FormsPlatform;
using Stubs.PdfRenderer;
using Xamarin.Forms;
using Xunit;

namespace Tests.PdfViewer
{
    public class PdfViewerTests
    {
        public PdfViewerTests()
        {
            // Stub platform services must be in place before any Forms view is built.
            StubPlatformServices.Init();
        }

        /// <summary>
        /// Builds a one-page PDF of the given size in points and rewinds the stream so the reader
        /// starts at its first byte.
        /// </summary>
        internal static MemoryStream MakePdf(double width = 600, double height = 800)
        {
            var document = new PdfDocument();
            PdfPage page = document.AddPage();
            page.Width = width;
            page.Height = height;
            var stream = new MemoryStream();
            document.Save(stream, false);
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// A PDF stream whose reads wait for the gate, so a second load starts while it loads.
        /// </summary>
        private class HeldStream : MemoryStream
        {
            /// <summary>
            /// The gate starts unset, so every read blocks until the test sets it.
            /// </summary>
            public readonly System.Threading.ManualResetEventSlim Gate = new System.Threading.ManualResetEventSlim();

            public HeldStream(MemoryStream pdf) : base(pdf.ToArray()) { }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // Once set, the gate stays set, and later reads pass straight through.
                Gate.Wait();
                return base.Read(buffer, offset, count);
            }
        }

        private class Host
        {
            public LayeredPdfView View = new LayeredPdfView();
            public CanvasPdfContentLayer CanvasLayer = new CanvasPdfContentLayer();
            /// <summary>
            /// DisplayOnMove false makes this the layer that hides during a move, while the canvas
            /// layer stays visible.
            /// </summary>
            public ScalablePdfContentLayer HidableLayer = new ScalablePdfContentLayer { DisplayOnMove = false };
            public DocumentView Document;
            public StubPdfRenderer Renderer;

            public Host()
            {
                View.Layers.Add(CanvasLayer);
                View.Layers.Add(HidableLayer);
                // The stub is wired in as both transformer and handler, so it can both drive the
                // document and observe it.
                Document = View.FindByName<DocumentView>("pdfView");
                Renderer = new StubPdfRenderer(Document);
                Document.Transformer = Renderer;
                Document.Handler = Renderer;
            }

            public void LayOut()
            {
                StubPlatformServices.EnablePlatform(View);
                // This gives the view its 400 by 600 bounds. Before that, positions and layers
                // cannot be worked out.
                View.Layout(new Rectangle(0, 0, 400, 600));
            }

            public async Task LoadAsync(Stream stream)
            {
                // RunContinuationsAsynchronously keeps the awaiting test from running inside the
                // event handler. The 5-second delay makes a missing event fail the assertion
                // instead of hanging.
                var changed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                Document.DocumentSourceChanged += (s, e) => changed.TrySetResult(true);
                View.Source = stream;
                Assert.Same(changed.Task, await Task.WhenAny(changed.Task, Task.Delay(5000)));
            }

            /// <summary>
            /// The AbsoluteLayout holds the document alone, or the document plus the layers once
            /// they are shown.
            /// </summary>
            public int LayoutChildren => ((AbsoluteLayout)View.Content).Children.Count;
        }

        [Fact]
        public async Task LoadingAPdfSetsPositionStateAndTheExporter()
        {
            var host = new Host();
            host.LayOut();
            await host.LoadAsync(MakePdf());

            Assert.Equal(ErrorType.OK, host.Document.LastError);
            PdfInfosExporter exporter = host.Document.PDFInfosExporter;
            Assert.Equal(new Size(600, 800), exporter.GetCurrentPdfSize());
            Assert.Equal(1f, exporter.GetCurrentZoomScale());
            Assert.Equal(new Rectangle(0, 0, 400, 600), exporter.GetCurrentVisiblePdfBounds());
            // 300/600 = 0.5 across and 200/800 = 0.25 down: at zoom 1, positions are fractions of
            // the page.
            Assert.Equal(new Point(0.5, 0.25), exporter.TransformToDocumentPosition(300, 200));

            // Dragged into the page, then past its left edge: the view shows what lies from the reference point on.
            host.Renderer.Drag(-120, -40);
            Assert.Equal(new Rectangle(120, 40, 400, 600), exporter.GetCurrentVisiblePdfBounds());
            // The second drag moves the reference point from x 120 to 120 - 170 = -50. The visible
            // bounds clip at the page edge, to x 0 and width 400 - 50 = 350.
            host.Renderer.Drag(170, 0);
            Assert.Equal(new Rectangle(0, 40, 350, 600), exporter.GetCurrentVisiblePdfBounds());
        }

        [Fact]
        public async Task LastErrorTellsAPdfANonPdfAndACancelledLoad()
        {
            var host = new Host();
            // Four bytes that are not a PDF set INVALID_FORMAT.
            await host.LoadAsync(new MemoryStream(new byte[] { 1, 2, 3, 4 }));
            Assert.Equal(ErrorType.INVALID_FORMAT, host.Document.LastError);

            var errors = new List<ErrorType>();
            host.Document.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(DocumentView.LastError))
                {
                    errors.Add(host.Document.LastError);
                }
            };
            var secondLoad = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            int changes = 0;
            host.Document.DocumentSourceChanged += (s, e) => { if (++changes == 2) secondLoad.TrySetResult(true); };
            // The first load blocks on the gate, and the second source is set while it waits. Only
            // then is the gate opened, so the first load ends cancelled and the second succeeds.
            // The test waits for the second DocumentSourceChanged.
            var held = new HeldStream(MakePdf());
            host.View.Source = held;
            host.View.Source = MakePdf();
            held.Gate.Set();
            Assert.Same(secondLoad.Task, await Task.WhenAny(secondLoad.Task, Task.Delay(5000)));

            Assert.Contains(ErrorType.CANCELLED, errors);
            Assert.Contains(ErrorType.OK, errors);
        }

        [Fact]
        public async Task ZoomStartsOnlyOnceTheScaleChangesAndZoomScaleReachesTheHandler()
        {
            var host = new Host();
            host.LayOut();
            await host.LoadAsync(MakePdf());
            int started = 0, stopped = 0;
            host.Document.ZoomStarted += (s, e) => started++;
            host.Document.ZoomStopped += (s, e) => stopped++;

            // A pinch that leaves the scale at 1 raises only ZoomStopped.
            host.Renderer.Pinch(1);
            Assert.Equal((0, 1), (started, stopped));

            // Setting ZoomScale raises both events, passes the scale to the handler and doubles
            // the page size from 600 by 800 to 1200 by 1600.
            host.Document.ZoomScale = 2;
            Assert.Equal((1, 2), (started, stopped));
            Assert.Equal(2f, host.Renderer.GetPDFScale());
            Assert.Equal(new Size(1200, 1600), host.Document.CurrentPDFSize);
        }

        [Fact]
        public async Task TranslationReachesTheHandlerAndTheAnimatedMoveRuns()
        {
            var host = new Host();
            host.LayOut();
            await host.LoadAsync(MakePdf());

            // Half the page width, 0.5 times 600, puts the reference point at x 300. The
            // document's own CurrentReferencePoint is checked after NotifyPositionChange.
            host.Document.TranslateXYView(0.5, 0);
            Assert.Equal(new Point(300, 0), host.Renderer.GetCurrentReferencePoint());
            host.Document.NotifyPositionChange();
            Assert.Equal(new Point(300, 0), host.Document.CurrentReferencePoint);

            // The move animates from (300,0) to (500,100). After 50 ticker units it is halfway, at
            // (400,50), and 60 more units bring it to the target.
            host.Document.ReferencePointToMoveTo = new Point(500, 100);
            StubPlatformServices.Ticker.Step(50);
            Assert.Equal(new Point(400, 50), host.Renderer.GetCurrentReferencePoint());
            StubPlatformServices.Ticker.Step(60);
            Assert.Equal(new Point(500, 100), host.Renderer.GetCurrentReferencePoint());
        }

        [Fact]
        public void PositionsAreFractionsOfTheViewWithoutATransformer()
        {
            var view = new DocumentView { IsPlatformEnabled = true };
            // Without a layout the view has zero size, so the reverse position comes out as (0,0).
            view.TransformReversePosition(100, 300, out double x, out double y);
            Assert.Equal((0d, 0d), (x, y));

            view.Layout(new Rectangle(0, 0, 400, 600));
            // 0.25 times 400 = 100 and 0.5 times 600 = 300, and the reverse call maps them back.
            view.TransformPosition(0.25, 0.5, out x, out y);
            Assert.Equal((100d, 300d), (x, y));
            view.TransformReversePosition(100, 300, out x, out y);
            Assert.Equal((0.25, 0.5), (x, y));
        }

        [Fact]
        public async Task LayersShowOnceBoundsAreKnownHideWhileMovingAndFollowThePlan()
        {
            var host = new Host();
            await host.LoadAsync(MakePdf());
            // The document is loaded but never laid out, so the layers stay hidden and the layout
            // holds only the document.
            Assert.False(host.View.ShowLayers);
            Assert.Equal(1, host.LayoutChildren);

            host.LayOut();
            host.Document.NotifyPositionChange();
            Assert.True(host.View.ShowLayers);
            // Known bounds plus a position update show both layers, for three children in all.
            Assert.Equal(3, host.LayoutChildren);

            host.Document.NotifyMoveStart();
            // Only the layer with DisplayOnMove false hides while moving.
            Assert.False(host.HidableLayer.IsVisible);
            Assert.True(host.CanvasLayer.IsVisible);
            host.Document.NotifyMoveStop();
            Assert.True(host.HidableLayer.IsVisible);

            host.Renderer.Drag(-120, -40);
            host.Renderer.Pinch(2);
            // A drag of (-120,-40) puts the reference point at (120,40). The layers follow by a
            // negative translation, through the matrix for the canvas layer and through
            // TranslationY for the other. The pinch scales the scalable layer by 2.
            Assert.Equal(new Point(120, 40), host.View.CurrentReferencePoint);
            Assert.Equal(-120f, host.CanvasLayer.Matrix.XTranslation);
            Assert.Equal(-40f, host.HidableLayer.TranslationY);
            Assert.Equal(2, host.HidableLayer.Scale);

            // Setting the point on the view pushes it to the renderer.
            host.View.CurrentReferencePoint = new Point(30, 10);
            Assert.Equal(new Point(30, 10), host.Renderer.GetCurrentReferencePoint());
        }

        [Fact]
        public async Task TapsArriveInDocumentCoordinatesUnlessTapsAreOffAndMovesCanBeBlocked()
        {
            var host = new Host();
            host.LayOut();
            await host.LoadAsync(MakePdf());
            var taps = new List<Point>();
            host.View.SingleTapped += (s, e) => taps.Add(e.Point);
            host.View.LongTapped += (s, e) => taps.Add(e.Point);
            var tries = new List<Point>();
            host.View.MoveTried += (s, e) => tries.Add(e.Point);

            // A single tap at (300,200) arrives as (0.5,0.25) in page fractions.
            host.Renderer.Tap(300, 200);
            host.View.HandleTaps = false;
            // With HandleTaps off, this single tap is dropped, yet the long tap still arrives as
            // (150/600, 400/800) = (0.25,0.5).
            host.Renderer.Tap(300, 200);
            host.Renderer.LongTap(150, 400);
            Assert.Equal(new[] { new Point(0.5, 0.25), new Point(0.25, 0.5) }, taps);

            host.View.HandleTaps = true;
            // With CanMovePlan off, a drag only raises MoveTried with the drag amounts, and the
            // reference point stays at zero.
            host.View.CanMovePlan = false;
            host.Renderer.Drag(10, 20);
            Assert.Equal(new[] { new Point(10, 20) }, tries);
            Assert.Equal(Point.Zero, host.Renderer.GetCurrentReferencePoint());
        }

        [Fact]
        public async Task DocumentHelperReadsThePageSize()
        {
            // The stub is registered as the IDocumentSizeGetter, and the helper must report the
            // page size the PDF was made with.
            DependencyService.Register<IDocumentSizeGetter, StubPdfRenderer>();
            Size size = await DocumentHelper.GetDocumentSizeFromStreamAsync(MakePdf(300, 500));
            Assert.Equal(new Size(300, 500), size);
        }
    }
}
