/*
 * Runs an interactive crop-and-rotate mode over the annotation editor's image. Entering the mode
 * copies the current image into a working container and snapshots every completed path's matrix.
 * Rotate re-renders the working image from the original. The paint handler redraws it, keeps the
 * crop rectangle and the snapshot matrices in step with the new on-screen rectangle, and draws the
 * mask, handles and thirds grid. Touches drag the crop rectangle by hit zone. Validation records
 * history, commits the cropped or rotated image and the adjusted matrices to the parent view
 * model, makes the result the new original and leaves the mode.
 */
using SolbeRia.Annotations.Helpers;
using SolbeRia.Annotations.History;
using SolbeRia.Annotations.Style;
using SolbeRia.Annotations.Tools;
using SolbeRia.Annotations.Utils;
using SolbeRia.Annotations.Wording;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeRia.Annotations.CropRotate
{
	public class CropRotateViewModel : AnnotationsHelperViewModelBase
	{
		private bool _isCropActivated;
		private bool _isCropRotateModeActivated;

		/// <summary>
		/// Hit-test radius passed to the crop rectangle's HitTest when a touch starts.
		/// </summary>
		protected const int Radius = 75;

		protected Rotation _currentRotation;
		/// <summary>
		/// Angle in degrees that the paint handler last adapted to. The CurrentRotation setter
		/// stores the old angle here and UpdateAnnotationPathsForRotation advances it, so a
		/// difference means the crop rect and matrices still need rotating.
		/// </summary>
		protected double _previousRotation;
		/// <summary>
		/// Working image shown while the mode is on; it holds the rotated copy while the parent's
		/// image stays unchanged until validation.
		/// </summary>
		protected SKImageContainer _cropRotateModeImageContainer;
		/// <summary>
		/// Canvas-pixel rectangle where the working image was last drawn; the crop rect uses the
		/// same space.
		/// </summary>
		protected SKRect _cropRotateDrawingRect;
		/// <summary>
		/// Created on the first paint in the mode and cleared again by GetAndResetCropRect.
		/// </summary>
		protected CroppingSKRect _croppingRect;
		/// <summary>
		/// Read as fractions of the drawing rectangle's width and height, and only when the crop
		/// rectangle is created.
		/// </summary>
		protected SKPoint? _cropCenteredPoint;

		/// <summary>
		/// Touches currently dragging the crop rectangle, keyed by touch id; ManageTouch admits one
		/// at a time.
		/// </summary>
		protected readonly Dictionary<long, TouchPoint> _touchCropPoints = new Dictionary<long, TouchPoint>();

		protected bool _needUpdateAfterRotation;

		/// <summary>
		/// Copy of each completed path's matrix keyed by path id. It is taken on entering the mode,
		/// rotated along with the image, and written back to the paths only on validation.
		/// </summary>
		protected Dictionary<int, SKMatrix> _cropMatrixes = new Dictionary<int, SKMatrix>();

		public virtual bool IsCropRotateModeActivated
		{
			get => _isCropRotateModeActivated;
			set
			{
				_isCropRotateModeActivated = value;
				OnPropertyChanged(nameof(IsCropRotateModeActivated));
				_annotationsVM.ResetGlobalMatrixCommand?.ChangeCanExecute();
				_annotationsVM.ChangeCanExecuteSecondaryActions();
			}
		}

		public bool IsCropActivated
		{
			get => _isCropActivated;
			set
			{
				_isCropActivated = value;
				OnPropertyChanged(nameof(IsCropActivated));
			}
		}

		public Rotation CurrentRotation
		{
			get => _currentRotation;
			set
			{
				// Must run before the assignment so the paint handler can see that the angle
				// changed.
				_previousRotation = CurrentRotation.GetAngleFromRotation();
				_currentRotation = value;
				OnPropertyChanged(nameof(CurrentRotation));
				OnPropertyChanged(nameof(IsRotated));
			}
		}

		public bool IsRotated => CurrentRotation != Rotation.ORIGINAL;

		public AnnotationsSkiaCanvasHelper CropCanvasHelper { get; set; }

		public List<AnnotationToolViewModel> CropRotateTools { get; set; }

		public List<AnnotationActionViewModel> CropRotateGlobalCommands { get; set; }

		public MutexCommand ValidateCropRotateModeCommand { get; set; }

		public MutexCommand ActivateCropCommand { get; set; }

		public MutexCommand RotateCommand { get; set; }

		public MutexCommand ToggleCropRotateModeCommand { get; set; }

		public CropRotateViewModel(AnnotationsViewModelBase annotVM, AnnotationsSkiaCanvasHelper cropHelper) : base(annotVM)
		{
			_annotationsVM = annotVM ?? throw new ArgumentNullException();
			CropCanvasHelper = cropHelper ?? throw new ArgumentNullException();

			ValidateCropRotateModeCommand = new MutexCommand(ValidateCropRotateImage, CanValidateCropRotate);
			ActivateCropCommand = new MutexCommand(ToggleCrop, () => _annotationsVM.CanCrop);
			RotateCommand = new MutexCommand(Rotate, () => _annotationsVM.CanRotate);
            ToggleCropRotateModeCommand = new MutexCommand(ToggleCropRotateMode, () => _annotationsVM.CanCrop || _annotationsVM.CanRotate);

            CropRotateTools = new List<AnnotationToolViewModel>
            {
                new AnnotationToolViewModel(AnnotationToolType.Crop, ActivateCropCommand),
                new AnnotationToolViewModel(AnnotationToolType.Rotate, RotateCommand)
            };

            // Cancel reuses the mode toggle, so cancelling just leaves the mode and drops the
            // working image.
            CropRotateGlobalCommands = new List<AnnotationActionViewModel>
            {
                new AnnotationActionViewModel(Wording.Annotations.cancel, '\uf00d'.ToString(), ToggleCropRotateModeCommand),
                new AnnotationActionViewModel(Wording.Annotations.validate, '\uf00c'.ToString(), ValidateCropRotateModeCommand)
            };
		}

		private void Rotate()
		{
			// Each press advances a quarter turn and wraps from 270 back to ORIGINAL, so the
			// Rotate tool is selected for any angle except 0.
			CurrentRotation = CurrentRotation.GetNext90Rotation();

            foreach (AnnotationToolViewModel tool in CropRotateTools)
            {
                if (tool.Value == AnnotationToolType.Rotate)
                {
					tool.IsSelected = CurrentRotation != Rotation.ORIGINAL;
                }
            }
         
			// Rotates the parent's original image by the full current angle rather than the
			// working image, so presses do not compound and four presses bring back the source.
			_cropRotateModeImageContainer.Image = CropRotateHelper.RotateBitmap(_annotationsVM.GetOriginalImage(), CurrentRotation);
			ValidateCropRotateModeCommand?.ChangeCanExecute();
			CropCanvasHelper.InvalidateCanvas();
		}

		private void ToggleCrop()
		{
            // When cropping is not allowed, nothing changes, not even the flag or the tool
            // selection.
            if (_annotationsVM.CanCrop)
            {
                IsCropActivated = !IsCropActivated;

                foreach (AnnotationToolViewModel tool in CropRotateTools)
                {
                    if (tool.Value == AnnotationToolType.Crop)
                    {
                        tool.IsSelected = IsCropActivated;
                    }
                }

                ValidateCropRotateModeCommand?.ChangeCanExecute();
                CropCanvasHelper.InvalidateCanvas();
            }
		}

		private void ValidateCropRotateImage()
		{
			// Recorded before the image is replaced, so the entry holds the pre-change image and
			// paths.
			_annotationsVM.History.Add(new ImageChangeHistory(_annotationsVM.ImageContainer.Image, _annotationsVM.GetCompletedPaths()));

			if (IsCropActivated)
			{
				// Both rectangles are in screen space; CropBitmapWithRect maps them onto the
				// working image's pixels.
				_annotationsVM.ImageContainer.Image = CropRotateHelper.CropBitmapWithRect(_cropRotateModeImageContainer.Image, _cropRotateDrawingRect, _croppingRect.Rect);
				_annotationsVM.NeedUpdateAfterCrop();
                _annotationsVM.isCropped = true;
            }
			else
			{
				_annotationsVM.ImageContainer.Image = _cropRotateModeImageContainer.Image;
			}
            
            _annotationsVM.isRotatedInCropMode = IsRotated;

			//update matrixes again for drawings after the crop
			foreach (var matrix in _cropMatrixes)
			{
				// The null-conditional call skips ids that match no current path.
				SKPathContainer path = _annotationsVM.GetCompletedPaths().FirstOrDefault(p => p.Id == matrix.Key);
				path?.SetMatrix(matrix.Value);
			}

			//update angles for text
			foreach (SKPathContainer path in _annotationsVM.GetCompletedPaths())
			{
				if (path is TextSKPathContainer textPath)
				{
					// Text containers keep their own angle in radians, so the turn is added there
					// too. This must read CurrentRotation before leaving the mode resets it to
					// ORIGINAL.
					textPath.CurrentAngle += (float)ManipulationHelper.DegreeToRad(CurrentRotation.GetAngleFromRotation());
				}
			}

			// Must come before ToggleCropRotateMode, whose exit branch reloads the working image
			// from the original image.
			_annotationsVM.SetOriginalImage(_annotationsVM.ImageContainer.Image);

			// With the mode on, as CanValidateCropRotate requires, this leaves the mode and resets
			// crop, tools and rotation.
			ToggleCropRotateMode();

			_annotationsVM.NoUpdateNeeded();
			_annotationsVM.UndoCommand?.ChangeCanExecute();
			_annotationsVM.ValidateCommand?.ChangeCanExecute();

			_annotationsVM.BackgroundCanvasHelper.InvalidateCanvas();
		}

		/// <summary>
		/// Validation needs something to commit: an active crop or a non-zero rotation.
		/// </summary>
		private bool CanValidateCropRotate() => IsCropRotateModeActivated && (IsCropActivated || CurrentRotation != Rotation.ORIGINAL);
	
		public void ToggleCropRotateMode()
		{
			IsCropRotateModeActivated = !IsCropRotateModeActivated;

			if (IsCropRotateModeActivated)
			{
				_annotationsVM.ResetToCleanBoard();

				_cropRotateModeImageContainer = new SKImageContainer(_annotationsVM.ImageContainer.Image);

				// Replaced on every entry, so matrices rotated during an earlier cancelled session
				// are dropped.
				_cropMatrixes = new Dictionary<int, SKMatrix>();
				foreach (SKPathContainer path in _annotationsVM.GetCompletedPaths())
				{
					_cropMatrixes.Add(path.Id, path.Matrix);
				}

				_croppingRect?.InitCropRect();

				// Turns crop on when it is off and cropping is allowed, so the mode opens with the
				// crop frame shown.
				ToggleCrop();
			}
			else
			{
				if (IsCropActivated)
				{
					ToggleCrop();
				}

				// Drops any rotation by reloading from the original image; after a validation,
				// this is the committed result.
				_cropRotateModeImageContainer.Image = _annotationsVM.GetOriginalImage();

				foreach (AnnotationToolViewModel tool in CropRotateTools)
				{
					tool.IsSelected = false;
				}

				CurrentRotation = Rotation.ORIGINAL;
				// Without this, leaving at 90° would leave _previousRotation at 90, and the next
				// paint would apply a rotation that never happened.
				_previousRotation = 0;
			}

			_annotationsVM.Style.ToggleParametersCommand?.ChangeCanExecute();
			_annotationsVM.CompletedCanvasHelper.InvalidateCanvas();
			CropCanvasHelper.InvalidateCanvas();
			_annotationsVM.MaskCanvasHelper.InvalidateCanvas();
		}

		public void OnCanvasCropViewPaintSurface(SKSurface surface, SKImageInfo info)
		{
			var canvas = surface.Canvas;
			canvas.Clear();

			if (IsCropRotateModeActivated)
			{
				SKRect previousDrawingRect = _cropRotateDrawingRect;
				// Fits and centres the working image in the canvas and returns where it landed.
				// The previous rect is kept to remap the crop rect and matrices.
				_cropRotateDrawingRect = BitmapHelper.DrawBitmap(canvas, _cropRotateModeImageContainer.Image, info.Rect, BitmapStretch.Uniform, BitmapAlignment.Center, BitmapAlignment.Center);

				bool cropRectChanged = !(_cropRotateDrawingRect.Equals(previousDrawingRect));
				bool rotationChanged = (CurrentRotation.GetAngleFromRotation() != _previousRotation);

				if (_croppingRect == null)
				{
					_croppingRect = new CroppingSKRect(_cropRotateDrawingRect);

					if (_cropCenteredPoint != null)
					{
						// Example: drawing rect (0,100,1000,700) with point (0.5,0.5) gives centre
						// (500,300) and a 600x360 crop, so (200,220,800,580). Near an edge the
						// clamp shrinks the rect instead of shifting it: x=0.1 gives left 0 and
						// right 400.
						var drawingRect = _cropRotateDrawingRect;
						float cropWidth = drawingRect.Width * .6f;
						float cropHeight = drawingRect.Height * .6f;
						SKPoint cropCenteredPoint = new SKPoint(_cropCenteredPoint.Value.X * drawingRect.Width, _cropCenteredPoint.Value.Y * drawingRect.Height);
						_croppingRect.Rect = new SKRect(
							Math.Max(0, cropCenteredPoint.X - cropWidth / 2) + drawingRect.Left,
							Math.Max(0, cropCenteredPoint.Y - cropHeight / 2) + drawingRect.Top,
							Math.Min(drawingRect.Width, cropCenteredPoint.X + cropWidth / 2) + drawingRect.Left,
							Math.Min(drawingRect.Height, cropCenteredPoint.Y + cropHeight / 2) + drawingRect.Top);
					}
				}
				else
				{
					// Bounds the crop rect by the new drawing rect before it is remapped.
					_croppingRect.SetMaxRect(_cropRotateDrawingRect);

					// Rotation is checked first because a quarter turn also changes the drawing
					// rect, and only the rotation remap swaps the axes.
					if (rotationChanged)
					{
						UpdateCropRectForRotation(previousDrawingRect);
					}
					else if (cropRectChanged)
					{
						UpdateCropRect(previousDrawingRect);
					}
				}

				if (rotationChanged)
				{
					// Runs after the crop remap and advances _previousRotation, so each rotation
					// is handled once.
					UpdateAnnotationPathsForRotation(previousDrawingRect, _cropRotateDrawingRect, _cropMatrixes);
				}

				// The snapshot matrices are passed while a rotation is pending or in effect;
				// otherwise null is passed.
				_annotationsVM.DrawCompletedPathOnCanvas(_annotationsVM.GetCompletedPaths(), canvas, rotationChanged || CurrentRotation != Rotation.ORIGINAL ? _cropMatrixes : null);

				if (IsCropActivated)
				{
					// Truncated to whole pixels for the region bounds.
					SKRectI rectI = new SKRectI(
						(int)_cropRotateDrawingRect.Left,
						(int)_cropRotateDrawingRect.Top,
						(int)_cropRotateDrawingRect.Right,
						(int)_cropRotateDrawingRect.Bottom);

					//clip region
					using (var fullRegion = new SKRegion())
					{
						//set full rect area
						fullRegion.SetRect(rectI);

						// XOR of the image area and the crop rect leaves the image area outside
						// the crop, which alone gets the clipping paint. Save and Restore keep
						// that clip off the frame drawn afterwards.
						using (var fillRegion = new SKRegion(fullRegion))
						using (var cropRegion = new SKRegion(fullRegion))
						{
							//set region to fill from drawing rect
							using (var path = new SKPath())
							{
								path.AddRect(_cropRotateDrawingRect);
								fillRegion.SetPath(path);
							}

							//set region to cut from crop rect
							using (var path = new SKPath())
							{
								if (_croppingRect == null)
								{
									_croppingRect = new CroppingSKRect(_cropRotateDrawingRect);
								}
								path.AddRect(_croppingRect.Rect);
								cropRegion.SetPath(path);
							}

							//combine all regions in one
							fillRegion.Op(cropRegion, SKRegionOperation.XOR);

							//save clip region
							canvas.Save();

							//clip zone
							canvas.ClipRegion(fillRegion, SKClipOperation.Intersect);

							//draw the mask in the clipped zone
							canvas.DrawPaint(SkiaPaintFactory.CropClippingPaint);

							//restore clipped zone
							canvas.Restore();
						}
					}

					var r = _croppingRect.Rect;
					using (SKPath path = new SKPath())
					using (SKPaint paint = SkiaPaintFactory.CroppingEdgesPaint)
					{
						path.AddRect(r);
						// The manipulation arrows are offset to the crop rect's centre.
						path.AddPath(PathContainerHelper.GetArrowsPathForManipulation(false), r.MidX, r.MidY);

						canvas.DrawPath(path, paint);
					}

					using (SKPaint paint = SkiaPaintFactory.CroppingCornersStroke)
					using (SKPath path = PathContainerHelper.GetCornersFromSKRect(r, paint.StrokeWidth, true))
					{
						canvas.DrawPath(path, paint);
					}

					using (SKPath path = CropRotateHelper.GetGridFromSKRect(r))
					using (SKPaint paint = SkiaPaintFactory.CroppingGridPaint)
					{
						canvas.DrawPath(path, paint);
					}
				}

				if (cropRectChanged)
				{
					// The mask canvas is redrawn only when the drawing rect moved or resized.
					_annotationsVM.MaskCanvasHelper.InvalidateCanvas();
				}
			}
		}

		public void InitOriginalImage(SKBitmap image)
		{
			_cropRotateModeImageContainer = new SKImageContainer(image);
		}

		public void InitCropCenteredPoint(SKPoint point)
		{
			// Takes effect only while no crop rect exists, that is, before the first paint or
			// after GetAndResetCropRect.
			_cropCenteredPoint = point;
		}

		public SKRect GetDrawingRect() => _cropRotateDrawingRect;

		public void ResetRotation()
		{
			CurrentRotation = Rotation.ORIGINAL;
			_previousRotation = 0;
		}

		/// <summary>
		/// Clearing it makes the next paint rebuild the crop rect from the drawing rect and the
		/// centred point.
		/// </summary>
		public SKRect GetAndResetCropRect()
		{
			SKRect result = _croppingRect.Rect;
			_croppingRect = null;
			return result;
		}

		/// <summary>
		/// Same crop as validation, without touching history or the parent's image.
		/// </summary>
		public SKBitmap CropBitmap() => CropRotateHelper.CropBitmapWithRect(_cropRotateModeImageContainer.Image, _cropRotateDrawingRect, _croppingRect.Rect);

		private void UpdateAnnotationPathsForRotation(SKRect previousRect, SKRect currentRect, Dictionary<int, SKMatrix> matrixes)
		{
			int value = CurrentRotation.GetAngleFromRotation();

			// Width and height are swapped because a quarter turn maps the old height onto the new
			// width. For example, 400x300 turned and fitted as 225x300 gives 225/300 = 0.75 and
			// 300/400 = 0.75.
			float scaleWidth = currentRect.Width / previousRect.Height;
			float scaleHeight = currentRect.Height / previousRect.Width;

			// The rotation step uses Math.Max to force at least 90°: going from 270 back to
			// ORIGINAL gives 0 - 270 = -270, which becomes 90.
			for (int i = 0; i < matrixes.Count; i++)
			{
				//get matrix from path
				var matrix = matrixes.Values.ElementAt(i);

				//put drawing to origin (0,0)
				SKMatrix.PostConcat(ref matrix, SKMatrix.MakeTranslation(-previousRect.Left, -previousRect.Top));

				//rotate drawing
				SKMatrix.PostConcat(ref matrix, SKMatrix.MakeRotationDegrees((float)Math.Max(value - _previousRotation, 90), currentRect.MidX - previousRect.Left, currentRect.MidY - previousRect.Top));

				//put image to top left corner
				SKMatrix.PostConcat(ref matrix, SKMatrix.MakeTranslation((previousRect.Height - previousRect.Width) / 2, (previousRect.Width - previousRect.Height)  / 2));

				//scale drawing
				SKMatrix.PostConcat(ref matrix, SKMatrix.MakeScale(scaleWidth, scaleHeight));

				//put drawing to good position after scale and rotate
				SKMatrix.PostConcat(ref matrix, SKMatrix.MakeTranslation(currentRect.Left, currentRect.Top));

				matrixes[matrixes.ElementAt(i).Key] = matrix;
			}

			// Marks the rotation as handled so the next paint does not apply it again.
			_previousRotation = value;
		}

		private void UpdateCropRect(SKRect previousRect)
		{
			// Scales the crop rect proportionally: drawing rect (0,0,400,300) growing to
			// (0,0,800,600) turns crop (100,50,200,150) into (200,100,400,300).
			float scaleWidth = _cropRotateDrawingRect.Width / previousRect.Width;
			float scaleHeight = _cropRotateDrawingRect.Height / previousRect.Height;

			var previousCropRect = _croppingRect.Rect;
			var currentCropRect = _croppingRect.Rect;
			currentCropRect.Top = (previousCropRect.Top - previousRect.Top) * scaleHeight + _cropRotateDrawingRect.Top;
			currentCropRect.Left = (previousCropRect.Left - previousRect.Left) * scaleWidth + _cropRotateDrawingRect.Left;
			currentCropRect.Right = previousCropRect.Width * scaleWidth + currentCropRect.Left;
			currentCropRect.Bottom = previousCropRect.Height * scaleHeight + currentCropRect.Top;

			_croppingRect.Rect = currentCropRect;
		}

		private void UpdateCropRectForRotation(SKRect previousRect)
		{
			// Maps the crop rect through a clockwise quarter turn: distance from the old left
			// becomes distance from the new top, and distance from the old bottom becomes distance
			// from the new left. With scale 1 and an old 400x300 rect, crop (100,50,200,150)
			// becomes (150,100,250,200).
			float scaleWidth = _cropRotateDrawingRect.Width / previousRect.Height;
			float scaleHeight = _cropRotateDrawingRect.Height / previousRect.Width;

			var previousCropRect = _croppingRect.Rect;
			var currentCropRect = _croppingRect.Rect;
			currentCropRect.Top = (previousCropRect.Left - previousRect.Left) * scaleHeight + _cropRotateDrawingRect.Top;
			currentCropRect.Left = (previousRect.Bottom - previousCropRect.Bottom) * scaleWidth + _cropRotateDrawingRect.Left;
			currentCropRect.Right = previousCropRect.Height * scaleHeight + currentCropRect.Left;
			currentCropRect.Bottom = previousCropRect.Width * scaleWidth + currentCropRect.Top;

			_croppingRect.Rect = currentCropRect;
		}

		public void ManageTouch(long touchId, TouchType touchType, SKPoint location)
		{
			// Converted to canvas pixels for the crop rect; the parent receives the unconverted
			// location.
			var realLocation = CropCanvasHelper.ConvertToPixel(location);

			if (IsCropRotateModeActivated)
			{
				// With crop off, touches in the mode are ignored instead of being passed to the
				// annotations.
				if (!IsCropActivated)
				{
					return;
				}

				switch (touchType)
				{
					// A second finger is ignored while one is dragging.
					case TouchType.Pressed when _touchCropPoints.Any():
						return;
					case TouchType.Pressed:
						var touchedZone = _croppingRect.HitTest(realLocation, Radius);
						// A touch that hits neither the rect nor a handle starts no drag.
						if (touchedZone == TouchZone.None)
						{
							return;
						}

						// The offset keeps the handle from jumping under the finger. For example,
						// corner (100,100) grabbed at (110,95) stores (10,-5), so a finger at
						// (150,140) puts the corner at (140,145).
						var touchPoint = new TouchPoint
						{
							Zone = touchedZone,
							Offset = realLocation - touchedZone.GetPointFromRect(_croppingRect.Rect)
						};
						_touchCropPoints.Add(touchId, touchPoint);
						break;
					// Moves and releases from untracked touches match no case and are ignored.
					case TouchType.Moved when _touchCropPoints.ContainsKey(touchId):
						var point = _touchCropPoints[touchId];
						_croppingRect.MoveCorner(point.Zone, realLocation - point.Offset);
						CropCanvasHelper.InvalidateCanvas();
						break;
					case TouchType.Released when _touchCropPoints.ContainsKey(touchId):
						_touchCropPoints.Remove(touchId);
						break;
				}
			}
			else
			{
				_annotationsVM.ManageTouch(touchId, touchType, location);
			}
		}
	}
}
