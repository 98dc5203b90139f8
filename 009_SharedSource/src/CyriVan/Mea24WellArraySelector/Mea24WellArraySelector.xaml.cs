/*
 * A user control that turns clicks on its radio buttons into its own bubbling WellArrayClick
 * routed event. The raw Click is marked handled, so ancestors see only WellArrayClick, raised with
 * this control as its source.
 */
using System.Windows;
using System.Windows.Controls;
using WpfTools.MVVM;

namespace CyriVan.Mea24WellArraySelector
{
    /// <summary>
    ///     Interaction logic for Mea24WellArraySelector.xaml
    /// </summary>
    public partial class Mea24WellArraySelector : UserControl
    {
        /// <summary>
        /// Registered as a bubbling event, so handlers on any ancestor element receive it.
        /// </summary>
        public static readonly RoutedEvent WellArrayClickEvent =
            EventManager.RegisterRoutedEvent("WellArrayClick", RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler),
                                             typeof(Mea24WellArraySelector));

        public event RoutedEventHandler WellArrayClick
        {
            add { AddHandler(WellArrayClickEvent, value); }
            remove { RemoveHandler(WellArrayClickEvent, value); }
        }

        protected virtual void OnWellArrayclick()
        {
            RaiseEvent(new RoutedEventArgs(WellArrayClickEvent));
        }

        public Mea24WellArraySelector()
        {
            InitializeComponent();
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            // Stops the RadioButton's Click from bubbling further before the replacement event is
            // raised.
            e.Handled = true;
            OnWellArrayclick();
        }
    }
}
