using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SolbeRia.Annotations.Utils
{
    /// <summary>
    /// Base of the bindable view models: raises PropertyChanged for the given property name.
    /// </summary>
    public class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
