/*
 * Base class for bindable objects that raises PropertyChanged for a named property, either plainly
 * or with the old and new values included in the event arguments.
 */
using System.ComponentModel;
using System.Security.Permissions;


namespace WelraTra.WpfHelper
{
    public class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Reading the event into a local first means a subscriber leaving between the null
            // check and the call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged(string propertyName, object oldValue, object newValue)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler.Invoke(this, new PropertyChangedEventArgsWithValues(propertyName, oldValue, newValue));
        }
    }
}
