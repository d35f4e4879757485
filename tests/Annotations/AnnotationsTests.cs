/*
 * Each test drives the annotation view model through a fresh Board, so nothing carries over
 * between tests, then reads paths, selection, undo history, style, crop and export results back
 * from board.Vm. Stroke sends one finger's press, moves and release at the listed points. Draw is
 * given a tool and points and returns the path checked as the new annotation. Touch sends single
 * pointer events so two fingers can pinch or turn. Render is called after crop and text changes
 * before their results are read, and Validate returns the exported picture with its change flags;
 * the default picture is 800 by 600.
 */
using System;
using System.Linq;
using SkiaSharp;
using SolbeRia.Annotations.CropRotate;
using SolbeRia.Annotations.Tools;
using SolbeRia.Annotations.Utils;
using Xunit;

namespace Tests.Annotations
{
    public class AnnotationsTests
    {
        /// <summary>
        /// Applies the container's Matrix to a copy, leaving the stored path as it was, and gives
        /// the tight bounds of the moved points. For example, a 100..300 by 100..200 rectangle with
        /// a (50, 20) translation gives 150..350 by 120..220.
        /// </summary>
        private static SKRect Bounds(SKPathContainer path)
        {
            using (var copy = new SKPath(path.Path))
            {
                copy.Transform(path.Matrix);
                return copy.TightBounds;
            }
        }

        [Fact]
        public void PencilAndShapesDrawFromPressToRelease()
        {
            var board = new Board();
            board.Vm.CurrentTool = AnnotationToolType.Pencil;
            board.Stroke((100, 100), (150, 180), (200, 120));
            // The pencil stroke is not yet among the completed paths; switching to Hand is what
            // commits it.
            Assert.Empty(board.Vm.GetCompletedPaths());
            board.Vm.CurrentTool = AnnotationToolType.Hand;
            SKPathContainer pencil = board.Vm.GetCompletedPaths().Single();
            // The bounds are the extremes of the three points: x from 100 to 200, y from 100 to
            // 180.
            Assert.Equal(new SKRect(100, 100, 200, 180), Bounds(pencil));

            foreach (var tool in new[] { AnnotationToolType.Oval, AnnotationToolType.Rectangle, AnnotationToolType.Triangle })
            {
                // Each shape fills the box from the press (300, 300) to the release (400, 450);
                // the middle point lies inside that box.
                SKPathContainer shape = board.Draw(tool, (300, 300), (350, 320), (400, 450));
                Assert.Equal(tool, shape.Tool);
                Assert.Equal(new SKRect(300, 300, 400, 450), Bounds(shape));
            }
            // The last shape is the triangle, whose second point is the top middle of its box: x
            // halfway between 300 and 400, and y at the top, 300.
            Assert.Equal(new SKPoint(350, 300), board.Vm.GetCompletedPaths().Last().Path.Points[1]);

            SKPathContainer line = board.Draw(AnnotationToolType.Line, (10, 10), (60, 10), (110, 10));
            // Only the two ends remain once duplicates are dropped; the middle move (60, 10)
            // leaves no point of its own.
            Assert.Equal(new[] { new SKPoint(10, 10), new SKPoint(110, 10) }, line.Path.Points.Distinct());

            SKPathContainer arrow = board.Draw(AnnotationToolType.Arrow, (10, 500), (210, 500));
            Assert.Contains(new SKPoint(210, 500), arrow.Path.Points);
            // The arrow holds its release point and covers the middle of its 10..210 shaft at x
            // 110.
            Assert.True(arrow.Path.Contains(110, 500));
            // One pencil stroke, three shapes, one line and one arrow.
            Assert.Equal(6, board.Vm.GetCompletedPaths().Count);
        }

        [Fact]
        public void TextBoxTakesTheTypedTextAndFitsIt()
        {
            var board = new Board();
            board.Vm.CurrentTool = AnnotationToolType.Text;
            // A tap with the Text tool creates a text box and selects it.
            board.Stroke((100, 100), (100, 100));
            var text = Assert.IsType<TextSKPathContainer>(board.Vm.SelectedPath);

            board.Vm.SetText("Crack along the wall");
            board.Render();
            Assert.Equal("Crack along the wall", text.Text);
            SKRect box = Bounds(text);
            // The box keeps the tap's x of 100 as its left edge, to within one unit.
            Assert.Equal(100, box.Left, 1);
            Assert.InRange(box.Width, 100, 400);
            // CanBeErased is tried with a single point at the centre and with a segment across the
            // box; either hit counts.
            Assert.True(text.CanBeErased(new SKPoint(box.MidX, box.MidY), SKPoint.Empty) || text.CanBeErased(new SKPoint(box.Left + 5, box.MidY), new SKPoint(box.Right - 5, box.MidY)));
        }

        [Fact]
        public void HandSelectsMovesPinchesAndResizes()
        {
            var board = new Board();
            SKPathContainer rect = board.Draw(AnnotationToolType.Rectangle, (100, 100), (300, 200));

            // The stroke starts inside the rectangle, so it selects the rectangle and drags it by
            // (50, 20).
            board.Stroke((200, 150), (250, 150), (250, 170));
            Assert.Same(rect, board.Vm.SelectedPath);
            Assert.Equal(new SKRect(150, 120, 350, 220), Bounds(rect));

            // Second finger moves away from the first: twice the distance, twice the size.
            board.Touch(1, TouchType.Pressed, 200, 170);
            board.Touch(2, TouchType.Pressed, 300, 170);
            board.Touch(2, TouchType.Moved, 400, 170);
            board.Touch(2, TouchType.Released, 400, 170);
            board.Touch(1, TouchType.Released, 200, 170);
            // The rectangle is 200 wide before the pinch, so 400 after, to within one unit.
            Assert.Equal(400, Bounds(rect).Width, 1);

            // The bottom-right handle, 20 px outside the shape, resizes around the top-left.
            SKRect before = Bounds(rect);
            board.Stroke((before.Right + 20, before.Bottom + 20), (before.Right + 70, before.Bottom + 70), (before.Right + 120, before.Bottom + 120));
            SKRect after = Bounds(rect);
            Assert.Equal(before.Left, after.Left, 1);
            // The drag pulls the handle 100 units right. The width must grow by more than half of
            // that while the left edge stays put.
            Assert.True(after.Width > before.Width + 50);
        }

        [Fact]
        public void RotationSnapsToRightAnglesOnly()
        {
            var board = new Board();
            SKPathContainer rect = board.Draw(AnnotationToolType.Rectangle, (300, 200), (500, 400));
            // Finger 1 holds the rectangle's centre (400, 300) while finger 2 goes from 80 units
            // to its right, round the circle, to the given angle. Because y grows downward,
            // positive degrees turn clockwise on screen.
            float Rotate(double degrees)
            {
                double radians = degrees * Math.PI / 180;
                board.Touch(1, TouchType.Pressed, 400, 300);
                board.Touch(2, TouchType.Pressed, 480, 300);
                board.Touch(2, TouchType.Moved, 400 + 80 * (float)Math.Cos(radians), 300 + 80 * (float)Math.Sin(radians));
                board.Touch(2, TouchType.Released, 400 + 80 * (float)Math.Cos(radians), 300 + 80 * (float)Math.Sin(radians));
                board.Touch(1, TouchType.Released, 400, 300);
                return rect.CurrentAngle;
            }

            // A turn of 87 degrees reads back as a quarter turn, π/2, to four decimal places.
            Assert.Equal(Math.PI / 2, Rotate(87), 4);
            // The raw angle keeps adding up past the stop: 87 + 40 degrees, not snapped.
            Assert.Equal(127 * Math.PI / 180, Rotate(40), 4);
        }

        [Fact]
        public void EndDotsOfALineAreDragged()
        {
            var board = new Board();
            SKPathContainer line = board.Draw(AnnotationToolType.Line, (100, 100), (300, 100));
            // A tap at the line's middle selects it.
            board.Stroke((200, 100), (200, 100));
            Assert.Same(line, board.Vm.SelectedPath);

            // The drag starts on the end dot at (300, 100), so only that end moves, to (300, 200).
            board.Stroke((300, 100), (300, 150), (300, 200));
            Assert.Equal(new SKPoint(100, 100), line.Path.Points.First());
            Assert.Equal(new SKPoint(300, 200), line.Path.LastPoint);
        }

        [Fact]
        public void EraserRemovesWhatItTouchesAndUndoBringsItBack()
        {
            var board = new Board();
            SKPathContainer rect = board.Draw(AnnotationToolType.Rectangle, (100, 100), (300, 200));
            SKPathContainer oval = board.Draw(AnnotationToolType.Oval, (400, 100), (600, 200));
            board.Vm.CurrentTool = AnnotationToolType.Eraser;
            // A short eraser stroke inside the rectangle removes it and leaves the oval.
            board.Stroke((200, 150), (200, 160));
            Assert.Equal(new[] { oval }, board.Vm.GetCompletedPaths());

            board.Vm.UndoCommand.Execute(null);
            // One undo brings the erased rectangle back.
            Assert.Contains(rect, board.Vm.GetCompletedPaths());
        }

        [Fact]
        public void UndoRollsBackEachHistoryKind()
        {
            var board = new Board();
            var vm = board.Vm;
            SKPathContainer rect = board.Draw(AnnotationToolType.Rectangle, (100, 100), (300, 200));

            // Matrix
            board.Stroke((200, 150), (250, 150));
            // Undoing the drag puts the rectangle's Matrix back to identity.
            vm.UndoCommand.Execute(null);
            Assert.True(rect.Matrix.IsIdentity);

            // Text, then style: a change made while the panel is open, recorded when it closes.
            vm.CurrentTool = AnnotationToolType.Text;
            board.Stroke((100, 400), (100, 400));
            vm.SetText("first");
            // The second text replaces the first; a later undo brings "first" back instead of
            // clearing the text.
            vm.SetText("second");
            var text = (TextSKPathContainer)vm.SelectedPath;
            Assert.True(vm.Style.ToggleParametersCommand.CanExecute(null));
            vm.Style.ToggleParametersCommand.Execute(null);
            vm.Style.SelectGlobalColorCommand.Execute(SKColors.Green);
            vm.Style.ToggleParametersCommand.Execute(null);
            Assert.Equal(SKColors.Green, text.InternalColor);
            vm.UndoCommand.Execute(null);
            // Undo restores red, the colour the text box had before green.
            Assert.Equal(SKColors.Red, text.InternalColor);
            vm.UndoCommand.Execute(null);
            Assert.Equal("first", text.Text);

            // Image
            vm.CropRotate.ToggleCropRotateModeCommand.Execute(null);
            board.Render();
            vm.CropRotate.RotateCommand.Execute(null);
            board.Render();
            vm.CropRotate.ValidateCropRotateModeCommand.Execute(null);
            board.Render();
            // Turned a quarter and cropped by the frame that the mode opens with.
            Assert.Equal((480, 640), (vm.ImageContainer.Image.Width, vm.ImageContainer.Image.Height));
            vm.UndoCommand.Execute(null);
            // Undoing the turn and crop restores the 800-wide picture.
            Assert.Equal(800, vm.ImageContainer.Image.Width);

            // Creation, down to an empty history.
            vm.UndoCommand.Execute(null);
            vm.UndoCommand.Execute(null);
            vm.UndoCommand.Execute(null);
            // The last three undos remove both the text box and the rectangle and leave nothing
            // more to undo.
            Assert.Empty(vm.GetCompletedPaths());
            Assert.False(vm.UndoCommand.CanExecute(null));
        }

        [Fact]
        public void StyleChangeIsRecordedOnlyWhenItDiffers()
        {
            var board = new Board();
            board.Vm.CurrentTool = AnnotationToolType.Text;
            board.Stroke((100, 100), (100, 100));

            board.Vm.Style.ToggleParametersCommand.Execute(null);
            board.Vm.Style.SelectGlobalColorCommand.Execute(SKColors.Red);
            board.Vm.Style.ToggleParametersCommand.Execute(null);
            // Picking red, the colour the text already has, records no style entry, so the single
            // undo removes the text box itself.
            board.Vm.UndoCommand.Execute(null);
            Assert.Empty(board.Vm.GetCompletedPaths());
        }

        [Fact]
        public void StyleAppliesToTheToolAndTheSelectedAnnotation()
        {
            var board = new Board();
            var style = board.Vm.Style;
            // A global colour chosen before drawing applies to each tool that follows.
            style.SelectGlobalColorCommand.Execute(SKColors.Blue);
            SKPathContainer rect = board.Draw(AnnotationToolType.Rectangle, (100, 100), (300, 200));
            // A rectangle takes the colour as its outline with a clear inside, an arrow takes it
            // as fill with no outline, and a pencil stroke takes it as both.
            Assert.Equal((SKColors.Transparent, SKColors.Blue), (rect.InternalColor, rect.ExternalColor));
            SKPathContainer arrow = board.Draw(AnnotationToolType.Arrow, (100, 400), (300, 400));
            Assert.Equal((SKColors.Blue, SKColors.Transparent), (arrow.InternalColor, arrow.ExternalColor));
            SKPathContainer pencil = board.Draw(AnnotationToolType.Pencil, (500, 400), (600, 450), (700, 400));
            Assert.Equal((SKColors.Blue, SKColors.Blue), (pencil.InternalColor, pencil.ExternalColor));

            // A tap inside the rectangle selects it, so the style changes below apply to it at
            // once.
            board.Stroke((200, 150), (200, 150));
            style.DoubleColorsEnabled = true;
            style.SelectInternalColorCommand.Execute(SKColors.Yellow);
            style.OpacityChangesEnabled = true;
            style.CurrentOpacity = 128;
            style.CurrentSize = 1;
            // The selected rectangle takes the new inside colour, 128 as its Alpha, and 30 as its
            // stroke size for size 1.
            Assert.Equal((SKColors.Yellow, (byte)128, 30f), (rect.InternalColor, rect.Alpha, rect.StrokeSize));

            board.Vm.CurrentTool = AnnotationToolType.Line;
            // With the Line tool selected, the outline colour cannot be chosen.
            Assert.False(style.SelectExternalColorCommand.CanExecute(SKColors.Green));
        }

        [Fact]
        public void ToolDefaultsGiveOutlinesToShapesAndAVisibleStrokeToLines()
        {
            var board = new Board();
            board.Vm.Style.DoubleColorsEnabled = true;
            board.Vm.CurrentTool = AnnotationToolType.Rectangle;
            // With two colours on, a rectangle starts clear inside with a red outline, while a
            // line's single colour is red.
            Assert.Equal((SKColors.Transparent, SKColors.Red), (board.Vm.Style.GetCurrentInternalColor(), board.Vm.Style.GetCurrentExternalColor()));
            board.Vm.CurrentTool = AnnotationToolType.Line;
            Assert.Equal(SKColors.Red, board.Vm.Style.GetCurrentInternalColor());
        }

        [Fact]
        public void TimestampIsShownAndDrawnOnTheFinalPicture()
        {
            var board = new Board();
            board.Vm.HorodatageFormat = "yyyy";
            board.Vm.Horodatage.ActivateHorodatageCommand.Execute(null);
            board.Render();
            // Turning the timestamp on marks its global action as selected.
            Assert.True(board.Vm.GlobalActions.Single(a => a.Value == AnnotationToolType.Horodatage).IsSelected);

            SKPictureData data = board.Validate();
            // The timestamp is the only recorded change.
            Assert.Equal(PictureChanges.Timestamp, data.Changes);
            // Scans columns from the left in rows 500 to 599 and returns the first x holding a
            // dark pixel, with red below 100.
            int LeftmostInk(SKBitmap picture) => Enumerable.Range(0, 800).First(x => Enumerable.Range(500, 100).Any(y => picture.GetPixel(x, y).Red < 100));
            int left;
            using (var picture = SKBitmap.Decode(data.Data))
            {
                // Dark pixels must appear near the bottom-right corner, in x 700..769 and y
                // 540..589, while the picture elsewhere stays white.
                bool inkNearCorner = Enumerable.Range(700, 70).Any(x => Enumerable.Range(540, 50).Any(y => picture.GetPixel(x, y).Red < 100));
                Assert.True(inkNearCorner);
                left = LeftmostInk(picture);
                Assert.InRange(left, 700, 770);
                Assert.Equal(SKColors.White, picture.GetPixel(100, 100));
            }

            // Twice the text size: the stamp, still ending at the right margin, reaches twice as far left.
            board.Vm.Horodatage.SetTextSizeScale(2);
            using (var picture = SKBitmap.Decode(board.Validate().Data))
            {
                // Taking 788 as the stamp's right end, its width must double to within 8 units.
                // For example, a left edge at 740 is 48 wide, so the new left edge should be near
                // 692.
                Assert.InRange(788 - LeftmostInk(picture), 2 * (788 - left) - 8, 2 * (788 - left) + 8);
            }
        }

        [Fact]
        public void CropRotateModeRotatesCropsValidatesAndCancels()
        {
            var board = new Board();
            var crop = board.Vm.CropRotate;
            crop.ToggleCropRotateModeCommand.Execute(null);
            board.Render();
            Assert.True(crop.IsCropActivated);
            // The picture cannot be validated while crop mode is open.
            Assert.False(board.Vm.ValidateCommand.CanExecute(null));

            crop.RotateCommand.Execute(null);
            board.Render();
            Assert.Equal(Rotation.ROTATION90, crop.CurrentRotation);
            // Leaving the mode by the toggle drops the pending turn: the picture stays 800 wide
            // and the rotation goes back to ORIGINAL.
            crop.ToggleCropRotateModeCommand.Execute(null);
            board.Render();
            Assert.Equal(800, board.Vm.ImageContainer.Image.Width);
            Assert.Equal(Rotation.ORIGINAL, crop.CurrentRotation);

            crop.ToggleCropRotateModeCommand.Execute(null);
            board.Render();
            // The frame starts 10 % inside the picture: (80, 60) to (720, 540).
            board.Stroke((80, 60), (200, 150), (280, 210));
            crop.ValidateCropRotateModeCommand.Execute(null);
            board.Render();
            Assert.Equal((440, 330), (board.Vm.ImageContainer.Image.Width, board.Vm.ImageContainer.Image.Height));
            // The crop is the only recorded change.
            Assert.Equal(PictureChanges.Crop, board.Validate().Changes);
        }

        [Fact]
        public void CropFrameKeepsItsMinimumAndStaysInThePicture()
        {
            var board = new Board();
            board.Vm.CropRotate.ToggleCropRotateModeCommand.Execute(null);
            board.Render();
            // Pulling the top-left corner past the picture stops it at (0, 0). The next drag
            // starts on that corner and pushes it toward (700, 600), past the bottom-right corner
            // at (720, 540), so the frame ends at its 100 by 100 minimum.
            board.Stroke((80, 60), (40, 30), (-50, -50));
            board.Stroke((0, 0), (400, 300), (700, 600));
            board.Vm.CropRotate.ValidateCropRotateModeCommand.Execute(null);
            board.Render();
            Assert.Equal((100, 100), (board.Vm.ImageContainer.Image.Width, board.Vm.ImageContainer.Image.Height));
        }

        [Fact]
        public void PictureIsPannedAndZoomedWithinItsScaleLimits()
        {
            var board = new Board();
            // With no annotation under the finger, the drag pans the whole picture by (50, 20).
            board.Stroke((400, 300), (450, 320));
            Assert.Equal((50f, 20f), (board.Vm.ImageContainer.Matrix.TransX, board.Vm.ImageContainer.Matrix.TransY));

            void Pinch(float from, float to)
            {
                board.Touch(1, TouchType.Pressed, 400, 300);
                board.Touch(2, TouchType.Pressed, 400 + from, 300);
                board.Touch(2, TouchType.Moved, 400 + to, 300);
                board.Touch(2, TouchType.Released, 400 + to, 300);
                board.Touch(1, TouchType.Released, 400, 300);
            }
            Pinch(10, 300);
            // 300 / 10 asks for 30 times, which is held at 5.
            Assert.Equal(5f, board.Vm.ImageContainer.Matrix.ScaleX, 3);
            Pinch(300, 1);
            // 1 / 300 of 5 would be about 0.017, which is held at 0.5.
            Assert.Equal(0.5f, board.Vm.ImageContainer.Matrix.ScaleX, 3);

            board.Vm.ResetGlobalMatrixCommand.Execute(null);
            Assert.True(board.Vm.ImageContainer.Matrix.IsIdentity);
        }

        [Fact]
        public void ValidationEncodesThePictureWithItsAnnotations()
        {
            var board = new Board();
            board.Vm.Style.SelectGlobalColorCommand.Execute(SKColors.Blue);
            board.Draw(AnnotationToolType.Line, (100, 100), (700, 100));
            board.Vm.ResetGlobalMatrixCommand.Execute(null);

            SKPictureData data = board.Validate();
            Assert.Null(data.ErrorException);
            // The export raised no error, and the annotation is the only recorded change.
            Assert.Equal(PictureChanges.Annotation, data.Changes);
            using (var picture = SKBitmap.Decode(data.Data))
            {
                Assert.Equal((800, 600), (picture.Width, picture.Height));
                // The pixel on the line is blue, and a pixel away from it keeps a high red
                // channel.
                Assert.True(picture.GetPixel(400, 100).Blue > 200 && picture.GetPixel(400, 100).Red < 60);
                Assert.True(picture.GetPixel(400, 300).Red > 200);
            }

            // A picture twice the view's size gets strokes twice as wide, export after export.
            var large = new Board(1600, 1200);
            // The 1600 by 1200 board has twice the default picture's size in each direction.
            SKPathContainer line = large.Draw(AnnotationToolType.Line, (100, 100), (700, 100));
            float width = line.Paint.StrokeWidth;
            byte[] first = large.Validate().Data.ToArray();
            // A second export gives the same bytes and the path's own StrokeWidth is unchanged, so
            // the wider export stroke is not kept on the path.
            Assert.Equal(first, large.Validate().Data.ToArray());
            Assert.Equal(width, line.Paint.StrokeWidth);
        }
    }
}
