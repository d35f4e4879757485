/*
 * Holds one drawn annotation: a path in its own coordinates, its paint and colours, and a Matrix
 * that places it on the view. Touches go through ManageTouch into GlobalManipulate, which resizes
 * from a corner, drags an endpoint of a straight tool, or moves, zooms and rotates. The choice
 * depends on the handle HitTest last recorded, so HitTest must run before the press it is meant
 * for. _currentMatrix accumulates the raw gestures, while Matrix also carries a snap to a nearby
 * right angle; _currentAngle and _currentBlockedAngle track the same split. _originalPath keeps
 * the raw stroke from which shapes are rederived. While selected, overlay containers for the
 * outline and handles are rebuilt in view coordinates and drawn by DrawContours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using SolbeRia.Annotations.Helpers;
using SolbeRia.Annotations.Style;
using SolbeRia.Annotations.Utils;

namespace SolbeRia.Annotations.Tools
{
    public class SKPathContainer
    {
        #region Fields
        readonly Dictionary<long, TouchManipulationInfo> TouchDictionary = new Dictionary<long, TouchManipulationInfo>();
        /// <summary>
        /// Handle grabbed by the last HitTest, cleared on release. Together with _movingDot it
        /// picks the branch taken in GlobalManipulate.
        /// </summary>
        Corner _movingCorner = Corner.None;
        Dot _movingDot = Dot.None;
        /// <summary>
        /// Accumulated gesture transform without the angle snap. Manipulate builds on it, and
        /// Matrix is this value plus the snap correction.
        /// </summary>
        protected SKMatrix _currentMatrix = SKMatrix.MakeIdentity();

        /// <summary>
        /// Location and Matrix at the last press. Corner resizing scales from this snapshot, so
        /// each move recomputes the whole resize instead of adding to the previous one.
        /// </summary>
        SKPoint pressedLocation;
        SKMatrix pressedMatrix;
        /// <summary>
        /// Raw stroke beginning at _firstPoint. Shape conversions are derived from it, and its
        /// first and last points are the endpoints of straight tools.
        /// </summary>
        SKPath _originalPath;
        SKPoint _firstPoint;
        /// <summary>
        /// Raw accumulated angle in radians; _currentBlockedAngle is the same angle after snapping.
        /// </summary>
        float _currentAngle = 0f;
        float _currentBlockedAngle = 0f;

        SKPoint _rotatePivotPoint;

        /// <summary>
        /// Overlay containers with id -1, created lazily while selected. Their paths are already in
        /// view coordinates, so their own Matrix stays identity.
        /// </summary>
        SKPathContainer _manipulationContour;
        SKPathContainer _manipulationCorners;
        SKPathContainer _manipulationDots;

        /// <summary>
        /// Corner of the transformed bounds opposite the last press; it stays fixed during corner
        /// resizing.
        /// </summary>
        SKPoint pivotPoint;

        /// <summary>
        /// Hit radius of a handle, as a fraction of the corner length of the manipulation
        /// rectangle.
        /// </summary>
        static readonly float RadiusRatio = 0.75f;
        #endregion

        #region Accessors

        public int Id { get; private set; }

        public SKPath Path { get; set; }
        public SKPaint Paint { get; set; }
        public AnnotationToolType Tool { get; set; } = AnnotationToolType.Pencil;
        public byte Alpha { get; set; } = 255;

        public SKColor InternalColor { get; set; }
        public SKColor AppliedInternalColor
        {   
            get
            {
                // A fully transparent colour stays transparent. Any other colour has its alpha
                // replaced, not multiplied, by Alpha, so alpha 128 with Alpha 255 draws opaque.
                return InternalColor.Alpha == 0 ? InternalColor : InternalColor.WithAlpha(Alpha);
            }
        }

        public SKColor ExternalColor { get; set; }
        public SKColor AppliedExternalColor
        {
            get
            {
                return ExternalColor.Alpha == 0 ? ExternalColor : ExternalColor.WithAlpha(Alpha);
            }
        }

        public SKColor BackgroundColor { get; set; }
        public SKColor AppliedBackgroundColor
        {
            get
            {
                return BackgroundColor.Alpha == 0 ? BackgroundColor : BackgroundColor.WithAlpha(Alpha);
            }
        }

        public SKMatrix Matrix { get; protected set; }

        /// <summary>
        /// The getter returns the snapped angle. The setter writes both angles, so no snap
        /// correction stays pending.
        /// </summary>
        public float CurrentAngle { 
            get { return _currentBlockedAngle; }
            set { _currentAngle = value; _currentBlockedAngle = value; }
        }
        public float StrokeSize
        {
            get
            {
                // Text tools are sized by font size, other tools by stroke width, both on the
                // shared Paint.
                return AnnotationToolTypeExtensions.IsTextTool(Tool) ? Paint.TextSize : Paint.StrokeWidth;
            }
            set
            {
                if (AnnotationToolTypeExtensions.IsTextTool(Tool))
                {
                    Paint.TextSize = value;
                    return;
                }
                Paint.StrokeWidth = value;
            }
        }

        public bool IsSelected { get; set; }
        public bool SelectionEnabled { get; set; } = true;
        public bool OneFingerManipulationEnabled { get; set; } = true;
        public bool TwoFingersManipulationEnabled { get; set; } = true;
        public bool CornerManipulationEnabled { get; set; } = true;
        public bool DotManipulationEnabled { get; set; } = true;


        #endregion

        /// <summary>
        /// Margin added on each side of the tight bounds to form the manipulation rectangle: 20
        /// units scaled by screen density.
        /// </summary>
        static float ManipulationInflate => 20f * StyleParameters.Density;

        public SKPathContainer(int id, SKPath path, SKPaint paint)
        {
            Id = id;
            Path = path;
            Paint = paint;
            Matrix = SKMatrix.MakeIdentity();
        }

        /// <summary>
        /// Tests in view coordinates on a copy of the path transformed by Matrix. Without a
        /// previous point it is a plain point-in-path test. Otherwise it intersects the path with a
        /// circle centred on the previous point whose radius reaches the current point; for
        /// example, previous (10,10) and point (13,14) give radius 5, and any overlap counts as a
        /// hit.
        /// </summary>
        protected bool CanPathBeErased(SKPath testedPath, SKPoint point, SKPoint previousPoint)
        {
            using (SKPath pencilCircle = new SKPath())
            {
                using (SKPath path = new SKPath(testedPath))
                {
                    path.Transform(Matrix);

                    if (previousPoint.IsEmpty)
                    {
                        return path.Contains(point.X, point.Y);
                    }

                    pencilCircle.MoveTo(previousPoint);
                    pencilCircle.AddCircle(previousPoint.X, previousPoint.Y, Math.Abs(SKPoint.Distance(point, previousPoint)));

                    using (SKPath segment = pencilCircle.Op(path, SKPathOp.Intersect))
                    {
                        return !segment.IsEmpty;
                    }
                }
            }
        }

        //Create path & Calculate Matrix
        public void InitFirstPoint(SKPoint pt)
        {
            // SetOriginal starts the raw path at _firstPoint, so this must run before the first
            // conversion.
            _firstPoint = pt;
            Path.MoveTo(pt);
        }
    
        void Manipulate()
        {
            TouchManipulationInfo[] touchTab = new TouchManipulationInfo[TouchDictionary.Count];
            TouchDictionary.Values.CopyTo(touchTab, 0);

            //Init all matrixes
            SKMatrix globalMatrixSimulated = SKMatrix.MakeIdentity();

            // A finger count whose flag is off leaves the step at identity, but the angle snap
            // below still runs.
            if (touchTab.Length == 1 && OneFingerManipulationEnabled)
            {
                SKPoint previousPoint = touchTab[0].PreviousPoint;
                SKPoint newPoint = touchTab[0].NewPoint;

                globalMatrixSimulated = ManipulationHelper.OneFingerManipulate(previousPoint, newPoint).Matrix;
            }
            else if (touchTab.Length >= 2 && TwoFingersManipulationEnabled)
            {
                // The touch that did not move in this event is the pivot, preferring the first
                // one. Only the first two entries are used.
                int indexPivotPoint = touchTab[0].NewPoint == touchTab[0].PreviousPoint ? 0 : 1;
                _rotatePivotPoint = touchTab[indexPivotPoint].NewPoint;

                // Locked Matrix
                ManipulationResult manipResult = ManipulationHelper.TwoFingerManipulate(touchTab[1 - indexPivotPoint].PreviousPoint, touchTab[1 - indexPivotPoint].NewPoint, _rotatePivotPoint, true);
                globalMatrixSimulated = manipResult.Matrix;

                // The angle of the moving finger is accumulated and wrapped to below one turn,
                // keeping its sign. The snapped value starts out equal to it.
                _currentAngle += manipResult.Angle;
                _currentAngle %= (float)(Math.PI * 2);
                _currentBlockedAngle = _currentAngle;
            }
            
            //Apply newMatrix to a clone
            SKMatrix clone = _currentMatrix;
            SKMatrix.PostConcat(ref clone, globalMatrixSimulated);
            // The raw result is stored before snapping. The snap is therefore recomputed on each
            // call and never piles up in _currentMatrix.
            _currentMatrix = clone;

            // Lock Angle to some degree to help orientation
            var direction = _currentAngle != 0 ? _currentAngle / Math.Abs(_currentAngle) : 1;
            // direction is the sign of the raw angle, or 1 at zero, so negative angles snap to
            // -90, -180 or -270 degrees. The stops are in radians, with a band of 0.1 rad.
            List<double> angleStops = new List<double>() { 0, 90, 180, 270 }.Select(a => ManipulationHelper.DegreeToRad(a)).ToList();
            double precision = 0.1;
            foreach (double angle in angleStops)
            {
                // A stop matches within 0.1 rad, and the extra tests make the 0 stop match any
                // angle within 0.1 of zero or of a full turn. Raw 1.52 is 0.05 from π/2, so the
                // blocked angle becomes 1.5708 and delta 0.0508. Raw -1.52 gives -1.5708 and delta
                // -0.0508. Raw 6.25 snaps to 0 with delta -6.25, which is one turn less 0.033.
                if ( (Math.Abs(_currentAngle) <= angle + precision && Math.Abs(_currentAngle) >= angle - precision) ||
                     Math.Abs(_currentAngle) <= precision || Math.Abs(_currentAngle) >= (2*Math.PI - precision) )
                {
                    float delta = (float)angle * direction - _currentAngle;
                    _currentBlockedAngle = (float)angle * direction;
                    // The correction turns about the first touch's current position.
                    SKMatrix deltaMatrix = SKMatrix.MakeRotation(delta, touchTab[0].NewPoint.X, touchTab[0].NewPoint.Y);
                    SKMatrix.PostConcat(ref clone, deltaMatrix);
                    break;
                }
            }

            Matrix = clone;
        }
       
        void ManipulateCorner()
        {
            TouchManipulationInfo[] touchTab = new TouchManipulationInfo[TouchDictionary.Count];
            TouchDictionary.Values.CopyTo(touchTab, 0);

            SKPoint newPoint = touchTab[0].NewPoint;

            // Scale per axis is the touch's distance from the opposite corner divided by the
            // pressed distance: pivot x 100, pressed x 200 and new x 250 give 1.5. Crossing the
            // pivot gives a negative ratio, which mirrors the shape.
            float xScaleRatio = (newPoint.X - pivotPoint.X) / (pressedLocation.X - pivotPoint.X);
            float yScaleRatio = (newPoint.Y - pivotPoint.Y) / (pressedLocation.Y - pivotPoint.Y);

            SKMatrix globalMatrixSimulated = SKMatrix.MakeScale(xScaleRatio,
                                                        yScaleRatio,
                                                        pivotPoint.X,
                                                        pivotPoint.Y);
            //Apply newMatrix to a clone
            SKMatrix clone = globalMatrixSimulated;
            // PreConcat applies pressedMatrix first and the scale after it. The scale therefore
            // works in view coordinates on the shape as it was at the press.
            SKMatrix.PreConcat(ref clone, pressedMatrix);

            _currentMatrix = clone;

            Matrix = clone;
        }
        
        void ManipulateDot()
        {
            TouchManipulationInfo[] touchTab = new TouchManipulationInfo[TouchDictionary.Count];
            TouchDictionary.Values.CopyTo(touchTab, 0);
            SKPoint newPoint = touchTab[0].NewPoint;

            // Rebuilds Path as a two-point line. The dragged endpoint is the touch mapped back
            // into path coordinates through the inverse Matrix; the other endpoint comes from
            // _originalPath. If Matrix cannot be inverted, Path stays empty.
            Path = new SKPath();
            if (Matrix.TryInvert(out SKMatrix invertPathMatrix))
            {
                SKPoint transformedPoint = invertPathMatrix.MapPoint(newPoint);
                Path.MoveTo((_movingDot == Dot.Start) ? transformedPoint : _originalPath.Points.First());
                Path.LineTo((_movingDot == Dot.End) ? transformedPoint : _originalPath.LastPoint);
                // Moving the start also moves _firstPoint, so the raw path rebuilt by SetOriginal
                // begins there.
                _firstPoint = (_movingDot == Dot.Start) ? transformedPoint : _firstPoint;
            }
        }

        void GlobalManipulate()
        {
            // Corner resizing wins over endpoint dragging, which wins over moving. HitTest sets a
            // corner only for non-straight tools and a dot only for straight ones.
            if (_movingCorner != Corner.None && CornerManipulationEnabled)
            {
                ManipulateCorner();
            }
            else if (_movingDot != Dot.None && DotManipulationEnabled)
            {
                ManipulateDot();
                // The new line becomes the raw path, and the shape is rederived from it.
                ConvertShapeAnnot();
            }
            else if (OneFingerManipulationEnabled || TwoFingersManipulationEnabled)
            {
                Manipulate();
            }

        }

        public void Simulate90Rotation()
        {
            SKMatrix clone = _currentMatrix;

            // The turn is about the centre of the path bounds, mapped through the displayed
            // Matrix.
            SKPoint center = new SKPoint(Path.Bounds.MidX, Path.Bounds.MidY);
            SKPoint matrixCenter = Matrix.MapPoint(center);

            // Adds the pending snap correction so the turn lands 90 degrees past the snapped
            // angle. Raw 1.52 with blocked 1.5708 gives a turn of about 92.9 degrees, and both
            // angles become π.
            double lastAngleToCorrect = ManipulationHelper.RadToDegree(_currentBlockedAngle - _currentAngle);
            _currentAngle = _currentBlockedAngle = ((_currentBlockedAngle + (float)(Math.PI / 2)) % (float)(Math.PI * 2));

            SKMatrix.PostConcat(ref clone, SKMatrix.MakeRotationDegrees(90 + (float)lastAngleToCorrect, matrixCenter.X, matrixCenter.Y));
            // Both matrices get the result and both angles are equal, so no snap stays pending.
            _currentMatrix = clone;
            Matrix = clone;
        }


        SKPath GetDotsFromManipulationPath()
        {
            SKPath dotsPath = new SKPath();

            // Circles are placed at the two endpoints, which are already in view coordinates.
            Tuple<SKPoint, SKPoint> dots = GetStraightToolDots();
            dotsPath.AddCircle(dots.Item1.X, dots.Item1.Y, SkiaPaintFactory.DotSize);
            dotsPath.AddCircle(dots.Item2.X, dots.Item2.Y, SkiaPaintFactory.DotSize);

            return dotsPath;
        }

        /// <summary>
        /// Does nothing unless selected. The outline comes from GetRectForManipulation, which is
        /// already in view coordinates.
        /// </summary>
        public void UpdateManipulationContours()
        {
            if (IsSelected)
            {
                // Update or Create manipulation Contour
                if (_manipulationContour == null)
                {
                    _manipulationContour = new SKPathContainer(-1, new SKPath(), SkiaPaintFactory.PathContourPaint);
                }

                // Update or Create manipulation Corners
                if (_manipulationCorners == null && !AnnotationToolTypeExtensions.IsStraighTool(Tool))
                {
                    _manipulationCorners = new SKPathContainer(-1, new SKPath(), SkiaPaintFactory.PathContourCornersPaint);
                }
                // Update or Create manipulation Dots
                if (_manipulationDots == null && AnnotationToolTypeExtensions.IsStraighTool(Tool))
                {
                    _manipulationDots = new SKPathContainer(-1, new SKPath(), SkiaPaintFactory.PathContourCornersPaint);
                }

                SKRect pathRect = GetRectForManipulation();

                _manipulationContour.Path.Dispose();
                _manipulationContour.Path = new SKPath();
                _manipulationContour.Path.AddRect(pathRect);

                // Arrow markers are added only to non-text shapes whose rectangle is over 150 on
                // both sides, centred in it.
                if (!AnnotationToolTypeExtensions.IsTextTool(Tool) && pathRect.Width > 150 && pathRect.Height > 150)
                {
                    _manipulationContour.Path.AddPath(PathContainerHelper.GetArrowsPathForManipulation(needRotationArrows: true), pathRect.MidX, pathRect.MidY, SKPathAddMode.Append);
                }

                // Straight tools get endpoint dots and other tools get corner marks. The unused
                // overlay is dropped, so a change of tool swaps them.
                if (!AnnotationToolTypeExtensions.IsStraighTool(Tool))
                {
                    _manipulationCorners.Path.Dispose();
                    _manipulationCorners.Path = PathContainerHelper.GetCornersFromSKRect(pathRect, SkiaPaintFactory.PathContourCornersPaint.StrokeWidth, false);
                    _manipulationDots = null;
                }
                else
                {
                    _manipulationDots.Path.Dispose();
                    _manipulationDots.Path = GetDotsFromManipulationPath();
                    _manipulationCorners = null;
                }
            }
        }

        public void DrawContours(SKCanvas canvas, SKMatrix globalMatrix)
        {
            // Overlays are refreshed first. Each is then drawn through its own Matrix followed by
            // globalMatrix, and missing overlays are skipped.
            UpdateManipulationContours();
            // Apply global matrix
            IEnumerable<SKPathContainer> containersList = new List<SKPathContainer>() { _manipulationContour, _manipulationCorners, _manipulationDots };

            // Draw contour
            foreach (SKPathContainer container in containersList)
            {
                if (container != null)
                {
                    using (SKPath pathToDraw = new SKPath(container.Path))
                    {
                        pathToDraw.Transform(container.Matrix);
                        pathToDraw.Transform(globalMatrix);
                        canvas.DrawPath(pathToDraw, container.Paint);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces Path with the shape derived for Tool. When updatedPoint is given and a raw path
        /// exists, the point is first appended to the raw path.
        /// </summary>
        public void ConvertShapeAnnot(SKPoint? updatedPoint = null, bool saveOriginal = true)
        {
            SKPath path = new SKPath(Path);
            if (_originalPath != null && updatedPoint != null){
                _originalPath.LineTo(updatedPoint.Value);
            }

            // With saveOriginal the current path is the new raw path and the shape is derived from
            // it; otherwise from the kept raw path, so repeated conversions do not compound.
            SKPath previousPath = Path;
            Path = AnnotationToolTypeExtensions.ConvertPathToShape(Tool, saveOriginal ? path : _originalPath ?? Path, StrokeSize);
            // The old Path is disposed only after conversion, because without a raw path it is
            // itself the conversion input.
            previousPath.Dispose();
            if (saveOriginal || _originalPath == null)
            {
                // SetOriginal copies the contours, so the temporary copy can be disposed right
                // after.
                SetOriginal(path);
            }
            path.Dispose();
        }

        /// <summary>
        /// The raw path always begins with a MoveTo to _firstPoint, followed by the given contours.
        /// </summary>
        public void SetOriginal(SKPath path)
        {
            _originalPath?.Dispose();
            _originalPath = new SKPath();
            _originalPath.MoveTo(_firstPoint);
            _originalPath.AddPath(path);
        }

        /// <summary>
        /// Handle tests run only for manipulation; a hit records the handle in _movingDot or
        /// _movingCorner for the next gesture. Without a handle hit, the result is containment in
        /// the inflated rectangle, and it is false when selection is disabled.
        /// </summary>
        public bool HitTest(SKPoint location, bool forManipulation = true)
        {
            // Use manipulation or selection inflated path
            SKRect rect = forManipulation ? GetRectForManipulation() : GetRectForSelection();

            if (forManipulation)
            {
                if (AnnotationToolTypeExtensions.IsStraighTool(Tool))
                {
                    // Transform Path
                    List<SKPoint> mappedPoints = new List<SKPoint>()
                    {
                         Matrix.MapPoint(_originalPath.Points.First()),
                         Matrix.MapPoint(_originalPath.LastPoint),
                    };
                    for (int i = 0; i < mappedPoints.Count; i++)
                    {
                        SKPoint diffPoint = location - mappedPoints[i];
                        // The radius is 0.75 of the corner length of the manipulation rectangle.
                        // Index 0 is the first endpoint and 1 the last, cast to Dot.
                        float radius = PathContainerHelper.GetCornerLengthFromRect(GetRectForManipulation()) * RadiusRatio;

                        if ((float)Math.Sqrt((diffPoint.X * diffPoint.X) + (diffPoint.Y * diffPoint.Y)) < radius)
                        {
                            _movingDot = (Dot)i;
                            return true;
                        }
                    }
                }
                else
                {
                    // Transform Rectangle
                    List<SKPoint> rectPoints = new List<SKPoint>()
                    {
                         new SKPoint(rect.Left, rect.Top),
                         new SKPoint(rect.Right, rect.Top),
                         new SKPoint(rect.Right, rect.Bottom),
                         new SKPoint(rect.Left, rect.Bottom),
                    };
                    // The corner index follows the order top-left, top-right, bottom-right,
                    // bottom-left.
                    for (int i = 0; i < rectPoints.Count; i++)
                    {
                        SKPoint diffPoint = location - rectPoints[i];
                        float radius = PathContainerHelper.GetCornerLengthFromRect(GetRectForManipulation()) * RadiusRatio;

                        if ((float)Math.Sqrt((diffPoint.X * diffPoint.X) + (diffPoint.Y * diffPoint.Y)) < radius)
                        {
                            _movingCorner = (Corner)i;
                            return true;
                        }
                    }
                }
            }
            
            return SelectionEnabled && rect.Contains(location.X, location.Y);
        }

        public void ManageTouch(long id, TouchType type, SKPoint location, SKRect maxRect)
        {
            //Manage touches stay on pad (press, move, release)
            try
            {
                // Any exception, such as an unknown id or a duplicate press, is swallowed and the
                // event is ignored.
                switch (type)
                {
                    case TouchType.Pressed:
                        TouchDictionary.Add(id, new TouchManipulationInfo(location) { PreviousPoint = location, NewPoint = location });
                        // The stopwatch starts here for the later tap check.
                        TouchDictionary[id].StartWatch();

                        // These snapshots are taken on every press, so a second finger overwrites
                        // them.
                        pressedLocation = location;
                        pressedMatrix = Matrix;
                        SKRect pathRect;
                        using (SKPath pathCopy = new SKPath(Path))
                        {
                            pathCopy.Transform(Matrix);
                            pathRect = pathCopy.ComputeTightBounds();
                        }
                        // The pivot is the corner opposite the touch: with bounds (0,0,100,100)
                        // and a touch at (90,10), it is (0,100).
                        float pivotX = (location.X < pathRect.MidX) ? pathRect.Right : pathRect.Left;
                        float pivotY = (location.Y < pathRect.MidY) ? pathRect.Bottom : pathRect.Top;
                        pivotPoint = new SKPoint(pivotX, pivotY);
                        break;

                    case TouchType.Moved:
                        var touchInfo = TouchDictionary[id];
                        touchInfo.NewPoint = location;
                        // Text containers skip manipulation while CheckIsTap reports a tap, so a
                        // tap does not shift the text.
                        if (!(this is TextSKPathContainer) || !(TouchDictionary[id].CheckIsTap(location)))
                        {
                            GlobalManipulate();
                            UpdateManipulationContours();
                        }

                        // Only the offset since this event is applied next time.
                        touchInfo.PreviousPoint = touchInfo.NewPoint;
                        break;
                        
                    case TouchType.Released:
                        TouchDictionary[id].NewPoint = location;
                        if (!(this is TextSKPathContainer) || !(TouchDictionary[id].CheckIsTap(location)))
                        {
                            GlobalManipulate();
                            UpdateManipulationContours();
                        }
                        // Clearing the handles makes the next press default to moving unless
                        // HitTest sets a handle again.
                        _movingCorner = Corner.None;
                        _movingDot = Dot.None;
                        TouchDictionary.Remove(id);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        public bool AnyCurrentTouches()
        {
            return TouchDictionary.Any();
        }

        /// <summary>
        /// Sets both matrices, so the next gesture builds on this value; the angles are left as
        /// they were.
        /// </summary>
        public void SetMatrix(SKMatrix mat)
        {
            _currentMatrix = mat;
            Matrix = mat;
        }

        public SKRect GetRectForManipulation()
        {
            using (SKPath pathTransformed = new SKPath(Path))
            {
                pathTransformed.Transform(Matrix);

                // Tight bounds of the transformed path, grown by ManipulationInflate on every
                // side.
                var pathRect = pathTransformed.ComputeTightBounds();
                pathRect.Inflate(ManipulationInflate, ManipulationInflate);

                return pathRect;
            }
        }

        public SKRect GetRectForSelection()
        {
            using (SKPath pathTransformed = new SKPath(Path))
            {
                pathTransformed.Transform(Matrix);

                // GetBounds also covers control points. A side under 10 grows by 10 at each end,
                // so a horizontal line of height 0 becomes 20 tall.
                pathTransformed.GetBounds(out SKRect pathRect);
                pathRect.Inflate(pathRect.Width < 10 ? 10 : 0, pathRect.Height < 10 ? 10 : 0);
                return pathRect;
            }
        }

        public Tuple<SKPoint, SKPoint> GetStraightToolDots()
        {
            // Needs _originalPath set by SetOriginal; returns its first and last points in view
            // coordinates.
            SKPoint firstSKPoint = Matrix.MapPoint(_originalPath.Points.First());
            SKPoint lastSKPoint = Matrix.MapPoint(_originalPath.LastPoint);
            
            return new Tuple<SKPoint, SKPoint>(firstSKPoint, lastSKPoint);
        }

        //Draw path
        public virtual void DrawProgress(SKCanvas canvas, SKPaint paint)
        {
            this.Draw(canvas, paint);
        }

        public virtual void Draw(SKCanvas canvas, SKPaint paint = null, SKMatrix? matrix = null, int? angle = null)
        {
            using (SKPath updatedPath = new SKPath(Path))
            {
                updatedPath.Transform(matrix ?? Matrix);
                
                SKPaint realPaint = paint ?? Paint;

                // Style and join are written onto the paint in use, which may be the caller's
                // paint. Rectangles keep sharp corners; other shapes get round joins.
                realPaint.Style = SKPaintStyle.StrokeAndFill;
                realPaint.StrokeJoin = this.Tool == AnnotationToolType.Rectangle ? SKStrokeJoin.Miter : SKStrokeJoin.Round;

                PathContainerHelper.DrawPathOnCanvas(canvas, updatedPath, realPaint, AppliedInternalColor, AppliedExternalColor, Tool);

            }
        }

        public virtual bool CanBeErased(SKPoint point, SKPoint previousPoint)
        {
            // Erasing tests the stored Path through Matrix; subclasses can test a different path.
            return CanPathBeErased(Path, point, previousPoint);
        }

    }
}
