/*
 * Hosts a PDF rendered by a platform INativeHandler and mirrors its state into bindable
 * properties. Gesture and document callbacks arrive through the Notify methods, which track move
 * and zoom phases, raise the matching events and call NotifyPositionChange to re-read reference
 * point, visible bounds, scale and size from the handler. Binding-driven changes flow the other
 * way: Source loads into the handler, and ZoomScale, CurrentReferencePoint and
 * ReferencePointToMoveTo move or scale it. CanUpdateProperties gates the ZoomScale path while
 * state is read back, and one shared CancellationTokenSource covers loads started by Source or
 * Handler changes. Most members use Handler without a null check, so it must be assigned first.
 */
namespace SolbeRia.XForms.PdfViewer
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public partial interface IDocumentView
    {
        /// <summary>
        /// When set, this replaces the proportional mapping in TransformPosition and
        /// TransformReversePosition, and it is reset on position changes, document load and render,
        /// and every size allocation.
        /// </summary>
        IDocumentPositionTransformer Transformer { get; set; }

        event EventHandler ZoomChanged;

        event EventHandler Moved;

        /// <summary>
        /// Carries the vx and vy pair passed to NotifyMoveTried, packed into a Point.
        /// </summary>
        event EventHandler<PointEventArgs> MoveTried;
        event EventHandler TouchUp;

        /// <summary>
        /// Entry points through which gesture and document state reach the view; the DocumentView
        /// implementations turn each call into the matching event and, for position-related ones, a
        /// state refresh.
        /// </summary>
        void NotifyPositionChange();
        void NotifyZoomStart();
        void NotifyZoomStop();
        void NotifyZoomChanged();
        void NotifyMoveStart();
        void NotifyMoveStop();
        void NotifyMoved();
        void NotifyDocumentLoaded();
        void NotifyMoveTried(int vx, int vy);
        void NotifyDocumentRendered();
        void NotifySingleTapped(float x, float y);
        void NotifyLongTapped(float x, float y);
        void NotifyDocumentSourceChanged();
        void NotifyTouchUp();
    }

    public class DocumentView : ContentView, IDocumentView
    {

        /// <summary>
        /// Duration in milliseconds of the ReferencePointToMoveTo animation; at the 16 ms rate used
        /// there, 100 ms gives about six frames.
        /// </summary>
        protected static readonly uint ReferencePointToMoveChangedAnimation = 100;


        public event EventHandler PositionsChanged;
        public event EventHandler ZoomStarted;
        public event EventHandler ZoomStopped;
        public event EventHandler ZoomChanged;

        public event EventHandler MoveStarted;
        public event EventHandler MoveStopped;
        public event EventHandler Moved;

        public event EventHandler DocumentLoaded;

        public event EventHandler DocumentSourceChanged;

        public event EventHandler DocumentRendered;

        public event EventHandler<PointEventArgs> SingleTapped;

        public event EventHandler<PointEventArgs> LongTapped;

        public event EventHandler<PointEventArgs> MoveTried;

        public event EventHandler TouchUp;

        /// <summary>
        /// CanUpdateProperties is false while ComputePdfVisualState writes ZoomScale, so
        /// OnZoomScaleChanged does not push the scale just read back into the handler. The call
        /// always ends with CanUpdateProperties true, whatever it was beforehand.
        /// </summary>
        public void NotifyPositionChange()
        {
            CanUpdateProperties = false;
            Transformer?.Reset();
            ComputePdfVisualState();
            PositionsChanged?.Invoke(this, new EventArgs());
            CanUpdateProperties = true;
        }

        /// <summary>
        /// Baseline captured when a gesture starts or stops; NotifyZoomChanged compares the
        /// handler's live point and scale against it to decide whether a pinch actually zoomed,
        /// panned or both.
        /// </summary>
        private Point _startMovePoint;
        private float _startZoom;
        private bool _moveStarted = false;
        private bool _zoomStarted = false;

        /// <summary>
        /// Only records the baseline and blocks ZoomScale forwarding; ZoomStarted is held back
        /// until NotifyZoomChanged sees the scale differ.
        /// </summary>
        public void NotifyZoomStart()
        {
            _startMovePoint = Handler.GetCurrentReferencePoint();
            _startZoom = Handler.GetPDFScale();
            CanUpdateProperties = false;
        }
        /// <summary>
        /// Clears both phase flags, refreshes state, then raises ZoomStopped and MoveStopped
        /// together, whether or not a move was detected. The baseline is captured again afterwards
        /// so the next gesture compares against the final position.
        /// </summary>
        public void NotifyZoomStop()
        {
            _moveStarted = false;
            _zoomStarted = false;
            CanUpdateProperties = true;
            NotifyPositionChange();
            ZoomStopped?.Invoke(this, new EventArgs());
            MoveStopped?.Invoke(this, new EventArgs());
            _startMovePoint = Handler.GetCurrentReferencePoint();
            _startZoom = Handler.GetPDFScale();
        }
        /// <summary>
        /// Example: baseline scale 1.0 and live scale 1.5 raise ZoomStarted once, then ZoomChanged
        /// on this and every later call until NotifyZoomStop. A reference point that moved by any
        /// positive distance likewise raises MoveStarted once and then Moved. If neither scale nor
        /// point has changed, no event is raised and state is not refreshed.
        /// </summary>
        public void NotifyZoomChanged()
        {
            if (!_zoomStarted && _startZoom != Handler.GetPDFScale())
            {
                _zoomStarted = true;
                ZoomStarted?.Invoke(this, new EventArgs());
            }

            if (!_moveStarted && _startMovePoint.Distance(Handler.GetCurrentReferencePoint()) > 0)
            {
                _moveStarted = true;
                MoveStarted?.Invoke(this, new EventArgs());
            }

            if (_moveStarted)
            {
                Moved?.Invoke(this, new EventArgs());
            }
            if (_zoomStarted)
            {
                ZoomChanged?.Invoke(this, new EventArgs());
            }

            if (_moveStarted || _zoomStarted)
            {
                NotifyPositionChange();
            }
        }

        /// <summary>
        /// Starts a move phase immediately, unlike NotifyZoomStart, and captures the point later
        /// compared by NotifyZoomChanged.
        /// </summary>
        public void NotifyMoveStart()
        {
            _startMovePoint = Handler.GetCurrentReferencePoint();
            CanUpdateProperties = false;
            _moveStarted = true;
            MoveStarted?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Ends the phase, refreshes state (which re-enables CanUpdateProperties), raises
        /// MoveStopped, then rebases the start point for the next gesture.
        /// </summary>
        public void NotifyMoveStop()
        {
            _moveStarted = false;
            NotifyPositionChange();
            MoveStopped?.Invoke(this, new EventArgs());
            CanUpdateProperties = true;
            _startMovePoint = Handler.GetCurrentReferencePoint();
        }
        /// <summary>
        /// A move reported without a prior start begins one first, so MoveStarted always precedes
        /// the first Moved of a phase.
        /// </summary>
        public void NotifyMoved()
        {
            
            if (!_moveStarted)
            {
                NotifyMoveStart();
            }
            Moved?.Invoke(this, new EventArgs());
            NotifyPositionChange();
        }

        /// <summary>
        /// Raising the change for PDFInfosExporter makes bindings read the exporter again after a
        /// load. Setting CanUpdateProperties here matters because it starts false, so ZoomScale
        /// changes are ignored until a load or a position refresh completes.
        /// </summary>
        public void NotifyDocumentLoaded()
        {
            Transformer?.Reset();
            DocumentLoaded?.Invoke(this, new EventArgs());
            OnPropertyChanged(nameof(PDFInfosExporter));
            CanUpdateProperties = true;
        }

        /// <summary>
        /// The integer pair is converted to a Point with double coordinates.
        /// </summary>
        public void NotifyMoveTried(int vx, int vy)
        {
            MoveTried?.Invoke(this, new PointEventArgs(new Point(vx, vy)));
        }

        public void NotifyDocumentRendered()
        {
            Transformer?.Reset();
            DocumentRendered?.Invoke(this, new EventArgs());
        }

        public void NotifySingleTapped(float x, float y)
        {
            SingleTapped?.Invoke(this, new PointEventArgs(new Point(x, y)));
        }

        public void NotifyLongTapped(float x, float y)
        {
            LongTapped?.Invoke(this, new PointEventArgs(new Point(x, y)));
        }

        /// <summary>
        /// Also reached at the end of SourceHasChanged when Source becomes null, so state is read
        /// from a handler with nothing loaded.
        /// </summary>
        public void NotifyDocumentSourceChanged()
        {
            ComputePdfVisualState();
            DocumentSourceChanged?.Invoke(this, new EventArgs());
        }

        public void NotifyTouchUp()
        {
            TouchUp?.Invoke(this, null);
        }

        /// <summary>
        /// The instance built in the constructor flows out through a OneWayToSource binding, so a
        /// bound view model receives the exporter object.
        /// </summary>
        public PdfInfosExporter PDFInfosExporter
        {
            get { return (PdfInfosExporter)GetValue(PDFInfosExporterProperty); }
            set { SetValue(PDFInfosExporterProperty, value); }
        }

        public Size DocumentSize
        {
            get { return (Size)GetValue(DocumentSizeProperty); }
            set { SetValue(DocumentSizeProperty, value); }
        }

        /// <summary>
        /// Defaults to false; it is true only outside NotifyZoomStart to NotifyZoomStop,
        /// NotifyMoveStart to NotifyMoveStop, and the body of NotifyPositionChange.
        /// </summary>
        public bool CanUpdateProperties { get; private set; }

        public IDocumentPositionTransformer Transformer { get; set; }

        protected INativeHandler _handler;

        /// <summary>
        /// Only the class reads the handler; assigning it triggers OnHandlerChange, which unloads
        /// from the previous handler and loads the current Source into the new one.
        /// </summary>
        public INativeHandler Handler
        {
            private get
            {
                return _handler;
            }

            set
            {
                var last = _handler;
                _handler = value;
                OnHandlerChange(last, value);
            }
        }

        /// <summary>
        /// Two-way; each new stream starts SourceHasChanged, which unloads and reloads through the
        /// handler.
        /// </summary>
        public static readonly BindableProperty SourceProperty =
        BindableProperty.Create(nameof(Source), typeof(Stream), typeof(DocumentView), default(Stream), BindingMode.TwoWay, null, SourceHasChanged);

        /// <summary>
        /// Written both by bindings and by the view itself in ComputePdfVisualState and the
        /// Translate methods; either way OnCurrentReferencePointChanged may forward it to the
        /// handler.
        /// </summary>
        public static readonly BindableProperty CurrentReferencePointProperty =
        BindableProperty.Create(nameof(CurrentReferencePoint), typeof(Point), typeof(DocumentView), Point.Zero, BindingMode.OneWay, null, OnCurrentReferencePointChanged);

        /// <summary>
        /// Computed by ComputeVisiblePDFBounds and only pushed out to the binding source.
        /// </summary>
        public static readonly BindableProperty VisiblePDFBoundsProperty =
        BindableProperty.Create(nameof(VisiblePDFBounds), typeof(Rectangle), typeof(DocumentView), Rectangle.Zero, BindingMode.OneWayToSource);

        /// <summary>
        /// NaN until ComputeZoomScale first reads the handler's scale.
        /// </summary>
        public static readonly BindableProperty ZoomScaleProperty =
        BindableProperty.Create(nameof(ZoomScale), typeof(float), typeof(DocumentView), float.NaN, BindingMode.OneWay, null, OnZoomScaleChanged);

        /// <summary>
        /// Target point for an animated move; OnReferencePointToMoveToChanged interpolates from the
        /// current reference point over ReferencePointToMoveChangedAnimation milliseconds.
        /// </summary>
        public static readonly BindableProperty ReferencePointToMoveToProperty =
        BindableProperty.Create(nameof(ReferencePointToMoveTo), typeof(Point), typeof(DocumentView), Point.Zero, BindingMode.TwoWay, null, OnReferencePointToMoveToChanged);

        public static readonly BindableProperty PDFInfosExporterProperty =
     BindableProperty.Create(nameof(PDFInfosExporter), typeof(PdfInfosExporter), typeof(DocumentView), default(PdfInfosExporter), BindingMode.OneWayToSource);

        /// <summary>
        /// Pushed out after each refresh from the handler's current PDF size.
        /// </summary>
        public static readonly BindableProperty CurrentPDFSizeProperty =
    BindableProperty.Create(nameof(CurrentPDFSize), typeof(Size), typeof(DocumentView), Size.Zero, BindingMode.OneWayToSource);

        public static readonly BindableProperty DocumentSizeProperty =
    BindableProperty.Create(nameof(DocumentSize), typeof(Size), typeof(DocumentView), null, BindingMode.TwoWay);

        public static BindableProperty CurrentPageProperty =
    BindableProperty.Create(nameof(CurrentPage), typeof(int), typeof(DocumentView), 0, BindingMode.TwoWay);

        public static BindableProperty PageCountProperty =
    BindableProperty.Create(nameof(PageCount), typeof(int), typeof(DocumentView), 0, BindingMode.TwoWay);

        /// <summary>
        /// Set only from LoadDocAsync results, and pushed to the binding source.
        /// </summary>
        public static BindableProperty LastErrorProperty =
            BindableProperty.Create(nameof(LastError), typeof(ErrorType), typeof(DocumentView), ErrorType.OK, BindingMode.OneWayToSource);

        /// <summary>
        /// One child animation is built per axis that differs, and each tick reads the handler's
        /// other coordinate, so both axes advance together. Example: from (0, 0) to (100, 50) with
        /// linear easing, the midpoint tick sets (50, 25). Start values come from the bound
        /// CurrentReferencePoint, not the handler's live point. When neither axis differs, an empty
        /// parent animation is still committed.
        /// </summary>
        private static async void OnReferencePointToMoveToChanged(BindableObject bindable, object oldValue, object newValue)
        {
            DocumentView docView = bindable as DocumentView;
            if (docView != null && newValue is Point newPt)
            {
                Animation animationX = null;
                Animation animationY = null;

                if (newPt.X != docView.CurrentReferencePoint.X)
                {
                    animationX = new Animation((v) =>
                    {
                        docView.Handler.SetCurrentReferencePoint(new Point(v, docView.Handler.GetCurrentReferencePoint().Y));
                    }, docView.CurrentReferencePoint.X, newPt.X, Easing.Linear);
                }
                if (newPt.Y != docView.CurrentReferencePoint.Y)
                {
                    animationY = new Animation((v) =>
                    {
                        docView.Handler.SetCurrentReferencePoint(new Point(docView.Handler.GetCurrentReferencePoint().X, v));
                    }, docView.CurrentReferencePoint.Y, newPt.Y, Easing.Linear);
                }

                var animation = new Animation();
                if (animationX != null)
                {
                    animation.Add(0, 1, animationX);
                }
                if (animationY != null)
                {
                    animation.Add(0, 1, animationY);
                }
                animation.Commit(docView, "pdf", 16, ReferencePointToMoveChangedAnimation, Easing.Linear);

                await Task.Delay((int)ReferencePointToMoveChangedAnimation);
            }
        }
        /// <summary>
        /// ZoomScale changes reach the handler only while CanUpdateProperties is true; the
        /// null-conditional call skips them before a handler is assigned.
        /// </summary>
        private static void OnZoomScaleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            DocumentView docView = bindable as DocumentView;
            if (docView != null && docView.CanUpdateProperties)
            {

                docView.Handler?.SetPDFScale((float)newValue);
            }
        }

        /// <summary>
        /// Changes are forwarded only when a coordinate differs after rounding to two decimals.
        /// Example: 10.123 to 10.124 both round to 10.12 and are not sent, while 10.12 to 10.13 is.
        /// Handler is used here without a null check.
        /// </summary>
        private static void OnCurrentReferencePointChanged(BindableObject bindable, object oldValue, object newValue)
        {
            DocumentView docView = bindable as DocumentView;
            if (docView != null && newValue is Point newPt)
            {
                if (oldValue is Point oldPt)
                {
                    if (Math.Round(oldPt.X, 2) != Math.Round(newPt.X, 2) || Math.Round(oldPt.Y, 2) != Math.Round(newPt.Y, 2))
                    {
                        docView.Handler.SetCurrentReferencePoint(newPt);
                    }
                }
            }
        }

        /// <summary>
        /// Same-reference assignments are ignored. With no handler nothing loads yet;
        /// OnHandlerChange loads the Source once a handler is assigned.
        /// </summary>
        private static async void SourceHasChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is DocumentView) || oldValue == newValue)
            {
                return;
            }

            DocumentView docView = bindable as DocumentView;

            if (docView.Handler == null)
            {
                return;
            }

            // Cancelling the earlier source aborts its in-flight load and tells an earlier call,
            // still awaiting unload, to stop before loading.
            if (docView._tokenSource != null)
            {
                docView._tokenSource.Cancel();
                docView._tokenSource.Dispose();
            }

            docView._tokenSource = new CancellationTokenSource();
            CancellationToken token = docView._tokenSource.Token;

            // Unloading happens first even when the new value is null, so setting Source to null
            // just clears the document.
            await docView.Handler.UnloadDocAsync();

            // A newer Source or Handler change has replaced the token, so this call stops without
            // loading or notifying.
            if (token.IsCancellationRequested)
            {
                return;
            }

            if (newValue != null)
            {
                Stream stream = newValue as Stream;
                if (stream != null)
                {
                    docView.LastError = await docView.Handler.LoadDocAsync(stream, token);
                }
            }

            docView.NotifyDocumentSourceChanged();
        }

        /// <summary>
        /// Shared by SourceHasChanged and OnHandlerChange, so either one cancels a load the other
        /// started.
        /// </summary>
        protected CancellationTokenSource _tokenSource;

        public int CurrentPage
        {
            get { return (int)GetValue(CurrentPageProperty); }
            set { SetValue(CurrentPageProperty, value); }
        }

        public int PageCount
        {
            get { return (int)GetValue(PageCountProperty); }
            set { SetValue(PageCountProperty, value); }
        }

        public Stream Source
        {
            get { return (Stream)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public ErrorType LastError
        {
            get { return (ErrorType)GetValue(LastErrorProperty); }
            private set { SetValue(LastErrorProperty, value); }
        }

        public Point CurrentReferencePoint
        {
            get { return (Point)GetValue(CurrentReferencePointProperty); }
            set { SetValue(CurrentReferencePointProperty, value); }
        }

        public Point ReferencePointToMoveTo
        {
            get { return (Point)GetValue(ReferencePointToMoveToProperty); }
            set { SetValue(ReferencePointToMoveToProperty, value); }
        }

        public float ZoomScale
        {
            get { return (float)GetValue(ZoomScaleProperty); }
            set { SetValue(ZoomScaleProperty, value); }
        }

        public Rectangle VisiblePDFBounds
        {
            get { return (Rectangle)GetValue(VisiblePDFBoundsProperty); }
            set { SetValue(VisiblePDFBoundsProperty, value); }
        }

        public Size CurrentPDFSize
        {
            get { return (Size)GetValue(CurrentPDFSizeProperty); }
            set { SetValue(CurrentPDFSizeProperty, value); }
        }

        /// <summary>
        /// The exporter gets getter delegates rather than values, so each read reflects the view's
        /// current properties.
        /// </summary>
        public DocumentView()
        {
            this.BackgroundColor = Color.FromHex("#b2b2b2");

            PDFInfosExporter = new PdfInfosExporter(
                () => VisiblePDFBounds,
                () => ZoomScale,
                () => CurrentReferencePoint,
                () => CurrentPDFSize,
                () => DocumentSize);
        }

        /// <summary>
        /// Uses the same cancel-and-replace pattern as SourceHasChanged, so a Source change that
        /// arrives during this unload wins. Unlike SourceHasChanged, it does not raise
        /// DocumentSourceChanged after loading.
        /// </summary>
        private async void OnHandlerChange(INativeHandler oldValue, INativeHandler newValue)
        {
            if (_tokenSource != null)
            {
                _tokenSource.Cancel();
                _tokenSource.Dispose();
            }

            _tokenSource = new CancellationTokenSource();
            CancellationToken token = _tokenSource.Token;

            if (oldValue != null)
            {
                await oldValue.UnloadDocAsync();
            }

            if (Source != null && newValue != null)
            {
                LastError = await newValue.LoadDocAsync(this.Source, token);
            }
        }

        private void ComputeZoomScale()
        {
            ZoomScale = Handler.GetPDFScale();
        }

        private void ComputeCurrentPdfSize()
        {
            CurrentPDFSize = Handler.GetPDFCurrentSize();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            Transformer?.Reset();
        }

        /// <summary>
        /// The reference point must be written first because ComputeVisiblePDFBounds reads
        /// CurrentReferencePoint. Writing it also runs OnCurrentReferencePointChanged, which sends
        /// the point back to the handler only when it moved by at least a hundredth.
        /// </summary>
        public void ComputePdfVisualState()
        {
            CurrentReferencePoint = Handler.GetCurrentReferencePoint();
            ComputeVisiblePDFBounds();
            ComputeZoomScale();
            ComputeCurrentPdfSize();
        }

        public void SetIsMoveEnabled(bool isEnabled)
        {
            Handler.SetIsMoveEnabled(isEnabled);
        }

        /// <summary>
        /// Visible part of the document, taking the reference point as the document position at the
        /// view's top left. Example with a 1000 wide document, a 400 wide view and X = 50: width
        /// becomes 950, diff is 400 - 950 = -550, so the visible width is 400, starting at x = 50.
        /// </summary>
        public void ComputeVisiblePDFBounds()
        {
            // Negative reference coordinates clamp the origin to 0 and leave the full document
            // width or height.
            double x = CurrentReferencePoint.X > 0 ? CurrentReferencePoint.X : 0;
            double y = CurrentReferencePoint.Y > 0 ? CurrentReferencePoint.Y : 0;

            Size size = Handler.GetPDFCurrentSize();
            float scale = Handler.GetPDFScale();

            double width = size.Width;
            double height = size.Height;

            if (CurrentReferencePoint.X > 0)
            {
                width = width - CurrentReferencePoint.X;
            }

            if (CurrentReferencePoint.Y > 0)
            {
                height = height - CurrentReferencePoint.Y;
            }

            double diff = this.Width - (size.Width - CurrentReferencePoint.X);

            if (diff < 0)
            {
                width = width - Math.Abs(diff);
            }

            // Vertical example: document 800 high, view 600 high, Y = 0 gives height 800, diff 600
            // - 800 = -200, so the visible height is 600.
            diff = this.Height - (size.Height - CurrentReferencePoint.Y);

            if (diff < 0)
            {
                height = height - Math.Abs(diff);
            }

            Rectangle rect = new Rectangle() { X = x, Y = y, Width = width, Height = height };

            this.VisiblePDFBounds = rect;
        }

        /// <summary>
        /// Values within [-1, 1] are fractions of the page size divided by scale; anything else is
        /// an absolute offset. Example: page width 1000 at scale 2, vx 0.5 gives 250 and vx 1 gives
        /// 500, while vx 2 moves by just 2.
        /// </summary>
        public void TranslateXYView(double vx, double vy)
        {
            double valX = vx;
            double valY = vy;

            Size pageSize = this.Handler.GetPDFCurrentSize();

            if (vx >= -1 && vx <= 1)
            {
                valX = pageSize.Width * vx / this.Handler.GetPDFScale();
            }
            if (vy >= -1 && vy <= 1)
            {
                valY = pageSize.Height * vy / this.Handler.GetPDFScale();
            }

            this.CurrentReferencePoint = new Point(this.CurrentReferencePoint.X + valX, this.CurrentReferencePoint.Y + valY);
        }

        /// <summary>
        /// Fractional values use the smaller of the height-based and width-based offsets. Example:
        /// page 600 x 800 at scale 1, vy 0.5 gives 400 and 300, so 300; vy -0.5 gives -400 and
        /// -300, so -400, the larger magnitude.
        /// </summary>
        public void TranslateYView(double vy)
        {
            Size pageSize = this.Handler.GetPDFCurrentSize();

            double valY = vy;

            if (vy >= -1 && vy <= 1)
            {
                double heightOffset = pageSize.Height * vy / this.Handler.GetPDFScale();
                double widthOffset = pageSize.Width * vy / this.Handler.GetPDFScale();
                valY = Math.Min(heightOffset, widthOffset);
            }

            this.CurrentReferencePoint = new Point(this.CurrentReferencePoint.X, this.CurrentReferencePoint.Y + valY);
        }

        /// <summary>
        /// Mirrors TranslateYView: a fractional vx takes the smaller of the width-based and
        /// height-based offsets.
        /// </summary>
        public void TranslateXView(double vx)
        {
            Size pageSize = this.Handler.GetPDFCurrentSize();
            double valX = vx;

            if (vx >= -1 && vx <= 1)
            {
                double widthOffset = pageSize.Width * vx / this.Handler.GetPDFScale();
                double heightOffset = pageSize.Height * vx / this.Handler.GetPDFScale();

                valX = Math.Min(widthOffset, heightOffset);
            }

            this.CurrentReferencePoint = new Point(this.CurrentReferencePoint.X + valX, this.CurrentReferencePoint.Y);
        }

        /// <summary>
        /// Without a transformer, document coordinates are fractions of the view size. Example:
        /// (0.5, 0.25) in a 400 x 800 view maps to (200, 200).
        /// </summary>
        public void TransformPosition(double documentX, double documentY, out double viewX, out double viewY)
        {
            if (Transformer != null)
            {
                Transformer.Transform(documentX, documentY, out viewX, out viewY);
            }
            else
            {
                viewX = documentX * this.Width;
                viewY = documentY * this.Height;
            }
        }

        /// <summary>
        /// Before layout the view's Width and Height are not positive, so the fallback returns (0,
        /// 0) rather than dividing by them.
        /// </summary>
        public void TransformReversePosition(double viewX, double viewY, out double documentX, out double documentY)
        {
            if (Transformer != null)
            {
                Transformer.TransformReverse(viewX, viewY, out documentX, out documentY);
            }
            else
            {
                if (this.Width > 0 && this.Height > 0)
                {
                    documentX = viewX / this.Width;
                    documentY = viewY / this.Height;
                }
                else
                {
                    documentX = 0;
                    documentY = 0;
                }
            }
        }
    }
}
