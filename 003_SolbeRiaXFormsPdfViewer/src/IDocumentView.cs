using System;
using Xamarin.Forms;

namespace SolbeRia.XForms.PdfViewer
{
    public partial interface IDocumentView
    {
        /// <summary>
        /// Fires when the document was loaded.
        /// </summary>
        event EventHandler DocumentLoaded;

        /// <summary>
        /// Fires when the whole document, including all pages, has been rendered.
        /// </summary>
        event EventHandler DocumentRendered;

        /// <summary>
        /// Fires when the scrolling of the document has started.
        /// </summary>
        event EventHandler MoveStarted;

        /// <summary>
        /// Fires when the scrolling of the document has stopped.
        /// </summary>
        event EventHandler MoveStopped;

        /// <summary>
        /// Fires when document positions change, so overlays can update.
        /// </summary>
        event EventHandler PositionsChanged;

        /// <summary>
        /// Fires when the zooming of the document has started.
        /// </summary>
        event EventHandler ZoomStarted;

        /// <summary>
        /// Fires when the zooming of the document has stopped.
        /// </summary>
        event EventHandler ZoomStopped;

        /// <summary>
        /// Fires when a single tap has been registered on the document.
        /// </summary>
        event EventHandler<PointEventArgs> SingleTapped;

        /// <summary>
        /// Fires when a long tap has been registered on the document.
        /// </summary>
        event EventHandler<PointEventArgs> LongTapped;

        /// <summary>
        /// Fires when the document source has been changed.
        /// </summary>
        event EventHandler DocumentSourceChanged;

        /// <summary>
        /// The page currently shown.
        /// </summary>
        int CurrentPage { get; set; }

        /// <summary>
        /// Provides the number of pages in the document.
        /// </summary>
        int PageCount { get; set; }

        /// <summary>
        /// Converts a document position to a view position.
        /// </summary>
        void TransformPosition(double documentX, double documentY, out double viewX, out double viewY);

        /// <summary>
        /// Converts a view position back to a document position.
        /// </summary>
        void TransformReversePosition(double viewX, double viewY, out double documentX, out double documentY);
    }
}
