/*
 * Gives layers read access to viewer state through delegates passed to the constructor. Each
 * getter calls its delegate at the moment it is asked, so the values it returns are current.
 * TransformToDocumentPosition combines the current PDF size and reference point to turn a screen
 * point into a fraction of the PDF size.
 */
using System;
using Xamarin.Forms;

namespace SolbeRia.XForms.PdfViewer
{
    public class PdfInfosExporter
    {
        Func<Rectangle> GetPdfBounds { get; }

        Func<float> GetZoomScale { get; }

        Func<Point> GetReferencePoint { get; }

        Func<Size> GetPdfSize { get; }

        Func<Size> GetDocumentSize { get; }

        public PdfInfosExporter(Func<Rectangle> getPdfBounds, Func<float> getZoomScale, Func<Point> getReferencePoint, Func<Size> getPdfSize, Func<Size> getDocumentSize)
        {
            GetPdfBounds = getPdfBounds;
            GetZoomScale = getZoomScale;
            GetReferencePoint = getReferencePoint;
            GetPdfSize = getPdfSize;
            GetDocumentSize = getDocumentSize;
        }

        public Rectangle GetCurrentVisiblePdfBounds()
        {
            return GetPdfBounds();
        }

        public float GetCurrentZoomScale()
        {
            return GetZoomScale();
        }

        public Point GetCurrentReferencePoint()
        {
            return GetReferencePoint();
        }

        public Size GetCurrentPdfSize()
        {
            return GetPdfSize();
        }

        public Size GetPdfDocumentSize()
        {
            return GetDocumentSize();
        }

        /// <summary>
        /// Example: screen (50, 20), reference point (150, 80) and PDF size 1000 x 400 give ((50 +
        /// 150) / 1000, (20 + 80) / 400) = (0.2, 0.25).
        /// </summary>
        public Point TransformToDocumentPosition(double screenX, double screenY)
        {
            Size pdfSize = GetCurrentPdfSize();
            Point referencePoint = GetCurrentReferencePoint();

            Point result = Point.Zero;
            // A zero width or height returns Point.Zero instead of dividing by zero.
            if (pdfSize.Width != 0 && pdfSize.Height != 0)
            {
                result.X = (screenX + referencePoint.X) / (pdfSize.Width);
                result.Y = (screenY + referencePoint.Y) / (pdfSize.Height);
            }

            return result;
        }
    }
}
