/*
 * Snapshots the bitmap and every path's matrix and stroke size, keyed by Id, and restores them on
 * rollback.
 */
using SolbeRia.Annotations.Tools;
using System.Collections.Generic;
using SkiaSharp;

namespace SolbeRia.Annotations.History
{
    public class ImageChangeHistory : IAnnotationHistory
    {
        public struct ImageChangeInfo
        {
            public SKMatrix Matrix { get; set; }

            public float StrokeSize { get; set; }
        }

        private readonly Dictionary<int, ImageChangeInfo> _previousInfos;

        private readonly SKBitmap _previousImage;

        public ImageChangeHistory(SKBitmap image, List<SKPathContainer> paths)
        {
            // Copy gives a separate bitmap, so later drawing on the live image does not alter the
            // snapshot.
            _previousImage = image.Copy();
            _previousInfos = new Dictionary<int, ImageChangeInfo>();

            foreach (var p in paths)
            {
                // Dictionary.Add throws if two paths share an Id.
                _previousInfos.Add(
                    p.Id,
                    new ImageChangeInfo
                    {
                        Matrix = p.Matrix,
                        StrokeSize = p.StrokeSize
                    });
            }
        }

        public void RollBack(ref List<SKPathContainer> currentPaths, SKImageContainer image)
        {
            image.Image = this._previousImage;

            foreach (var p in currentPaths)
            {
                // Paths added after the snapshot have no entry and are left as they are.
                if (_previousInfos.ContainsKey(p.Id))
                {
                    var pInfo = _previousInfos[p.Id];
                    p.SetMatrix(pInfo.Matrix);
                    p.StrokeSize = pInfo.StrokeSize;
                }
            }
        }
    }
}
