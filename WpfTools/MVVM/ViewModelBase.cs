using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WpfTools.MVVM
{
    /// <summary>
    /// Base class of the view models: tells the view which property has changed.
    /// </summary>
    /// <remarks>
    /// Holds no WPF type, so the logic of a view model can run without the WPF runtime.
    /// </remarks>
    public class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when a property of the view model has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the given property.
        /// </summary>
        /// <param name="propertyName">name of the changed property; the calling property if none is given</param>
        protected void OnChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
