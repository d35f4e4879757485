using SolbeRia.Annotations.Utils;

namespace SolbeRia.Annotations.Tools
{
    /// <summary>
    /// A toolbar item: its value, the command that picks it and whether it is selected.
    /// </summary>
    public class AnnotationItemViewModel<T> : NotificationObject
    {
        private bool _isSelected;

        public T Value { get; }

        public MutexCommand Command { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public AnnotationItemViewModel(T value, MutexCommand command)
        {
            Value = value;
            Command = command;
        }
    }
}
