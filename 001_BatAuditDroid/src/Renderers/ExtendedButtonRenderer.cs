/*
 * Adds click, long-click and drag behaviour to ExtendedButton. A click runs the element's tapped
 * action. For a draggable button in long-click-only mode, a long click gives haptic feedback, sets
 * LongPressed, runs the long-press command and waits one second. If no drag has started by then,
 * it gives feedback again and runs the confirmed command. OnTouchEvent records where a touch began
 * and, once a draggable button moves far enough, stores the drag context and starts a native drag.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using BatAudit.Droid.Renderers;
using BatAudit.SDK.Controls.Buttons;
using BatAudit.SDK.DragAndDrop;
using BatAudit.Utils;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using AAG = Android.Graphics;
using AGD = Android.Graphics.Drawables;
using AApp = Android.App;
using AContent = Android.Content;

[assembly: ExportRenderer(typeof(ExtendedButton), typeof(ExtendedButtonRenderer))]
namespace BatAudit.Droid.Renderers
{
    /// <summary>
    /// Extended button renderer.
    /// </summary>
    public class ExtendedButtonRenderer : ViewRenderer
    {
        /// <summary>
        /// The drag limit value.
        /// </summary>
        private readonly double DragLimit = DoubleExtension.ToPhysicalPixel(5);
        /// <summary>
        /// The first x.
        /// </summary>
        private float _firstX;
        /// <summary>
        /// The first y.
        /// </summary>
        private float _firstY = float.NaN;
        /// <summary>
        /// the _drag started.
        /// </summary>
        private bool _dragStarted;
        /// <summary>
        /// A value indicating whether this instance is out of near area.
        /// </summary>
        private bool _isOutOfNearArea;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:BatAudit.Droid.Renderers.ExtendedButtonRenderer"/> class.
        /// </summary>
        /// <param name="context">Context.</param>
        public ExtendedButtonRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Handles the long click event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private async void ExtendedButton_LongClick(object sender, Android.Views.View.LongClickEventArgs e)
        {
            ExtendedButton draggable = Element as ExtendedButton;
            if (draggable != null)
            {
                // Outside long-click-only dragging this block is skipped, and the confirmed
                // command below runs at once as long as _dragStarted is false.
                if (draggable.IsDraggable && draggable.DragMode == DragMode.LongClickOnly)
                {
                    _isOutOfNearArea = false;
                    _dragStarted = false;
                    try
                    {
                        // The empty catch swallows any haptic failure so the commands still run.
                        Xamarin.Essentials.HapticFeedback.Perform(Xamarin.Essentials.HapticFeedbackType.LongPress);
                    }
                    catch { }
                    // LongPressed is what OnTouchEvent checks in long-click-only mode before a
                    // move can start a drag.
                    draggable.LongPressed = true;
                    draggable.LongPressCommand?.Execute(draggable.LongPressCommandParameter);
                    // During this second, moves handled by OnTouchEvent can set _dragStarted,
                    // which skips the confirmed command below.
                    await Task.Delay(1000);
                }
                if (!_dragStarted)
                {
                    try
                    {
                        Xamarin.Essentials.HapticFeedback.Perform(Xamarin.Essentials.HapticFeedbackType.LongPress);
                    }
                    catch { }

                    draggable.LongPressConfirmedCommand?.Execute(draggable.LongPressConfirmedCommandParameter);
                }
                // Cleared whether or not a drag happened, so later moves no longer count as
                // long-pressed.
                draggable.LongPressed = false;
            }
        }

        /// <summary>
        /// Handles the click event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private async void ExtendedButton_Click(object sender, EventArgs e)
        {
            var extBtn = Element as ExtendedButton;
            if (extBtn != null)
            {
                await extBtn.OnTappedAction();
            }
        }

        /// <summary>
        /// Raises the element changed event.
        /// </summary>
        /// <param name="e">E.</param>
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);
            // Handlers are removed when the renderer loses its element. They are added only on an
            // attach with no previous element.
            if (e.NewElement == null)
            {
                Click -= ExtendedButton_Click;
                LongClick -= ExtendedButton_LongClick;
            }

            if (e.OldElement == null && e.NewElement != null)
            {
                Click += ExtendedButton_Click;
                LongClick += ExtendedButton_LongClick;
            }
        }

        /// <summary>
        /// Raises the touch event event.
        /// </summary>
        /// <returns>The touch event.</returns>
        /// <param name="e">E.</param>
        public override bool OnTouchEvent(MotionEvent e)
        {
            var extButton = Element as ExtendedButton;
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    // Raw coordinates are relative to the screen, so the measured distance stays
                    // correct even if the view itself moves.
                    _firstX = e.RawX;
                    _firstY = e.RawY;
                    _isOutOfNearArea = false;
                    break;
                case MotionEventActions.Move:
                    if (extButton.IsDraggable)
                    {
                        if (!_isOutOfNearArea)
                        {
                            // In Direct mode, distance is measured from the first move. In
                            // long-click-only mode, it is measured only after the long-click
                            // handler has set LongPressed.
                            if ((extButton.LongPressed && extButton.DragMode == DragMode.LongClickOnly) || extButton.DragMode == DragMode.Direct)
                            {
                                // Moving more than DragLimit along either axis leaves the near
                                // area. For example, if DragLimit is 15, a move of 16 pixels along
                                // x alone is enough.
                                _isOutOfNearArea = Math.Abs(e.RawX - _firstX) > DragLimit ||
                                    Math.Abs(e.RawY - _firstY) > DragLimit;
                            }
                            // _isOutOfNearArea stays true until Up or Cancel, and the outer check
                            // then skips this block, so a drag starts at most once per touch.
                            if (_isOutOfNearArea)
                            {
                                _dragStarted = true;
                                // An explicit DragContext takes priority; without one, the
                                // element's binding context is stored as the current drag context.
                                DragAndDrop.CurrentDragContext = extButton.DragContext ?? this.Element.BindingContext;
                                // StartDragAndDrop exists from Android N onwards. Older versions
                                // use StartDrag with the same empty clip data and a shadow built
                                // from this view.
                                if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.N)
                                {
                                    StartDragAndDrop(ClipData.NewPlainText(string.Empty, string.Empty), new Android.Views.View.DragShadowBuilder(this), null, 0);
                                }
                                else
                                {
                                    StartDrag(ClipData.NewPlainText(string.Empty, string.Empty), new Android.Views.View.DragShadowBuilder(this), null, 0);
                                }
                            }
                        }
                    }
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    // Ending the touch resets both flags so the next touch starts fresh.
                    _isOutOfNearArea = false;
                    _dragStarted = false;
                    break;
            }
            // The base handler always runs, so clicks and long clicks are still detected.
            return base.OnTouchEvent(e);
        }
    }
}
