// The host's part for the annotations library: four offscreen canvas views, the picture named
// first, a few strokes, a text, the timestamp and a crop, then the validated picture written to
// the file named second.
using System;
using System.IO;
using AnnotationsExample;
using SkiaSharp;
using SolbeRia.Annotations;
using SolbeRia.Annotations.Tools;
using SolbeRia.Annotations.Utils;

// All four canvases get the same width, height and third argument, so the view model's layers
// share one coordinate space.
var background = new OffscreenCanvas(800, 600, 2);
var completed = new OffscreenCanvas(800, 600, 2);
var mask = new OffscreenCanvas(800, 600, 2);
var crop = new OffscreenCanvas(800, 600, 2);
var vm = new AnnotationsViewModelBase(SKBitmap.Decode(args[0]), background, completed, mask, crop);
background.Paint = vm.OnBackgroundCanvasPaintSurface;
completed.Paint = vm.OnCompletedCanvasPaintSurface;
mask.Paint = vm.OnMaskCanvasPaintSurface;
crop.Paint = vm.CropRotate.OnCanvasCropViewPaintSurface;
// Redraws all four canvases. Stroke calls it after every touch, so each step of a stroke is drawn
// before the next one arrives.
void Render()
{
    background.Render();
    mask.Render();
    crop.Render();
    completed.Render();
}
void Stroke(params (float x, float y)[] points)
{
    for (int i = 0; i < points.Length; i++)
    {
        // The first point is sent as Pressed, the last as Released and the rest as Moved, all as
        // touch 1. Four points give Pressed, Moved, Moved, Released, and the two equal text points
        // give a press and a release on one spot. A single point would be only a press, because
        // index 0 is checked first.
        var type = i == 0 ? TouchType.Pressed : i == points.Length - 1 ? TouchType.Released : TouchType.Moved;
        vm.ManageTouch(1, type, new SKPoint(points[i].x, points[i].y));
        Render();
    }
}
Render();

vm.CurrentTool = AnnotationToolType.Pencil;
Stroke((60, 60), (90, 100), (120, 70), (150, 110));
vm.CurrentTool = AnnotationToolType.Rectangle;
Stroke((200, 60), (250, 100), (300, 140));
vm.CurrentTool = AnnotationToolType.Arrow;
Stroke((80, 250), (150, 200), (220, 160));
vm.CurrentTool = AnnotationToolType.Text;
Stroke((240, 200), (240, 200));
vm.SetText("Crack here");
Render();
Console.WriteLine($"annotations: {vm.GetCompletedPaths().Count}");

vm.Horodatage.ActivateHorodatageCommand.Execute(null);
Render();

vm.CropRotate.ToggleCropRotateModeCommand.Execute(null);
Render();
// Drags the crop frame's top-left corner 30 view units right and down.
SKPoint corner = vm.CropRotate.GetDrawingRect().Location;
// With the drawing rect at (0, 0) and 800 by 600, this start point is (40, 30), and the stroke
// then moves 15 and then 30 units from it.
var frameCorner = new SKPoint((corner.X + 0.1f * vm.CropRotate.GetDrawingRect().Width) / 2, (corner.Y + 0.1f * vm.CropRotate.GetDrawingRect().Height) / 2);
Stroke((frameCorner.X, frameCorner.Y), (frameCorner.X + 15, frameCorner.Y + 15), (frameCorner.X + 30, frameCorner.Y + 30));
vm.CropRotate.ValidateCropRotateModeCommand.Execute(null);
Render();

// This handler is attached before ValidateCommand runs. On an error it prints the exception and
// writes nothing; otherwise it writes the data and decodes the saved file back to report its size.
vm.PictureValidated += (s, picture) =>
{
    if (picture.ErrorException != null)
    {
        Console.WriteLine($"failed: {picture.ErrorException}");
        return;
    }
    File.WriteAllBytes(args[1], picture.Data.ToArray());
    using var result = SKBitmap.Decode(args[1]);
    Console.WriteLine($"picture: {result.Width} x {result.Height}, changes: {picture.Changes}");
};
vm.ValidateCommand.Execute(null);
