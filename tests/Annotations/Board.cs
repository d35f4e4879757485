using System.Linq;
using AnnotationsExample;
using SkiaSharp;
using SolbeRia.Annotations;
using SolbeRia.Annotations.Tools;
using SolbeRia.Annotations.Utils;

namespace Tests.Annotations
{
    /// <summary>
    /// The annotation page as a host sets it up: an 800 x 600 white picture on four 800 x 600
    /// offscreen canvases at density 1, so view units are pixels and the picture fills them; a
    /// larger picture of the same shape is shown scaled down.
    /// </summary>
    internal class Board
    {
        public readonly OffscreenCanvas Background = new OffscreenCanvas(800, 600, 1);
        public readonly OffscreenCanvas Completed = new OffscreenCanvas(800, 600, 1);
        public readonly OffscreenCanvas Mask = new OffscreenCanvas(800, 600, 1);
        public readonly OffscreenCanvas Crop = new OffscreenCanvas(800, 600, 1);
        public readonly AnnotationsViewModelBase Vm;

        public Board(int pictureWidth = 800, int pictureHeight = 600)
        {
            var picture = new SKBitmap(pictureWidth, pictureHeight);
            picture.Erase(SKColors.White);
            Vm = new AnnotationsViewModelBase(picture, Background, Completed, Mask, Crop);
            Background.Paint = Vm.OnBackgroundCanvasPaintSurface;
            Completed.Paint = Vm.OnCompletedCanvasPaintSurface;
            Mask.Paint = Vm.OnMaskCanvasPaintSurface;
            Crop.Paint = Vm.CropRotate.OnCanvasCropViewPaintSurface;
            Render();
        }

        public void Render()
        {
            Background.Render();
            Mask.Render();
            Crop.Render();
            Completed.Render();
        }

        public void Touch(long id, TouchType type, float x, float y)
        {
            Vm.ManageTouch(id, type, new SKPoint(x, y));
            Render();
        }

        /// <summary>
        /// One finger pressed at the first point, moved through the others and lifted at the last.
        /// </summary>
        public void Stroke(params (float x, float y)[] points)
        {
            Touch(1, TouchType.Pressed, points[0].x, points[0].y);
            foreach (var (x, y) in points.Skip(1))
            {
                Touch(1, TouchType.Moved, x, y);
            }
            Touch(1, TouchType.Released, points.Last().x, points.Last().y);
        }

        public SKPathContainer Draw(AnnotationToolType tool, params (float x, float y)[] points)
        {
            Vm.CurrentTool = tool;
            Stroke(points);
            Vm.CurrentTool = AnnotationToolType.Hand;
            return Vm.GetCompletedPaths().Last();
        }

        public SKPictureData Validate()
        {
            SKPictureData result = null;
            Vm.PictureValidated += (s, data) => result = data;
            Vm.ValidateCommand.Execute(null);
            return result;
        }
    }
}
