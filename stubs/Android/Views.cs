// Stand-in for Android.Views of Mono.Android: views keep their state and dispatch touches to
// their listeners, handlers and children; a gesture detector turns touch sequences into taps,
// scrolls and flings; the window's visible frame shrinks while the keyboard shows.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    /// <summary>
    /// Views keep layout, scroll, focus and handlers as plain state. A touch goes down the tree to
    /// each child, top-most first, then to the view's listener, its Touch handlers and
    /// OnTouchEvent, which clicks on a short tap. A gesture detector sorts each down-move-up
    /// sequence into a scroll, a fling or a tap. Showing the keyboard sets a height on the window,
    /// which shrinks the visible frame and insets and fires the tree's global layout listeners.
    /// </summary>
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        PointerDown = 5,
        PointerUp = 6,
        Mask = 255
    }

    public enum LayerType
    {
        None = 0,
        Software = 1,
        Hardware = 2
    }

    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 0x400
    }

    public class MotionEvent : Java.Lang.Object
    {
        private float _x;
        private float _y;

        public MotionEventActions Action { get; private set; }

        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;

        public long DownTime { get; private set; }

        public long EventTime { get; private set; }

        /// <summary>
        /// Screen coordinates; the stand-in's views sit at the screen's origin.
        /// </summary>
        public float RawX => _x;

        public float RawY => _y;

        public float GetX() => _x;

        public float GetY() => _y;

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
            => new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, _x = x, _y = y };
    }

    public interface IViewParent
    {
        IViewParent Parent { get; }

        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    /// <summary>
    /// A 1080 x 2160 screen at density 3 with a 48 dp navigation bar.
    /// </summary>
    public class Display : Java.Lang.Object
    {
        public const int RealWidth = 1080;
        public const int RealHeight = 2160;
        public const int NavigationBarHeight = 144;
        public const int StatusBarHeight = 72;

        public void GetRealSize(Point outSize)
        {
            outSize.X = RealWidth;
            outSize.Y = RealHeight;
        }

        public void GetSize(Point outSize)
        {
            outSize.X = RealWidth;
            outSize.Y = RealHeight - NavigationBarHeight;
        }
    }

    public class WindowInsets : Java.Lang.Object
    {
        public int SystemWindowInsetLeft { get; internal set; }

        public int SystemWindowInsetTop { get; internal set; }

        public int SystemWindowInsetRight { get; internal set; }

        public int SystemWindowInsetBottom { get; internal set; }

        public int StableInsetBottom { get; internal set; }
    }

    public class Window : Java.Lang.Object
    {
        public View DecorView { get; }

        /// <summary>
        /// Pixels of the screen that the soft keyboard covers; 0 while it is hidden.
        /// </summary>
        public int KeyboardHeight { get; internal set; }

        public Window(Context context)
        {
            DecorView = new Android.Widget.FrameLayout(context) { Window = this };
            DecorView.Layout(0, 0, Display.RealWidth, Display.RealHeight);
        }

        internal void GetVisibleDisplayFrame(Rect rect)
            => rect.Set(0, Display.StatusBarHeight, Display.RealWidth, Display.RealHeight - Display.NavigationBarHeight - KeyboardHeight);

        internal WindowInsets Insets => new WindowInsets
        {
            SystemWindowInsetTop = Display.StatusBarHeight,
            SystemWindowInsetBottom = Display.NavigationBarHeight + KeyboardHeight,
            StableInsetBottom = Display.NavigationBarHeight,
        };
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }

        private readonly List<IOnGlobalLayoutListener> _listeners = new List<IOnGlobalLayoutListener>();

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => _listeners.Add(listener);

        public void DispatchOnGlobalLayout()
        {
            foreach (var listener in _listeners.ToList())
            {
                listener.OnGlobalLayout();
            }
        }
    }

    public class View : Java.Lang.Object
    {
        /// <summary>
        /// Nested here so that a view group's code names it by its simple name.
        /// </summary>
        public enum DescendantFocusability
        {
            BeforeDescendants = 0x20000,
            AfterDescendants = 0x40000,
            Blocked = 0x60000
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public class TouchEventArgs : EventArgs
        {
            public bool Handled { get; set; }

            public MotionEvent Event { get; }

            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }
        }

        public class GenericMotionEventArgs : TouchEventArgs
        {
            public GenericMotionEventArgs(bool handled, MotionEvent e) : base(handled, e) { }
        }

        public class LongClickEventArgs : EventArgs
        {
            public bool Handled { get; set; }

            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public bool HasFocus { get; }

            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }
        }

        public class ScrollChangeEventArgs : EventArgs
        {
            public int ScrollX { get; }

            public int ScrollY { get; }

            public int OldScrollX { get; }

            public int OldScrollY { get; }

            public ScrollChangeEventArgs(int scrollX, int scrollY, int oldScrollX, int oldScrollY)
            {
                ScrollX = scrollX;
                ScrollY = scrollY;
                OldScrollX = oldScrollX;
                OldScrollY = oldScrollY;
            }
        }

        public class DragShadowBuilder : Java.Lang.Object
        {
            public View View { get; }

            public DragShadowBuilder(View view)
            {
                View = view;
            }
        }

        private IOnTouchListener _touchListener;
        private ViewTreeObserver _viewTreeObserver;
        private float _downX;
        private float _downY;
        private bool _hasPerformedLongPress;
        private Window _window;

        public View(Context context)
        {
            Context = context;
        }

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<GenericMotionEventArgs> GenericMotion;

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public event EventHandler<ScrollChangeEventArgs> ScrollChange;

        public Context Context { get; }

        public Android.Content.Res.Resources Resources => Context.Resources;

        public int Id { get; set; }

        public IViewParent Parent { get; internal set; }

        public int Left { get; private set; }

        public int Top { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public int ScrollX { get; private set; }

        public int ScrollY { get; private set; }

        public Drawable Background { get; set; }

        public Color? BackgroundColor { get; private set; }

        public bool ClipToOutline { get; set; }

        public bool VerticalScrollBarEnabled { get; set; } = true;

        public bool NestedScrollingEnabled { get; set; }

        public LayerType LayerType { get; private set; }

        public bool IsFocused { get; private set; }

        public bool Focusable { get; set; }

        /// <summary>
        /// What a drag started from this view carries, once one has started.
        /// </summary>
        public ClipData DragData { get; private set; }

        public Android.OS.IBinder WindowToken { get; } = new Android.OS.Binder();

        public ViewTreeObserver ViewTreeObserver => RootView._viewTreeObserver ?? (RootView._viewTreeObserver = new ViewTreeObserver());

        public View RootView => Parent is View parent ? parent.RootView : this;

        internal Window Window
        {
            get => _window ?? (Parent as View)?.Window ?? (Context as Android.App.Activity)?.Window;
            set => _window = value;
        }

        public WindowInsets RootWindowInsets => Window?.Insets;

        public void SetOnTouchListener(IOnTouchListener listener) => _touchListener = listener;

        public void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            Background = null;
        }

        public void SetBackground(Drawable drawable) => Background = drawable;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetLayerType(LayerType layerType, Paint paint) => LayerType = layerType;

        public void GetWindowVisibleDisplayFrame(Rect outRect) => Window.GetVisibleDisplayFrame(outRect);

        public void Layout(int l, int t, int r, int b)
        {
            bool changed = l != Left || t != Top || r - l != Width || b - t != Height;
            Left = l;
            Top = t;
            Width = r - l;
            Height = b - t;
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        public virtual void Draw(Canvas canvas) { }

        public void ScrollTo(int x, int y)
        {
            int oldX = ScrollX, oldY = ScrollY;
            ScrollX = x;
            ScrollY = y;
            ScrollChange?.Invoke(this, new ScrollChangeEventArgs(x, y, oldX, oldY));
        }

        /// <summary>
        /// Always returns true and takes focus even when Focusable is false, unlike Android, which
        /// refuses an unfocusable view; any earlier focus in the tree is cleared first, so only one
        /// view holds it.
        /// </summary>
        public bool RequestFocus()
        {
            RootView.FindFocus()?.ClearFocus();
            IsFocused = true;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            OnFocusGained();
            return true;
        }

        protected virtual void OnFocusGained() { }

        public virtual void ClearFocus()
        {
            if (IsFocused)
            {
                IsFocused = false;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
            }
        }

        public virtual View FindFocus() => IsFocused ? this : null;

        public virtual T FindViewById<T>(int id) where T : View => Id == id ? this as T : null;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>
        /// What Android does once a finger has stayed down long enough.
        /// </summary>
        public bool PerformLongClick()
        {
            var args = new LongClickEventArgs(true);
            LongClick?.Invoke(this, args);
            _hasPerformedLongPress = LongClick != null && args.Handled;
            return _hasPerformedLongPress;
        }

        /// <summary>
        /// Only stores the data in DragData and returns true; no drag events reach any view, unlike
        /// Android.
        /// </summary>
        public bool StartDragAndDrop(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags)
        {
            DragData = data;
            return true;
        }

        public bool StartDrag(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags) => StartDragAndDrop(data, shadowBuilder, myLocalState, flags);

        /// <summary>
        /// The touch listener first, then the Touch handlers, then OnTouchEvent.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (_touchListener != null && _touchListener.OnTouch(this, e))
            {
                return true;
            }
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return OnTouchEvent(e);
        }

        public bool DispatchGenericMotionEvent(MotionEvent e)
        {
            var args = new GenericMotionEventArgs(true, e);
            GenericMotion?.Invoke(this, args);
            return GenericMotion != null && args.Handled;
        }

        /// <summary>
        /// A finger lifted where it went down clicks the view, unless a long click was performed
        /// and handled meanwhile; a focusable view takes the focus.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    _downX = e.GetX();
                    _downY = e.GetY();
                    _hasPerformedLongPress = false;
                    break;
                // The slop is a fixed 24 pixels, and no timer runs after Down, so a long press
                // comes only from an explicit PerformLongClick, unlike Android, whose view starts
                // a long-press timeout itself.
                case MotionEventActions.Up when Math.Abs(e.GetX() - _downX) < 24 && Math.Abs(e.GetY() - _downY) < 24:
                    if (Focusable)
                    {
                        RequestFocus();
                    }
                    if (!_hasPerformedLongPress)
                    {
                        PerformClick();
                    }
                    break;
            }
            return Click != null || LongClick != null || Focusable;
        }
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public IReadOnlyList<View> Children => _children;

        public bool DisallowInterceptTouchEvent { get; private set; }

        /// <summary>
        /// Stored only; FindFocus and RequestFocus ignore it, so Blocked does not keep children
        /// from taking focus as it does on Android.
        /// </summary>
        public DescendantFocusability DescendantFocusability { get; set; } = DescendantFocusability.BeforeDescendants;

        public void AddView(View child)
        {
            _children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View child)
        {
            _children.Remove(child);
            child.Parent = null;
        }

        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
            DisallowInterceptTouchEvent = disallowIntercept;
            Parent?.RequestDisallowInterceptTouchEvent(disallowIntercept);
        }

        /// <summary>
        /// The children, top-most first, then the group itself.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // Every child is offered the event whatever its bounds, and no interception step runs,
            // unlike Android, which hit-tests children and may intercept;
            // DisallowInterceptTouchEvent is only recorded.
            foreach (View child in _children.AsEnumerable().Reverse())
            {
                if (child.DispatchTouchEvent(e))
                {
                    return true;
                }
            }
            return base.DispatchTouchEvent(e);
        }

        public override View FindFocus() => base.FindFocus() ?? _children.Select(c => c.FindFocus()).FirstOrDefault(f => f != null);

        public override T FindViewById<T>(int id) => base.FindViewById<T>(id) ?? _children.Select(c => c.FindViewById<T>(id)).FirstOrDefault(v => v != null);

        public override void ClearFocus()
        {
            base.ClearFocus();
            FindFocus()?.ClearFocus();
        }
    }

    public class GestureDetector : Java.Lang.Object
    {
        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);

            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);

            void OnLongPress(MotionEvent e);

            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);

            void OnShowPress(MotionEvent e);

            bool OnSingleTapUp(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e) => false;

            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;

            public virtual void OnLongPress(MotionEvent e) { }

            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;

            public virtual void OnShowPress(MotionEvent e) { }

            public virtual bool OnSingleTapUp(MotionEvent e) => false;

            public virtual bool OnDoubleTap(MotionEvent e) => false;

            public virtual bool OnDoubleTapEvent(MotionEvent e) => false;

            public virtual bool OnSingleTapConfirmed(MotionEvent e) => false;
        }

        private readonly IOnGestureListener _listener;
        private readonly float _touchSlop;
        private readonly float _minimumFlingVelocity;
        private MotionEvent _down;
        private MotionEvent _last;
        private bool _moved;

        public GestureDetector(Context context, IOnGestureListener listener)
        {
            _listener = listener;
            _touchSlop = 8 * context.Resources.DisplayMetrics.Density;
            _minimumFlingVelocity = 50 * context.Resources.DisplayMetrics.Density;
        }

        /// <summary>
        /// Down, then moves past the touch slop scroll, then up: a tap when the finger stayed
        /// within the slop, a fling when it left fast enough.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            // No long-press or show-press timer and no double-tap tracking run, so OnLongPress,
            // OnShowPress and the double-tap callbacks are never called, unlike Android's
            // detector.
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    _down = _last = e;
                    _moved = false;
                    return _listener.OnDown(e);
                case MotionEventActions.Move when _down != null:
                    _moved |= Math.Abs(e.GetX() - _down.GetX()) > _touchSlop || Math.Abs(e.GetY() - _down.GetY()) > _touchSlop;
                    bool scrolled = _moved && _listener.OnScroll(_down, e, _last.GetX() - e.GetX(), _last.GetY() - e.GetY());
                    _last = e;
                    return scrolled;
                case MotionEventActions.Up when _down != null:
                    MotionEvent down = _down;
                    _down = null;
                    _moved |= Math.Abs(e.GetX() - down.GetX()) > _touchSlop || Math.Abs(e.GetY() - down.GetY()) > _touchSlop;
                    if (!_moved)
                    {
                        return _listener.OnSingleTapUp(e);
                    }
                    // The velocity is the average over the whole gesture, unlike Android's
                    // detector, which measures recent movement; a gesture of zero duration counts
                    // as one millisecond, so the division never divides by zero.
                    float seconds = Math.Max(1, e.EventTime - down.EventTime) / 1000f;
                    float velocityX = (e.GetX() - down.GetX()) / seconds;
                    float velocityY = (e.GetY() - down.GetY()) / seconds;
                    return (Math.Abs(velocityX) > _minimumFlingVelocity || Math.Abs(velocityY) > _minimumFlingVelocity)
                        && _listener.OnFling(down, e, velocityX, velocityY);
            }
            return false;
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    [Flags]
    public enum ShowFlags
    {
        None = 0,
        Implicit = 1,
        Forced = 2
    }

    /// <summary>
    /// Shows the keyboard over 40 % of the screen of the view's window, and hides it; the window
    /// then lays out again.
    /// </summary>
    public class InputMethodManager : Java.Lang.Object
    {
        private Window _window;

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            _window = view.Window;
            _window.KeyboardHeight = Display.RealHeight * 2 / 5;
            _window.DecorView.ViewTreeObserver.DispatchOnGlobalLayout();
            return true;
        }

        /// <summary>
        /// The token is ignored: this hides the keyboard of whichever window ShowSoftInput last
        /// used, unlike Android, which hides it only for the window that the token belongs to.
        /// </summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            if (_window == null || _window.KeyboardHeight == 0)
            {
                return false;
            }
            _window.KeyboardHeight = 0;
            _window.DecorView.ViewTreeObserver.DispatchOnGlobalLayout();
            return true;
        }
    }
}
