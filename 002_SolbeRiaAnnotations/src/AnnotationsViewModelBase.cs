/*
 * Holds three stores of annotations: finished ones, pencil strokes not yet committed, and the
 * single shape being drawn. ManageTouch sends each touch to a handler for the current tool; the
 * handler edits those stores, records history entries, and every touch ends with a redraw. Each
 * background paint computes the drawing rect, and when that rect moves or a crop is pending, it
 * refits every annotation from the old rect to the new one. Undo, Validate, a change of tool and
 * ResetToCleanBoard all commit pending pencil strokes and drop the selection first, so history and
 * the final image include every stroke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using SolbeRia.Annotations.CropRotate;
using SolbeRia.Annotations.Helpers;
using SolbeRia.Annotations.History;
using SolbeRia.Annotations.Horodatage;
using SolbeRia.Annotations.Style;
using SolbeRia.Annotations.Tools;
using SolbeRia.Annotations.Utils;

namespace SolbeRia.Annotations
{
    /// <summary>
    /// Annotates one picture. The caller hands in the picture and its canvas views, calls the
    /// paint method of each canvas, sets CurrentTool and passes every touch to ManageTouch.
    /// Annotations are kept in the coordinates of the picture as drawn on the canvas (the drawing
    /// rect); pan and zoom of the picture apply to all of them through the image matrix.
    /// </summary>
    public class AnnotationsViewModelBase : NotificationObject
    {
        /// <summary>
        /// Not readonly: Undo passes this field by ref, so a history rollback can replace the list
        /// itself.
        /// </summary>
        private List<SKPathContainer> _completedPaths = new List<SKPathContainer>();
        /// <summary>
        /// Released pencil strokes wait here with no history entry until DrawCurrentPencilPaths
        /// commits them all at once.
        /// </summary>
        private readonly List<SKPathContainer> _currentPencilPaths = new List<SKPathContainer>();
        /// <summary>
        /// The shape under the finger between Pressed and Released. While it is non-null, a new
        /// Pressed does not start another shape.
        /// </summary>
        private SKPathContainer _drawingPath;
        /// <summary>
        /// The annotation that the current hand gesture moves. It is set on the first Pressed and
        /// cleared when its last touch is released.
        /// </summary>
        private SKPathContainer _manipulatedPath;
        /// <summary>
        /// Compared with the annotation's matrix at release, to decide whether the move earns a
        /// history entry.
        /// </summary>
        private SKMatrix _matrixBeforeManipulation;
        /// <summary>
        /// True while a hand gesture pans or zooms the picture instead of an annotation.
        /// </summary>
        private bool _isManipulatingImage;
        /// <summary>
        /// Reset to SKPoint.Empty on each Pressed. Afterwards it holds the last eraser point, so
        /// CanBeErased receives both the previous point and the current one.
        /// </summary>
        private SKPoint _previousErasePoint;
        /// <summary>
        /// Ids are handed out from 0 in creation order. DrawCompletedPathOnCanvas uses them as the
        /// keys of its matrix map.
        /// </summary>
        private int _nextId;

        private SKBitmap _originalImage;
        /// <summary>
        /// Stays empty until the first background paint. While it is empty, no refit happens and
        /// the mask draws nothing.
        /// </summary>
        private SKRect _drawingRect = SKRect.Empty;
        /// <summary>
        /// NoUpdateNeeded clears this to skip one refit; every background paint sets it back to
        /// true.
        /// </summary>
        private bool _needUpdate = true;
        /// <summary>
        /// A pending crop frame. The next background paint applies it and then clears it.
        /// </summary>
        private SKRect? _cropRect;
        private SKRect _cropFromRect;

        private AnnotationToolType _currentTool = AnnotationToolType.Hand;
        private SKPathContainer _selectedPath;

        public AnnotationsSkiaCanvasHelper BackgroundCanvasHelper { get; }

        public AnnotationsSkiaCanvasHelper CompletedCanvasHelper { get; }

        public AnnotationsSkiaCanvasHelper MaskCanvasHelper { get; }

        public HistoryHelper History { get; } = new HistoryHelper();

        public SKImageContainer ImageContainer { get; }

        public StyleParametersViewModel Style { get; }

        public CropRotateViewModel CropRotate { get; }

        public HorodatageViewModel Horodatage { get; }

        public bool CanCrop { get; set; } = true;

        public bool CanRotate { get; set; } = true;

        public bool CanHorodatage { get; set; } = true;

        public string HorodatageFormat { get; set; } = "dd/MM/yyyy HH:mm";

        /// <summary>
        /// The timestamp and crop-rotate actions.
        /// </summary>
        public List<AnnotationToolViewModel> GlobalActions { get; set; }

        public MutexCommand UndoCommand { get; }

        public MutexCommand ValidateCommand { get; }

        public MutexCommand ResetGlobalMatrixCommand { get; }

        public bool isCropped { get; set; }

        public bool isRotatedInCropMode { get; set; }

        /// <summary>
        /// Raised by ValidateCommand with the final picture.
        /// </summary>
        public event EventHandler<SKPictureData> PictureValidated;

        public AnnotationToolType CurrentTool
        {
            get => _currentTool;
            // The order matters. Pending strokes are committed and the selection's style is saved
            // before the tool changes, so SetDefaultStyleForTool cannot overwrite them. Setting
            // the same tool again still commits strokes and drops the selection.
            set
            {
                DrawCurrentPencilPaths();
                UnselectPath();
                _currentTool = value;
                Style?.SetDefaultStyleForTool(value);
                OnPropertyChanged(nameof(CurrentTool));
                Style?.ToggleParametersCommand.ChangeCanExecute();
                CompletedCanvasHelper.InvalidateCanvas();
            }
        }

        public SKPathContainer SelectedPath
        {
            get => _selectedPath;
            private set
            {
                _selectedPath = value;
                OnPropertyChanged(nameof(SelectedPath));
            }
        }

        /// <summary>
        /// The predicates of the three commands read CropRotate, which is assigned only a few steps
        /// later. They therefore rely on not being evaluated until the constructor has finished.
        /// </summary>
        public AnnotationsViewModelBase(SKBitmap image, AnnotationsSkiaCanvasHelper backgroundHelper, AnnotationsSkiaCanvasHelper completedHelper, AnnotationsSkiaCanvasHelper maskHelper, AnnotationsSkiaCanvasHelper cropHelper)
        {
            BackgroundCanvasHelper = backgroundHelper;
            CompletedCanvasHelper = completedHelper;
            MaskCanvasHelper = maskHelper;
            ImageContainer = new SKImageContainer(image);
            _originalImage = image;

            UndoCommand = new MutexCommand(Undo, () => History.Any() || _currentPencilPaths.Any());
            ValidateCommand = new MutexCommand(Validate, () => !CropRotate.IsCropRotateModeActivated);
            ResetGlobalMatrixCommand = new MutexCommand(() => SetGlobalMatrix(SKMatrix.MakeIdentity()), () => !CropRotate.IsCropRotateModeActivated);

            Style = new StyleParametersViewModel(this);
            CropRotate = new CropRotateViewModel(this, cropHelper);
            CropRotate.InitOriginalImage(image);
            Horodatage = new HorodatageViewModel(this);
            GlobalActions = new List<AnnotationToolViewModel>
            {
                new AnnotationToolViewModel(AnnotationToolType.Horodatage, Horodatage.ActivateHorodatageCommand),
                new AnnotationToolViewModel(AnnotationToolType.CropRotate, CropRotate.ToggleCropRotateModeCommand)
            };
            // Applies the default style of the initial Hand tool without going through the
            // CurrentTool setter, which would also commit strokes and invalidate the canvas.
            Style.SetDefaultStyleForTool(CurrentTool);
        }

        /// <summary>
        /// Returns the live list, not a copy, so a caller's changes affect drawing, erasing and
        /// fitting.
        /// </summary>
        public List<SKPathContainer> GetCompletedPaths() => _completedPaths;

        public SKRect GetDrawingRect() => _drawingRect;

        public SKBitmap GetOriginalImage() => _originalImage;

        /// <summary>
        /// Swaps only this reference. The picture that is drawn and exported comes from
        /// ImageContainer.
        /// </summary>
        public void SetOriginalImage(SKBitmap image) => _originalImage = image;

        /// <summary>
        /// The crop frame just validated is applied to the annotations once the cropped picture
        /// has its drawing rect, at the next paint of the background.
        /// </summary>
        public void NeedUpdateAfterCrop()
        {
            // Must be called before the background repaints with the cropped picture, because that
            // paint consumes _cropRect.
            _cropFromRect = CropRotate.GetDrawingRect();
            _cropRect = CropRotate.GetAndResetCropRect();
        }

        /// <summary>
        /// The annotations already fit the new picture: they are not refitted from the previous
        /// drawing rect to the next one.
        /// </summary>
        public void NoUpdateNeeded() => _needUpdate = false;

        /// <summary>
        /// Re-evaluates whether undo, validate, timestamp and the style panel can run. It is called
        /// after each change to history, to pending strokes or to the selection.
        /// </summary>
        public void ChangeCanExecuteSecondaryActions()
        {
            UndoCommand.ChangeCanExecute();
            ValidateCommand.ChangeCanExecute();
            Horodatage?.ActivateHorodatageCommand.ChangeCanExecute();
            Style?.ToggleParametersCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Ends what is under way: pending strokes are kept, the selection is dropped, the style
        /// panel closed and the picture shown whole.
        /// </summary>
        public void ResetToCleanBoard()
        {
            DrawCurrentPencilPaths();
            UnselectPath();
            Style.ToggleParameters(forceClosure: true);
            SetGlobalMatrix(SKMatrix.MakeIdentity());
        }

        /// <summary>
        /// Moves the pencil strokes drawn since the pencil was taken into the annotations, each
        /// with its creation history.
        /// </summary>
        public void DrawCurrentPencilPaths()
        {
            // Each stroke gets its own creation entry, so undo removes committed strokes one at a
            // time.
            foreach (SKPathContainer path in _currentPencilPaths)
            {
                _completedPaths.Add(path);
                History.Add(new CreationAnnotationHistory(path));
            }
            // Clearing the list stops the same strokes from being committed twice.
            _currentPencilPaths.Clear();
            ChangeCanExecuteSecondaryActions();
        }

        /// <summary>
        /// Draws the annotations; with matrixes, those found there are drawn with that matrix and
        /// texts turned by the crop-rotate mode's rotation.
        /// </summary>
        public void DrawCompletedPathOnCanvas(List<SKPathContainer> paths, SKCanvas canvas, Dictionary<int, SKMatrix> matrixes = null)
        {
            // With no map, the angle is 0 and every path is drawn with a null matrix.
            int angle = matrixes != null ? CropRotate.CurrentRotation.GetAngleFromRotation() : 0;
            foreach (SKPathContainer path in paths)
            {
                SKMatrix? matrix = null;
                // A path missing from the map is drawn with a null matrix, just as when no map is
                // given.
                if (matrixes != null && matrixes.TryGetValue(path.Id, out SKMatrix cropMatrix))
                {
                    matrix = cropMatrix;
                }
                path.Draw(canvas, null, matrix, angle);
            }
        }

        public void OnBackgroundCanvasPaintSurface(SKSurface surface, SKImageInfo info)
        {
            SKCanvas canvas = surface.Canvas;
            canvas.Clear();
            canvas.SetMatrix(ImageContainer.Matrix);
            SKRect rect = BitmapHelper.DrawBitmap(canvas, ImageContainer.Image, info.Rect, BitmapStretch.Uniform);
            canvas.ResetMatrix();

            // A pending crop takes precedence, and annotations are mapped from the crop frame onto
            // the new picture rect. Otherwise a refit happens only when a rect already exists, the
            // rect has changed, and NoUpdateNeeded has not been called since the last paint. For
            // example, a resize from 0,0,400,300 to 0,0,800,600 scales every annotation by 2.
            if (_cropRect.HasValue)
            {
                FitPaths(_cropRect.Value, rect);
                _cropRect = null;
            }
            else if (_needUpdate && !_drawingRect.IsEmpty && rect != _drawingRect)
            {
                FitPaths(_drawingRect, rect);
            }
            // Setting the flag back here means NoUpdateNeeded skips exactly one paint.
            _needUpdate = true;

            // A new rect moves the timestamp and redraws the annotation canvas, which draws in
            // these coordinates.
            if (rect != _drawingRect)
            {
                _drawingRect = rect;
                Horodatage.UpdateHorodatage(rect);
                CompletedCanvasHelper.InvalidateCanvas();
            }
        }

        public void OnCompletedCanvasPaintSurface(SKSurface surface, SKImageInfo info)
        {
            SKCanvas canvas = surface.Canvas;
            canvas.Clear();
            // This canvas stays cleared while crop-rotate mode is on.
            if (CropRotate.IsCropRotateModeActivated)
            {
                return;
            }

            canvas.SetMatrix(ImageContainer.Matrix);
            // Committed and pending strokes are drawn together under the image matrix, and the
            // shape in progress is drawn on top of them.
            DrawCompletedPathOnCanvas(_completedPaths.Concat(_currentPencilPaths).ToList(), canvas);
            _drawingPath?.Draw(canvas, null, null, 0);
            Horodatage.DrawHorodatagePathOnCanvas(canvas);
            canvas.ResetMatrix();
            // Drawn after the reset, with the image matrix passed as an argument, so the outline
            // is positioned by the path's own code.
            SelectedPath?.DrawContours(canvas, ImageContainer.Matrix);
        }

        /// <summary>
        /// Dims the canvas around the picture, except in crop-rotate mode, which has its own mask.
        /// </summary>
        public void OnMaskCanvasPaintSurface(SKSurface surface, SKImageInfo info)
        {
            SKCanvas canvas = surface.Canvas;
            canvas.Clear();
            if (!CropRotate.IsCropRotateModeActivated && !_drawingRect.IsEmpty)
            {
                using (var pictureRect = new SKPath())
                {
                    // The picture rect is moved by the image matrix, so the undimmed area follows
                    // pan and zoom. Difference clipping then paints only what lies outside it.
                    pictureRect.AddRect(_drawingRect);
                    pictureRect.Transform(ImageContainer.Matrix);
                    canvas.ClipPath(pictureRect, SKClipOperation.Difference);
                    canvas.DrawPaint(SkiaPaintFactory.CropClippingPaint);
                }
            }
        }

        /// <summary>
        /// Location is in view units. Crop-rotate mode takes the touches while it is on.
        /// </summary>
        public void ManageTouch(long touchId, TouchType touchType, SKPoint location)
        {
            if (CropRotate.IsCropRotateModeActivated)
            {
                CropRotate.ManageTouch(touchId, touchType, location);
                return;
            }

            // Produces two points. The pixel is in canvas pixels and drives panning of the
            // picture. The point is mapped back through the inverse image matrix into annotation
            // coordinates; a matrix that cannot be inverted leaves the pixel unchanged.
            SKPoint pixel = CompletedCanvasHelper.ConvertToPixel(location);
            SKPoint point = ImageContainer.Matrix.TryInvert(out SKMatrix inverse) ? inverse.MapPoint(pixel) : pixel;

            switch (CurrentTool)
            {
                case AnnotationToolType.Hand:
                    ManageHandTouch(touchId, touchType, pixel, point);
                    break;
                case AnnotationToolType.Eraser:
                    ManageEraserTouch(touchType, point);
                    break;
                case AnnotationToolType.Text:
                    ManageTextTouch(touchType, point);
                    break;
                case AnnotationToolType.Pencil:
                case AnnotationToolType.Arrow:
                case AnnotationToolType.Oval:
                case AnnotationToolType.Line:
                case AnnotationToolType.Rectangle:
                case AnnotationToolType.Triangle:
                    ManageDrawingTouch(touchType, point);
                    break;
            }

            // Every touch redraws the annotations, even when the tool changed nothing.
            CompletedCanvasHelper.InvalidateCanvas();
        }

        /// <summary>
        /// Gives the selected text box its text and fits the box to it.
        /// </summary>
        public void SetText(string text)
        {
            if (SelectedPath is TextSKPathContainer textPath && textPath.TextModificationEnabled)
            {
                // The change is recorded and confirmed before the new text is assigned, so the
                // entry is built from the path as it was.
                History.SetCurrentPathChange(new PathTextChangeHistory(textPath));
                History.ConfirmCurrentPathChange();
                textPath.Text = text;
                textPath.UpdateTextRect(conservative: true);
                ChangeCanExecuteSecondaryActions();
                CompletedCanvasHelper.InvalidateCanvas();
            }
        }

        public void StyleCurrentColorChanged(SKColor? internalColor = null, SKColor? externalColor = null, SKColor? globalColor = null, SKColor? backgroundColor = null)
        {
            SKPathContainer path = SelectedPath;
            if (path == null)
            {
                return;
            }

            // A global colour fills solid default shapes and outlines all others. For example, red
            // on a solid shape gives a red fill and a transparent outline. Any explicit internal,
            // external or background colour passed in the same call then overrides it.
            if (globalColor.HasValue)
            {
                bool solid = path.Tool.IsDefaultShapeSolid();
                path.InternalColor = solid ? globalColor.Value : SKColors.Transparent;
                path.ExternalColor = solid ? SKColors.Transparent : globalColor.Value;
            }
            path.InternalColor = internalColor ?? path.InternalColor;
            path.ExternalColor = externalColor ?? path.ExternalColor;
            path.BackgroundColor = backgroundColor ?? path.BackgroundColor;
            // Runs last, so a pencil or line outline always ends up equal to its internal colour.
            SetStrokeColor(path);
            CompletedCanvasHelper.InvalidateCanvas();
        }

        public void StyleCurrentOpacityChanged(double opacity)
        {
            if (SelectedPath != null)
            {
                // The cast drops the fraction, so 127.8 becomes 127.
                SelectedPath.Alpha = (byte)opacity;
                CompletedCanvasHelper.InvalidateCanvas();
            }
        }

        public void StyleCurrentSizeChanged()
        {
            SKPathContainer path = SelectedPath;
            if (path == null)
            {
                return;
            }

            path.StrokeSize = Style.GetCurrentSizeForTool(path.Tool);
            // A text box is refitted to the new size; any other annotation is rebuilt through
            // ConvertShapeAnnot.
            if (path is TextSKPathContainer textPath)
            {
                textPath.UpdateTextRect(conservative: true);
            }
            else
            {
                path.ConvertShapeAnnot();
            }
            CompletedCanvasHelper.InvalidateCanvas();
        }

        /// <summary>
        /// Pencil and line strokes are drawn with the internal colour.
        /// </summary>
        private static void SetStrokeColor(SKPathContainer path)
        {
            if (path.Tool == AnnotationToolType.Pencil || path.Tool == AnnotationToolType.Line)
            {
                path.ExternalColor = path.InternalColor;
            }
        }

        private SKPathContainer CreatePath(AnnotationToolType tool, SKPoint point)
        {
            SKPaint paint = Style.GetCurrentDrawPaint(tool);
            // Ids go up by one for every annotation created, text included. A text annotation
            // starts with empty text.
            SKPathContainer path = tool.IsTextTool() ? new TextSKPathContainer(_nextId++, new SKPath(), paint) { Text = string.Empty } : new SKPathContainer(_nextId++, new SKPath(), paint);
            path.Tool = tool;
            path.InternalColor = Style.GetCurrentInternalColor(tool: tool);
            path.ExternalColor = Style.GetCurrentExternalColor(tool: tool);
            path.BackgroundColor = Style.CurrentTextBackgroundColor;
            path.Alpha = (byte)Style.CurrentOpacity;
            // Called after the colours are set, so pencil and line outlines copy the internal
            // colour chosen above.
            SetStrokeColor(path);
            path.InitFirstPoint(point);
            return path;
        }

        private void ManageDrawingTouch(TouchType touchType, SKPoint point)
        {
            switch (touchType)
            {
                // The when guards ignore a second Pressed while a shape is in progress. They also
                // ignore Moved or Released when no shape is in progress, for example when the
                // touch began under another tool.
                case TouchType.Pressed when _drawingPath == null:
                    UnselectPath();
                    _drawingPath = CreatePath(CurrentTool, point);
                    break;
                case TouchType.Moved when _drawingPath != null:
                case TouchType.Released when _drawingPath != null:
                    // A pencil appends each point as a line segment. Other shapes are reshaped by
                    // ConvertShapeAnnot towards the current point.
                    if (_drawingPath.Tool == AnnotationToolType.Pencil)
                    {
                        _drawingPath.Path.LineTo(point);
                    }
                    else
                    {
                        _drawingPath.ConvertShapeAnnot(point, saveOriginal: false);
                    }

                    if (touchType == TouchType.Released)
                    {
                        // A released pencil stroke waits in the pending list with no history
                        // entry. Every other shape is committed right away with a creation entry.
                        if (_drawingPath.Tool == AnnotationToolType.Pencil)
                        {
                            _drawingPath.ConvertShapeAnnot();
                            _currentPencilPaths.Add(_drawingPath);
                        }
                        else
                        {
                            _completedPaths.Add(_drawingPath);
                            History.Add(new CreationAnnotationHistory(_drawingPath));
                        }
                        _drawingPath = null;
                        ChangeCanExecuteSecondaryActions();
                    }
                    break;
            }
        }

        private void ManageTextTouch(TouchType touchType, SKPoint point)
        {
            // Acts only on release, so a press or drag creates nothing.
            if (touchType != TouchType.Released)
            {
                return;
            }

            // LastOrDefault picks the text box added last, which is drawn on top of the others.
            var tapped = _completedPaths.OfType<TextSKPathContainer>().LastOrDefault(p => p.Tool == AnnotationToolType.Text && p.HitTest(point, false));
            if (tapped != null)
            {
                SelectPath(tapped);
                return;
            }

            var text = (TextSKPathContainer)CreatePath(AnnotationToolType.Text, point);
            // The new box starts at the tap and is half the drawing rect wide and 1.2 times the
            // text size tall. For example, a rect 600 wide and a size of 20 give a box 300 by 24.
            text.SetPathRect(new SKRect(point.X, point.Y, point.X + _drawingRect.Width / 2, point.Y + text.StrokeSize * 1.2f));
            _completedPaths.Add(text);
            History.Add(new CreationAnnotationHistory(text));
            SelectPath(text);
            ChangeCanExecuteSecondaryActions();
        }

        private void ManageEraserTouch(TouchType touchType, SKPoint point)
        {
            if (touchType == TouchType.Pressed)
            {
                _previousErasePoint = SKPoint.Empty;
            }

            // ToList copies the matches first, because removing items from _completedPaths while
            // enumerating it would throw. Each erased annotation gets its own deletion entry.
            foreach (SKPathContainer path in _completedPaths.Where(p => p.CanBeErased(point, _previousErasePoint)).ToList())
            {
                _completedPaths.Remove(path);
                History.Add(new DeletionAnnotationHistory(path));
                ChangeCanExecuteSecondaryActions();
            }
            _previousErasePoint = point;
        }

        /// <summary>
        /// The first finger decides what the gesture moves: the selected annotation when it hits
        /// it, else the annotation it hits, else the picture with all annotations.
        /// </summary>
        private void ManageHandTouch(long touchId, TouchType touchType, SKPoint pixel, SKPoint point)
        {
            // The target is chosen only on the first Pressed of a gesture; fingers added later go
            // to the same target.
            if (touchType == TouchType.Pressed && _manipulatedPath == null && !_isManipulatingImage)
            {
                // The selected annotation is hit-tested with HitTest's default argument, the
                // others with false. Among the others, the one added last wins.
                SKPathContainer target = SelectedPath != null && SelectedPath.HitTest(point) ? SelectedPath : _completedPaths.LastOrDefault(p => p.SelectionEnabled && p.HitTest(point, false));
                if (target != null)
                {
                    SelectPath(target);
                    _manipulatedPath = target;
                    _matrixBeforeManipulation = target.Matrix;
                    // The change is staged before the move starts. It is confirmed at release only
                    // if the matrix actually changed, so a plain tap adds no undo step.
                    History.SetCurrentMatrixChange(new MatrixChangeHistory(target));
                }
                else
                {
                    UnselectPath();
                    _isManipulatingImage = true;
                }
            }

            if (_manipulatedPath != null)
            {
                _manipulatedPath.ManageTouch(touchId, touchType, point, _drawingRect);
                // The gesture ends when the annotation reports that no touches remain.
                if (touchType == TouchType.Released && !_manipulatedPath.AnyCurrentTouches())
                {
                    if (_manipulatedPath.Matrix != _matrixBeforeManipulation)
                    {
                        History.ConfirmCurrentMatrixChange();
                        ChangeCanExecuteSecondaryActions();
                    }
                    History.SetCurrentMatrixChange(null);
                    _manipulatedPath = null;
                }
            }
            else if (_isManipulatingImage)
            {
                // The picture is moved in canvas pixels, not annotation coordinates, because it is
                // the matrix itself that changes.
                ImageContainer.ManageTouch(touchId, touchType, pixel, _drawingRect);
                // Stays true until the image container has no touches left.
                _isManipulatingImage = ImageContainer.AnyCurrentTouches();
                BackgroundCanvasHelper.InvalidateCanvas();
                MaskCanvasHelper.InvalidateCanvas();
            }
        }

        private void SelectPath(SKPathContainer path)
        {
            // Selecting the current selection again does nothing, so its staged style entry is
            // kept.
            if (path == SelectedPath)
            {
                return;
            }

            UnselectPath();
            path.IsSelected = true;
            SelectedPath = path;
            // The style panel takes the selection's values. If the panel is open, a style entry is
            // staged from those values.
            Style.UpdateCurrentStyle(path.InternalColor, path.ExternalColor, path.BackgroundColor, path.Alpha, path.StrokeSize, path.Tool);
            if (Style.ParametersDisplayed)
            {
                History.SetCurrentStyleChange(new StyleChangeHistory(path.Id, path.InternalColor, path.ExternalColor, path.BackgroundColor, path.StrokeSize, path.Alpha));
            }
        }

        private void UnselectPath()
        {
            SKPathContainer path = SelectedPath;
            if (path != null)
            {
                // Style changes are saved onto the path before the selection is cleared.
                Style.SaveStyleChanges(path);
                path.IsSelected = false;
                SelectedPath = null;
            }
        }

        private void SetGlobalMatrix(SKMatrix matrix)
        {
            ImageContainer.SetMatrix(matrix);
            BackgroundCanvasHelper.InvalidateCanvas();
            CompletedCanvasHelper.InvalidateCanvas();
            MaskCanvasHelper.InvalidateCanvas();
        }

        /// <summary>
        /// Maps every annotation from one rect onto another, strokes scaled alike.
        /// </summary>
        private void FitPaths(SKRect from, SKRect to)
        {
            // A zero or negative source size would cause a division by zero, so in that case
            // nothing moves.
            if (from.Width <= 0 || from.Height <= 0)
            {
                return;
            }

            float scaleX = to.Width / from.Width;
            float scaleY = to.Height / from.Height;
            // The steps run in order: move the from corner to the origin, scale, then move to the
            // to corner. For example, from 0,0,400,300 to 100,50,900,650 gives a scale of 2 and
            // maps 200,150 to 500,350.
            SKMatrix fit = SKMatrix.MakeTranslation(-from.Left, -from.Top);
            SKMatrix.PostConcat(ref fit, SKMatrix.MakeScale(scaleX, scaleY));
            SKMatrix.PostConcat(ref fit, SKMatrix.MakeTranslation(to.Left, to.Top));
            foreach (SKPathContainer path in _completedPaths.Concat(_currentPencilPaths))
            {
                SKMatrix matrix = path.Matrix;
                // Post-concatenating keeps each annotation's own transform and applies the fit
                // after it.
                SKMatrix.PostConcat(ref matrix, fit);
                path.SetMatrix(matrix);
                // The stroke follows the smaller scale, so scales of 2 and 1.5 multiply the stroke
                // size by 1.5.
                path.StrokeSize *= Math.Min(scaleX, scaleY);
            }
        }

        private void Undo()
        {
            // Pending strokes are committed first, so they are undone one at a time like any other
            // annotation.
            DrawCurrentPencilPaths();
            UnselectPath();
            IAnnotationHistory history = History.PopLast();
            // When there is no entry to pop, the rollback is skipped, but the canvases are still
            // refreshed.
            history?.RollBack(ref _completedPaths, ImageContainer);
            // An image entry brings back an earlier picture. The original and the crop view both
            // take it, and the next paint does not refit annotations to it.
            if (history is ImageChangeHistory)
            {
                SetOriginalImage(ImageContainer.Image);
                CropRotate.InitOriginalImage(ImageContainer.Image);
                NoUpdateNeeded();
            }

            ChangeCanExecuteSecondaryActions();
            BackgroundCanvasHelper.InvalidateCanvas();
            CompletedCanvasHelper.InvalidateCanvas();
        }

        /// <summary>
        /// Draws the annotations and the timestamp on the picture at its own resolution, encodes
        /// it and hands it to PictureValidated.
        /// </summary>
        private void Validate()
        {
            DrawCurrentPencilPaths();
            UnselectPath();
            var result = new SKPictureData();
            try
            {
                SKBitmap image = ImageContainer.Image;
                // The output bitmap has the picture's own pixel size, whatever the size of the
                // canvas.
                using (var bitmap = new SKBitmap(image.Width, image.Height))
                {
                    using (var canvas = new SKCanvas(bitmap))
                    {
                        canvas.DrawBitmap(image, 0, 0);
                        List<PathDrawInfos> infos = _completedPaths.Select(p => new PathDrawInfos(
                            p.Path, p.Paint, p.Matrix, p.CurrentAngle, (p as TextSKPathContainer)?.Text,
                            p.AppliedInternalColor, p.AppliedExternalColor, p.AppliedBackgroundColor,
                            (p as TextSKPathContainer)?.IsUnderlined ?? false, p.Tool)).ToList();
                        PathContainerHelper.DrawPathOnFinalCanvas(canvas, infos, image, _drawingRect);
                        if (Horodatage.IsHorodatageActivated)
                        {
                            PathContainerHelper.DrawHorodatageOnFinalCanvas(canvas, Horodatage, image);
                            Horodatage.UpdateHorodatage(_drawingRect);
                        }
                    }

                    using (SKImage finalImage = SKImage.FromBitmap(bitmap))
                    {
                        result.Data = finalImage.Encode(SKEncodedImageFormat.Jpeg, 95);
                    }
                }

                // The flags are combined with OR; for example, annotations plus a crop give
                // Annotation | Crop.
                result.Changes = (_completedPaths.Any() ? PictureChanges.Annotation : PictureChanges.None)
                    | (Horodatage.IsHorodatageActivated ? PictureChanges.Timestamp : PictureChanges.None)
                    | (isCropped ? PictureChanges.Crop : PictureChanges.None)
                    | (isRotatedInCropMode ? PictureChanges.Rotate : PictureChanges.None);
            }
            catch (Exception e)
            {
                // Any failure is stored in the result instead of being thrown, and
                // PictureValidated is still raised.
                result.ErrorException = e;
            }

            PictureValidated?.Invoke(this, result);
        }
    }
}
