using System.Windows;

namespace BranelorWpfTools
{
    /// <summary>
    /// A routed event that announces an alarm, e.g. to start the blink animation of an LED.
    /// </summary>
    public static class AlarmEvent
    {
        /// <summary>
        /// The alarm event (bubbles up from the element that raises it).
        /// </summary>
        public static readonly RoutedEvent AlarmRoutedEvent = EventManager.RegisterRoutedEvent("Alarm", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AlarmEvent));

        /// <summary>
        /// Raises the alarm event on the given element.
        /// </summary>
        /// <param name="element">element the event starts from</param>
        public static void RaiseAlarmEvent(UIElement element)
        {
            element.RaiseEvent(new RoutedEventArgs(AlarmRoutedEvent, element));
        }
    }
}
