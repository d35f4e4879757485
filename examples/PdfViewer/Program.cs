// The host's part for the PDF viewer: lays out a LayeredPdfView with two layers, hands its
// DocumentView the stand-in renderer as a platform renderer would, and loads the PDF named first.
using System;
using System.IO;
using SolbeRia.XForms.PdfViewer;
using SolbeRia.XForms.PdfViewer.Layers;
using Stubs.FormsPlatform;
using Stubs.PdfRenderer;
using Xamarin.Forms;

// Platform services go in before any view is created, and IDocumentSizeGetter resolves to the stub
// renderer through DependencyService.
StubPlatformServices.Init();
DependencyService.Register<IDocumentSizeGetter, StubPdfRenderer>();

var view = new LayeredPdfView();
var canvasLayer = new CanvasPdfContentLayer();
var scalableLayer = new ScalablePdfContentLayer();
view.Layers.Add(canvasLayer);
view.Layers.Add(scalableLayer);
// The platform is enabled before Layout, which then gives the view its 400 by 600 bounds.
StubPlatformServices.EnablePlatform(view);
view.Layout(new Rectangle(0, 0, 400, 600));

var documentView = view.FindByName<DocumentView>("pdfView");
// One stub renderer serves as both the Transformer and the Handler of the named document view.
var renderer = new StubPdfRenderer(documentView);
documentView.Transformer = renderer;
documentView.Handler = renderer;

// The same stream is read for the page size and then given as Source, and it stays open until the
// program ends.
using var file = File.OpenRead(args[0]);
Size pageSize = await DocumentHelper.GetDocumentSizeFromStreamAsync(file);
Console.WriteLine($"page size: {pageSize.Width} x {pageSize.Height}");

view.Source = file;
// A fixed half second lets the load run before LastError and PageCount are read.
await System.Threading.Tasks.Task.Delay(500);
Console.WriteLine($"load: {documentView.LastError}, pages: {documentView.PageCount}");

PdfInfosExporter exporter = documentView.PDFInfosExporter;
Console.WriteLine($"visible bounds: {exporter.GetCurrentVisiblePdfBounds()}");
Console.WriteLine($"layers shown: {view.ShowLayers}, children: {((AbsoluteLayout)view.Content).Children.Count}");

documentView.ZoomScale = 2;
Console.WriteLine($"zoom: {exporter.GetCurrentZoomScale()}, pdf size: {exporter.GetCurrentPdfSize()}");

documentView.TranslateXYView(0.25, 0);
Console.WriteLine($"reference point after moving a quarter page: {exporter.GetCurrentReferencePoint()}");
Console.WriteLine($"scalable layer: scale {scalableLayer.Scale}, translation {scalableLayer.TranslationX}, {scalableLayer.TranslationY}");

// The handler is attached before the stub renderer's tap at (100, 200), so that tap's point is
// printed.
view.SingleTapped += (s, e) => Console.WriteLine($"tap in document: {e.Point}");
renderer.Tap(100, 200);
