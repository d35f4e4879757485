/*
 * Extends a button with bindable drag settings and with two long-press commands, each having its
 * own parameter. OnTappedAction runs the ordinary tap command. LongPressed is a plain
 * auto-property, not a bindable one, so setting it raises no property-change notice and bindings
 * cannot follow it.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using BatAudit.SDK.DragAndDrop;
using Xamarin.Forms;

namespace BatAudit.SDK.Controls.Buttons
{
    /// <summary>
    /// A button with long-press commands that can be dragged, at once or after a long press.
    /// </summary>
    public class ExtendedButton : Button
    {
        public static readonly BindableProperty IsDraggableProperty = BindableProperty.Create(nameof(IsDraggable), typeof(bool), typeof(ExtendedButton), false);

        /// <summary>
        /// Dragging waits for a long press unless another mode is set.
        /// </summary>
        public static readonly BindableProperty DragModeProperty = BindableProperty.Create(nameof(DragMode), typeof(DragMode), typeof(ExtendedButton), DragMode.LongClickOnly);

        /// <summary>
        /// Registered without a default, so the stored value starts out null.
        /// </summary>
        public static readonly BindableProperty DragContextProperty = BindableProperty.Create(nameof(DragContext), typeof(object), typeof(ExtendedButton));

        public static readonly BindableProperty LongPressCommandProperty = BindableProperty.Create(nameof(LongPressCommand), typeof(ICommand), typeof(ExtendedButton));

        public static readonly BindableProperty LongPressCommandParameterProperty = BindableProperty.Create(nameof(LongPressCommandParameter), typeof(object), typeof(ExtendedButton));

        /// <summary>
        /// A second long-press command with a parameter of its own, kept separate from
        /// LongPressCommand.
        /// </summary>
        public static readonly BindableProperty LongPressConfirmedCommandProperty = BindableProperty.Create(nameof(LongPressConfirmedCommand), typeof(ICommand), typeof(ExtendedButton));

        public static readonly BindableProperty LongPressConfirmedCommandParameterProperty = BindableProperty.Create(nameof(LongPressConfirmedCommandParameter), typeof(object), typeof(ExtendedButton));

        public bool IsDraggable { get => (bool)GetValue(IsDraggableProperty); set => SetValue(IsDraggableProperty, value); }

        public DragMode DragMode { get => (DragMode)GetValue(DragModeProperty); set => SetValue(DragModeProperty, value); }

        /// <summary>
        /// What a drop target receives; the binding context when not set.
        /// </summary>
        public object DragContext { get => GetValue(DragContextProperty); set => SetValue(DragContextProperty, value); }

        public ICommand LongPressCommand { get => (ICommand)GetValue(LongPressCommandProperty); set => SetValue(LongPressCommandProperty, value); }

        public object LongPressCommandParameter { get => GetValue(LongPressCommandParameterProperty); set => SetValue(LongPressCommandParameterProperty, value); }

        public ICommand LongPressConfirmedCommand { get => (ICommand)GetValue(LongPressConfirmedCommandProperty); set => SetValue(LongPressConfirmedCommandProperty, value); }

        public object LongPressConfirmedCommandParameter { get => GetValue(LongPressConfirmedCommandParameterProperty); set => SetValue(LongPressConfirmedCommandParameterProperty, value); }

        /// <summary>
        /// True while a long press holds the button.
        /// </summary>
        public bool LongPressed { get; set; }

        /// <summary>
        /// Runs the tap command when it can execute.
        /// </summary>
        public virtual Task OnTappedAction()
        {
            // Comparing with true makes a null Command count as unable to run, so nothing executes
            // and no exception is raised.
            if (Command?.CanExecute(CommandParameter) == true)
            {
                Command.Execute(CommandParameter);
            }
            // Always completes synchronously here; the Task return type lets an override do
            // asynchronous work.
            return Task.CompletedTask;
        }
    }
}
