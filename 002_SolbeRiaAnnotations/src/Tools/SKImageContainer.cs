/*
 * Keeps a bitmap together with a view transform that touch gestures edit. ManageTouch records each
 * touch id with its previous and new position. On every move or release it calls Manipulate, which
 * turns the tracked touches into one step, appends that step to the accumulated transform and
 * clamps the scale between 0.5 and 5. Matrix and _currentMatrix always hold the same value.
 * SetMatrix replaces both, and later gestures build on that value. A touch must be Pressed before
 * it can be Moved or Released.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SkiaSharp;
using SolbeRia.Annotations.Helpers;
using SolbeRia.Annotations.Utils;

namespace SolbeRia.Annotations.Tools
{
    public class SKImageContainer
    {
        #region Fields

        const float MinimumScale = 0.5f;
        const float MaximumScale = 5.0f;
        float _currentAngle = 0;
        SKPoint rotatePivotPoint;
        /// <summary>
        /// Open touches by id. Each entry is changed in place, so Manipulate sees a new point as
        /// soon as ManageTouch stores it. Entries are removed on release.
        /// </summary>
        readonly Dictionary<long, TouchManipulationInfo> _touchDictionary = new Dictionary<long, TouchManipulationInfo>();
        #endregion

        #region Properties
        public SKBitmap Image { get; set; }

        public SKMatrix Matrix { get; private set; } = SKMatrix.MakeIdentity();

        SKMatrix _currentMatrix = SKMatrix.MakeIdentity();
        #endregion

        #region Constructor
        public SKImageContainer(SKBitmap image)
        {
            Image = image;
        }
        #endregion



        private void Manipulate(SKRect rect)
        {
            TouchManipulationInfo[] touchTab = new TouchManipulationInfo[_touchDictionary.Count];
            _touchDictionary.Values.CopyTo(touchTab, 0);

            //Init all matrixes
            SKMatrix globalMatrixSimulated = SKMatrix.MakeIdentity();

            if (touchTab.Length == 1)
            {
                SKPoint previousPoint = touchTab[0].PreviousPoint;
                SKPoint newPoint = touchTab[0].NewPoint;

                globalMatrixSimulated = ManipulationHelper.OneFingerManipulate(previousPoint, newPoint).Matrix;
            }
            else if (touchTab.Length >= 2)
            {
                // The first touch is the pivot if it did not move in this event, otherwise the
                // second one is. Only the first two entries in dictionary order are used, so a
                // third finger has no effect.
                int indexPivotPoint = touchTab[0].NewPoint == touchTab[0].PreviousPoint ? 0 : 1;
                rotatePivotPoint = touchTab[indexPivotPoint].NewPoint;

                // The moving finger's old and new positions drive the zoom around the pivot; false
                // leaves out the rotation, so the picture is never turned.
                ManipulationResult manipulation = ManipulationHelper.TwoFingerManipulate(touchTab[1 - indexPivotPoint].PreviousPoint, touchTab[1 - indexPivotPoint].NewPoint, rotatePivotPoint, false);

                globalMatrixSimulated = manipulation.Matrix;
                _currentAngle += manipulation.Angle;
                // Wraps the running angle to less than one turn in magnitude. Float % keeps the
                // sign of the dividend, so a negative angle stays negative.
                _currentAngle %= (float)(Math.PI * 2);
            }

            //Apply newMatrix to a clone
            SKMatrix clone = _currentMatrix;
            // PostConcat applies the step after the accumulated transform, so the step acts in
            // screen coordinates.
            SKMatrix.PostConcat(ref clone, globalMatrixSimulated);

            // Limit the scale ratio for pinch and zoom
            if (clone.ScaleX > MaximumScale || clone.ScaleY > MaximumScale)
            {
                // This factor brings an oversized axis back to 5: ScaleX 6 gives 5/6, about 0.83,
                // while an axis at or under 5 gets 1. The correction scales about
                // rotatePivotPoint, the pivot kept from the latest two-finger step.
                var scaleX = MaximumScale / Math.Max(clone.ScaleX, MaximumScale);
                var scaleY = MaximumScale / Math.Max(clone.ScaleY, MaximumScale);
                SKMatrix.PostConcat(ref clone, SKMatrix.MakeScale(scaleX, scaleY, rotatePivotPoint.X, rotatePivotPoint.Y));
            }
            else if (clone.ScaleX < MinimumScale || clone.ScaleY < MinimumScale)
            {
                // This is the mirror case: ScaleX 0.25 gives 0.5/0.25 = 2, which lifts it to 0.5,
                // while an axis at or above 0.5 gets 1.
                var scaleX = MinimumScale / Math.Min(clone.ScaleX, MinimumScale);
                var scaleY = MinimumScale / Math.Min(clone.ScaleY, MinimumScale);
                SKMatrix.PostConcat(ref clone, SKMatrix.MakeScale(scaleX, scaleY, rotatePivotPoint.X, rotatePivotPoint.Y));
            }

            _currentMatrix = clone;

            Matrix = clone;
        }

        /// <summary>
        /// Replaces the accumulated transform outright; the next gesture step is appended to this
        /// matrix.
        /// </summary>
        public void SetMatrix(SKMatrix matrix)
        {
            _currentMatrix = matrix;
            Matrix = matrix;
        }

        /// <summary>
        /// A Moved or Released for an unknown id, or a second Pressed with the same id, throws
        /// inside the try. The exception is swallowed and the transform is left unchanged.
        /// </summary>
        public void ManageTouch(long id, TouchType type, SKPoint location, SKRect maxRect)
        {
            //Manage touches stay on pad (press, move, release)
            try
            {
                switch (type)
                {
                    case TouchType.Pressed:
                        _touchDictionary.Add(id, new TouchManipulationInfo() { PreviousPoint = location, NewPoint = location });
                        break;

                    case TouchType.Moved:
                        // touchInfo is the stored entry itself, so setting NewPoint here is what
                        // Manipulate reads.
                        var touchInfo = _touchDictionary[id];
                        touchInfo.NewPoint = location;

                        Manipulate(maxRect);

                        // Moving the new point into PreviousPoint after Manipulate makes the next
                        // move apply only the offset since this event.
                        touchInfo.PreviousPoint = touchInfo.NewPoint;
                        break;

                    case TouchType.Released:
                        // An empty location leaves NewPoint at the last moved position. The final
                        // Manipulate runs while the touch is still counted, and only then is the
                        // entry removed.
                        if (!location.IsEmpty)
                        {
                            _touchDictionary[id].NewPoint = location;
                        }

                        Manipulate(maxRect);
                        _touchDictionary.Remove(id);

                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        public bool AnyCurrentTouches()
        {
            return _touchDictionary.Any();
        }
    }
}
