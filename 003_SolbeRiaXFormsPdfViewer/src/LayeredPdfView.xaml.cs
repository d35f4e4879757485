using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace SolbeRia.XForms.PdfViewer
{
	/// <summary>
	/// Component to display a PDF on top of which will display <c>PdfContentLayer</c>s.
	/// The <c>PdfContentLayer</c> will be automatically transformed so that its children can use the PDF coordinates system without worrying about pan or zoom.
	/// The class also handle the hiding and displaying of layers based on the device pan and zoom.
	/// In addition, when the device needs to be moved, the component uses a transformation matrix instead of async PDF rendering.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LayeredPdfView : ContentView
	{
		/// <summary>
		/// Event triggered when the user tapped on screen.
		/// </summary>
		public event EventHandler<PointEventArgs> SingleTapped;

		/// <summary>
		/// Event triggered when the user long tapped on screen.
		/// </summary>
		public event EventHandler<PointEventArgs> LongTapped;

		/// <summary>
		/// Event triggered when the user tried to move the plan without <c>CanMovePlan</c> beeing <c>True</c>
		/// </summary>
		public event EventHandler<PointEventArgs> MoveTried;

		/// <summary>
		/// Event triggered when the user stops touching the screen.
		/// </summary>
		public event EventHandler TouchUp;

		/// <summary>
		/// Event triggered when the document is rendered.
		/// </summary>
		public event EventHandler DocumentRendered;

		/// <summary>
		/// Event triggered when the document is loaded.
		/// </summary>
		public event EventHandler DocumentLoaded;

		#region Bindable Properties
		/// <summary>
		/// Bindable properties the <c>PDFPosition</c>.
		/// </summary>
		public static readonly BindableProperty CurrentReferencePointProperty =
			BindableProperty.Create(
				nameof(CurrentReferencePoint),
				typeof(Point),
				typeof(LayeredPdfView),
				defaultValue: Point.Zero,
				propertyChanged: OnPdfPositionChanged);

		/// <summary>
		/// Connected <c>OnPdfPositionChanged</c> to the <c>CurrentReferencePointProperty</c>.
		/// </summary>
		private static void OnPdfPositionChanged(BindableObject bindable, object oldValue, object newValue)
		{
			// Any change of reference point re-translates the matrix and pushes it to every layer,
			// even during a gesture.
			var pdfView = bindable as LayeredPdfView;
			pdfView?.OnPositionChanged();
		}

		/// <summary>
		/// Bindable properties the <c>PDFPosition</c>.
		/// </summary>
		public static readonly BindableProperty ReferencePointToMoveToProperty =
			BindableProperty.Create(
				nameof(ReferencePointToMoveTo),
				typeof(Point),
				typeof(LayeredPdfView),
				defaultValue: Point.Zero);

		/// <summary>
		/// Bindable property to the stream of the document.
		/// </summary>
		public static readonly BindableProperty SourceProperty =
			BindableProperty.Create(
				nameof(Source),
				typeof(Stream),
				typeof(LayeredPdfView),
				defaultValue: null,
				propertyChanged: OnSourceChanged);

		/// <summary>
		/// Connected <c>OnSourceChanged</c> to the <c>SourceProperty</c>.
		/// </summary>
		private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var pdfView = bindable as LayeredPdfView;
			if (pdfView != null)
			{
				// Every layer is told about a new stream, including a null stream and layers that
				// are not currently attached.
				foreach (PdfContentLayer layer in pdfView.Layers)
				{
					layer.OnSourceChanged();
				}
			}
		}

		/// <summary>
		/// Bindable properties the layers to display on top of this <c>PdfView</c>.
		/// </summary>
		public static readonly BindableProperty LayersProperty = BindableProperty.Create(
			nameof(Layers),
			typeof(ObservableCollection<PdfContentLayer>),
			typeof(LayeredPdfView),
			defaultValue: new ObservableCollection<PdfContentLayer>()
		);

		/// <summary>
		/// Bindable properties the <c>CurrentPDFSize</c>.
		/// </summary>
		public static readonly BindableProperty CurrentPDFSizeProperty = BindableProperty.Create(
			nameof(CurrentPDFSize),
			typeof(Size),
			typeof(LayeredPdfView),
			defaultValue: null);

		/// <summary>
		/// Bindable properties the <c>CurrentPdfBounds</c>.
		/// </summary>
		public static readonly BindableProperty CurrentPdfBoundsProperty = BindableProperty.Create(
			nameof(CurrentPdfBounds),
			typeof(Rectangle),
			typeof(LayeredPdfView),
			defaultValue: Rectangle.Zero,
			propertyChanged: OnPdfBoundsChanged);

		/// <summary>
		/// Connected <c>OnPdfBoundsChanged</c> to the <c>PdfBoundsProperty</c>.
		/// </summary>
		private static void OnPdfBoundsChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var pdfView = bindable as LayeredPdfView;
			if (pdfView != null)
			{
				// Layers are switched on once, the first time the visible bounds have a positive
				// width and height. Bounds that later collapse to zero do not hide them again,
				// because this check only runs while ShowLayers is false.
				if (!pdfView.ShowLayers)
				{
					// A zero-sized rectangle, such as the Rectangle.Zero default before the first
					// render, keeps the layers hidden.
					pdfView.ShowLayers = pdfView.CurrentPdfBounds.Width > 0 && pdfView.CurrentPdfBounds.Height > 0;
				}
			}
		}

		/// <summary>
		/// Bindable properties the <c>PdfInfosExporter</c>.
		/// </summary>
		public static readonly BindableProperty PdfInfosExporterProperty = BindableProperty.Create(
			nameof(PdfInfosExporter),
			typeof(PdfInfosExporter),
			typeof(LayeredPdfView),
			defaultValue: null);

		/// <summary>
		/// The bindable property to know wether the documentView should triggers taps or not.
		/// </summary>
		public static readonly BindableProperty HandleTapsProperty =
			BindableProperty.Create(
				nameof(HandleTaps),
				typeof(bool),
				typeof(LayeredPdfView),
				defaultValue: true);

		/// <summary>
		/// The bindable property to know wether the user can move the plan or not.
		/// </summary>
		public static readonly BindableProperty CanMovePlanProperty =
			BindableProperty.Create(
				nameof(CanMovePlan),
				typeof(bool),
				typeof(LayeredPdfView),
				defaultValue: true,
				propertyChanged: OnCanMovePlanChanged);

		/// <summary>
		/// Define wether the user can move the plan or not.
		/// </summary>
		public bool CanMovePlan
		{
			get => (bool)GetValue(CanMovePlanProperty);
			set => SetValue(CanMovePlanProperty, value);
		}

		/// <summary>
		/// Method called when <c>CanMovePlan</c> is changed.
		/// </summary>
		private static void OnCanMovePlanChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var instance = bindable as LayeredPdfView;
			// The pattern match ignores a value that is not a bool.
			if (instance != null && newValue is bool isEnabled)
			{
				instance.SetIsMoveEnabled(isEnabled);
			}
		}

		/// <summary>
		/// Define the <c>Rectangle</c> representing the part of the PDF to display.
		/// </summary>
		public Rectangle CurrentPdfBounds
		{
			get => (Rectangle)GetValue(CurrentPdfBoundsProperty);
			set => SetValue(CurrentPdfBoundsProperty, value);
		}

		/// <summary>
		/// Define the reference point used as a top left for the view of the PDF. The <c>Desired Point</c> is relative to this reference point.
		/// This point and desired point will be center un matrix computations.
		/// </summary>
		public Point ReferencePointToMoveTo
		{
			get => (Point)GetValue(ReferencePointToMoveToProperty);
			set => SetValue(ReferencePointToMoveToProperty, value);
		}

		/// <summary>
		/// Define the size of current PDF. Used to calculate the viewport.
		/// </summary>
		public Size CurrentPDFSize
		{
			get => (Size)GetValue(CurrentPDFSizeProperty);
			set
			{
				// OnSizeChanged runs only when this setter is used. A change arriving through the
				// binding goes through SetValue alone.
				SetValue(CurrentPDFSizeProperty, value);
				OnSizeChanged();
			}
		}

		private bool _isMoving;

		/// <summary>
		/// This property indicates whether the plan is currently being moved or zoomed.
		/// </summary>
		public bool IsMoving
		{
			get => _isMoving;
			set
			{
				// The property is only notified and the visibility only toggled on a real change.
				// Repeated start events during one gesture do nothing.
				if (value != _isMoving)
				{
					_isMoving = value;
					OnPropertyChanged(nameof(IsMoving));
					HandleVisibilityForIsMovingValueChange();
				}
			}
		}

		private void HandleVisibilityForIsMovingValueChange()
		{
			foreach (var hidableLayer in HidableLayers)
			{
				// HidableLayers is re-evaluated on each call. A layer whose DisplayOnMove changes
				// mid-gesture is only affected at the next IsMoving change.
				hidableLayer.IsVisible = !_isMoving;
			}

			// Hidable layers stay hidden during the gesture. When the gesture ends, position, size
			// and then the layers' matrices are brought up to date, so they reappear aligned with
			// the plan's final pan and zoom.
			if (!_isMoving)
			{
				// The translation and size must be written before UpdateLayersMatrix pushes the
				// matrix. Otherwise the layers would receive stale values.
				UpdateMatrixPosition();
				UpdateMatrixSize();
				UpdateLayersMatrix();
			}
		}

		/// <summary>
		/// Set whether the documentView should triggers taps or not.
		/// </summary>
		public bool HandleTaps
		{
			get => (bool)GetValue(HandleTapsProperty);
			set => SetValue(HandleTapsProperty, value);
		}

		private bool _showLayers;

		/// <summary>
		/// Evaluate if the <c>Layers</c> must be displayed.
		/// </summary>
		public bool ShowLayers
		{
			get => _showLayers;
			private set
			{
				if (value != _showLayers)
				{
					_showLayers = value;
					OnPropertyChanged(nameof(ShowLayers));
					HandleShowLayersChanged();
				}
			}
		}

		/// <summary>
		/// Connected <c>HandleShowLayersChanged</c> to <c>ShowLayers</c>.
		/// </summary>
		private void HandleShowLayersChanged()
		{
			if (ShowLayers)
			{
				InitWithLayers(Layers);
			}
			else
			{
				// Hiding only detaches the layers from the layout. The Layers collection keeps
				// them, so InitWithLayers can add them back.
				foreach (var layer in Layers)
				{
					mainLayout.Children.Remove(layer);
				}
			}
		}

		/// <summary>
		/// Current infos of the PDF.
		/// </summary>
		public PdfInfosExporter PdfInfosExporter
		{
			get => (PdfInfosExporter)GetValue(PdfInfosExporterProperty);
			set => SetValue(PdfInfosExporterProperty, value);
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Current position of the PDF.
		/// </summary>
		public Point CurrentReferencePoint
		{
			get => (Point)GetValue(CurrentReferencePointProperty);
			set => SetValue(CurrentReferencePointProperty, value);
		}

		private float _zoom;

		/// <summary>
		/// Current zoom of the PDF.
		/// </summary>
		public float Zoom
		{
			get => _zoom;
			set
			{
				// Zoom is stored without a change check and always notifies. The matrix picks it
				// up only on the next size update or gesture end.
				_zoom = value;
				OnPropertyChanged(nameof(Zoom));
			}
		}

		/// <summary>
		/// Layers Hided when <see cref="IsMoving"/> is true.
		/// </summary>
		public IEnumerable<PdfContentLayer> HidableLayers => Layers.Where(l => !l.DisplayOnMove);

		/// <summary>
		/// Stream of the document to display.
		/// </summary>
		public Stream Source
		{
			get => (Stream)GetValue(SourceProperty);
			set => SetValue(SourceProperty, value);
		}

		/// <summary>
		/// <c>PdfContentLayer</c> to be displayed above the PDF.
		/// </summary>
		public ObservableCollection<PdfContentLayer> Layers
		{
			get => (ObservableCollection<PdfContentLayer>)GetValue(LayersProperty);
			set => SetValue(LayersProperty, value);
		}
		#endregion

		#region Privates fields
		private bool _isWaitingForNewSize;
		private readonly PlanTransformationMatrix _matrix;
		#endregion

		/// <summary>
		/// Constructor of the PdfView.
		/// </summary>
		public LayeredPdfView()
		{
			_matrix = new PlanTransformationMatrix();
			// The collection is created and hooked before InitializeComponent, so any layer added
			// once the XAML loads is tracked.
			Layers = new ObservableCollection<PdfContentLayer>();
			Layers.CollectionChanged += Layers_CollectionChanged;
			InitializeComponent();
		}

		/// <summary>
		/// Activate or deactivate the move of the embedded <c>PdfView</c>.
		/// </summary>
		/// <param name="isEnabled">Indicate if the move should be enabled or not.</param>
		private void SetIsMoveEnabled(bool isEnabled)
		{
			this.pdfView.SetIsMoveEnabled(isEnabled);
		}

		/// <summary>
		/// Initialize the transformation matrix and the layers shown on the view.
		/// </summary>
		/// <param name="layers">The layers to be displayed on the view.</param>
		private void InitWithLayers(IEnumerable<PdfContentLayer> layers)
		{
			// The translation is the negated reference point. For example, a reference point of
			// (120, 40) gives translations of -120 and -40, which shifts layer content so that
			// this point sits at the top left of the view.
			_matrix.XTranslation = (float)-CurrentReferencePoint.X;
			_matrix.YTranslation = (float)-CurrentReferencePoint.Y;
			_matrix.Zoom = Zoom;
			_matrix.Width = CurrentPDFSize.Width;
			_matrix.Height = CurrentPDFSize.Height;

			foreach (PdfContentLayer l in layers)
			{
				AddLayer(l);
			}
		}

		/// <summary>
		/// Add a <c>PdfContentLayer</c> to the UI and set a tranformation matrix.
		/// The inner content being threated as though it was the PDF.
		/// </summary>
		/// <param name="layer">The <c>PdfContentLayer</c> to be added.</param>
		private void AddLayer(PdfContentLayer layer)
		{
			try
			{
				// Every layer shares the document view's transformer and the one matrix instance.
				// Updates to _matrix therefore reach all layers through SetMatrix.
				layer.Transformer = pdfView.Transformer;
				layer.SetMatrix(_matrix);
				mainLayout.Children.Add(layer);
			}
			catch (Exception)
			{
				// A layer that fails to attach is skipped, so the remaining layers are still
				// added.
				Console.WriteLine("Error while adding a PDF layer");
			}
		}

		/// <summary>
		/// Method to update transformation matrix based on the size of the UI component and the PDF.
		/// </summary>
		/// <remarks>Beware of side effect with zoom and pan</remarks>
		private void UpdateMatrixSize()
		{
			_matrix.Zoom = Zoom;
			_matrix.Width = CurrentPDFSize.Width;
			_matrix.Height = CurrentPDFSize.Height;

			// The layers are notified at most once per view resize, because the flag is cleared
			// right after the loop. A PDF size change without a view resize only updates the
			// matrix.
			if (_isWaitingForNewSize)
			{
				foreach (PdfContentLayer l in Layers)
				{
					l.OnParentSizeChanged();
				}

				_isWaitingForNewSize = false;
			}
		}

		/// <summary>
		/// Method to update transformation matrix based on the position and zoom of the PDF.
		/// </summary>
		/// <remarks>Beware of side effect with zoom and pan</remarks>
		private void UpdateMatrixPosition()
		{
			_matrix.XTranslation = (float)-CurrentReferencePoint.X;
			_matrix.YTranslation = (float)-CurrentReferencePoint.Y;
		}

		/// <summary>
		/// Method to update transformation matrix of every <c>PdfCOntentLayer</c>.
		/// </summary>
		/// <remarks>Beware of side effect with zoom and pan</remarks>
		private void UpdateLayersMatrix()
		{
			foreach (PdfContentLayer layer in Layers)
			{
				layer.SetMatrix(_matrix);
			}
		}

		/// <summary>
		/// Method called when the size has been updated.
		/// </summary>
		private void OnSizeChanged()
		{
			UpdateMatrixSize();
			UpdateLayersMatrix();
		}

		/// <summary>
		/// Method called when the position has been updated.
		/// </summary>
		private void OnPositionChanged()
		{
			UpdateMatrixPosition();
			UpdateLayersMatrix();
		}

		/// <summary>
		/// Method called when the Layer collection changed.
		/// </summary>
		/// <param name="sender">The changed collection.</param>
		/// <param name="e">Data on the changes.</param>
		private void Layers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// New layers are only attached once ShowLayers is true. Layers added earlier are
			// attached by InitWithLayers when ShowLayers turns on.
			if (e.NewItems != null && e.NewItems.Count > 0 && ShowLayers)
			{
				// ToList takes a copy so the loop does not enumerate the event's item list while
				// children are being added.
				foreach (PdfContentLayer l in e.NewItems.OfType<PdfContentLayer>().ToList())
				{
					AddLayer(l);
				}
			}

			// Removal happens regardless of ShowLayers. Removing a layer that was never attached
			// leaves the children unchanged.
			if (e.OldItems != null && e.OldItems.Count > 0)
			{
				foreach (PdfContentLayer l in e.OldItems.OfType<PdfContentLayer>().ToList())
				{
					mainLayout.Children.Remove(l);
				}
			}
		}

		private void PdfViewZoomStarted(object sender, EventArgs e)
		{
			IsMoving = true;
		}

		private void PdfViewZoomStopped(object sender, EventArgs e)
		{
			IsMoving = false;
		}

		private void PdfViewMoveStarted(object sender, EventArgs e)
		{
			IsMoving = true;
		}

		private void PdfViewMoveStopped(object sender, EventArgs e)
		{
			IsMoving = false;
		}

		/// <summary>
		/// Method triggered when document is rendered.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">Container for event data</param>
		private void OnDocumentRendered(object sender, EventArgs e)
		{
			// Null is passed as the event arguments, so subscribers must not rely on them.
			DocumentRendered?.Invoke(this, null);
		}

		/// <summary>
		/// Method triggered when document is loaded.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">Container for event data</param>
		private void OnDocumentLoaded(object sender, EventArgs e)
		{
			DocumentLoaded?.Invoke(this, null);
		}

		private void OnDocumentViewLongTapped(object sender, PointEventArgs e)
		{
			double x;
			double y;
			// Screen coordinates are converted back into document coordinates before the event is
			// raised, so subscribers receive PDF positions.
			pdfView.Transformer.TransformReverse(e.Point.X, e.Point.Y, out x, out y);

			LongTapped?.Invoke(this, new PointEventArgs(new Point(x, y)));
		}

		/// <summary>
		/// Method triggered when document is tapped
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">Container for event data <c>pointEventArgs</c></param>
		private void OnDocumentViewSingleTapped(object sender, PointEventArgs e)
		{
			// When HandleTaps is false, single taps and blocked moves are swallowed. Long taps and
			// touch releases are always forwarded.
			if (HandleTaps)
			{
				double x;
				double y;
				pdfView.Transformer.TransformReverse(e.Point.X, e.Point.Y, out x, out y);

				SingleTapped?.Invoke(this, new PointEventArgs(new Point(x, y)));
			}
		}

		private void OnDocumentMoveTried(object sender, PointEventArgs e)
		{
			if (HandleTaps)
			{
				// Unlike taps, the point is forwarded unconverted, in the coordinates the document
				// view reports.
				MoveTried?.Invoke(this, new PointEventArgs(e.Point));
			}
		}

		private void OnDocumentTouchUp(object sender, EventArgs e)
		{
			TouchUp?.Invoke(this, null);
		}

		/// <summary>
		/// Track whether the size was changed.
		/// </summary>
		/// <param name="propertyName">The name of the property updated.</param>
		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			// Only width and height changes raise the flag. The layers are told about the new size
			// later, in UpdateMatrixSize, once the plan reports its next size or stops moving.
			if (propertyName.Equals(WidthProperty.PropertyName) ||
				propertyName.Equals(HeightProperty.PropertyName))
			{
				_isWaitingForNewSize = true;
			}
		}

		/// <summary>
		/// Method called to notify at the end of a move gesture.
		/// </summary>
		public void NotifyMotionStop()
		{
			// This lets callers end a gesture from outside; the document view then decides whether
			// to raise MoveStopped.
			pdfView.NotifyMoveStop();
		}
	}
}
