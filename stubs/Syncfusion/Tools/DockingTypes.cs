// Stand-in for the enumerations, event arguments and windows of Syncfusion's WPF DockingManager, written from
// this project's callers; it is not the vendor's code.

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Tools.Controls
{
    /// <summary>
    /// The state of an element of a docking manager.
    /// </summary>
    public enum DockState
    {
        /// <summary>
        /// Docked in the manager.
        /// </summary>
        Dock,

        /// <summary>
        /// In a floating window.
        /// </summary>
        Float,

        /// <summary>
        /// Not shown.
        /// </summary>
        Hidden
    }

    /// <summary>
    /// Where an element docks beside its target.
    /// </summary>
    public enum DockSide
    {
        /// <summary>
        /// On the right of the target.
        /// </summary>
        Right,

        /// <summary>
        /// As a tab beside the target.
        /// </summary>
        Tabbed
    }

    /// <summary>
    /// Where an element may be docked.
    /// </summary>
    public enum DockAbility
    {
        /// <summary>
        /// Everywhere.
        /// </summary>
        All
    }

    /// <summary>
    /// Handles DockingManager.DockStateChanging.
    /// </summary>
    /// <param name="sender">The element whose state is to change.</param>
    /// <param name="e">The arguments.</param>
    public delegate void DockStateChangingEventHandler(FrameworkElement sender, DockStateChangingEventArgs e);

    /// <summary>
    /// Handles DockingManager.DockStateChanged.
    /// </summary>
    /// <param name="sender">The element whose state changed.</param>
    /// <param name="e">The arguments.</param>
    public delegate void DockStateEventHandler(FrameworkElement sender, DockStateEventArgs e);

    /// <summary>
    /// Handles DockingManager.DockWindowStateChanged.
    /// </summary>
    /// <param name="sender">The element whose window state changed.</param>
    /// <param name="e">The arguments.</param>
    public delegate void DockWindowStateEventHandler(FrameworkElement sender, DockWindowStateEventArgs e);

    /// <summary>
    /// Handles DockingManager.ElementHidden.
    /// </summary>
    /// <param name="container">The hidden element.</param>
    public delegate void ElementHiddenEventHandler(object container);

    /// <summary>
    /// Arguments of DockingManager.DockStateChanging; Cancel keeps the old state.
    /// </summary>
    public class DockStateChangingEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DockStateChangingEventArgs"/> class.
        /// </summary>
        /// <param name="targetState">The state to change to.</param>
        /// <param name="sourceElement">The element whose state is to change.</param>
        public DockStateChangingEventArgs(DockState targetState, FrameworkElement sourceElement)
        {
            this.TargetState = targetState;
            this.SourceElement = sourceElement;
        }

        /// <summary>
        /// Gets the state to change to.
        /// </summary>
        public DockState TargetState { get; }

        /// <summary>
        /// Gets the element whose state is to change.
        /// </summary>
        public FrameworkElement SourceElement { get; }
    }

    /// <summary>
    /// Arguments of DockingManager.DockStateChanged.
    /// </summary>
    public class DockStateEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DockStateEventArgs"/> class.
        /// </summary>
        /// <param name="oldState">The state before.</param>
        /// <param name="newState">The state now.</param>
        public DockStateEventArgs(DockState oldState, DockState newState)
        {
            this.OldState = oldState;
            this.NewState = newState;
        }

        /// <summary>
        /// Gets the state before.
        /// </summary>
        public DockState OldState { get; }

        /// <summary>
        /// Gets the state now.
        /// </summary>
        public DockState NewState { get; }
    }

    /// <summary>
    /// Arguments of DockingManager.DockWindowStateChanged.
    /// </summary>
    public class DockWindowStateEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Arguments of DockingManager.CloseButtonClick.
    /// </summary>
    public class CloseButtonEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Arguments of DockingManager.CloseAllTabs and DockingManager.TabClosed.
    /// </summary>
    public class CloseTabEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Arguments of DockingManager.WindowClosing; Cancel keeps the window open.
    /// </summary>
    public class WindowClosingEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowClosingEventArgs"/> class.
        /// </summary>
        /// <param name="targetItem">The element whose window closes.</param>
        public WindowClosingEventArgs(FrameworkElement targetItem)
        {
            this.TargetItem = targetItem;
        }

        /// <summary>
        /// Gets the element whose window closes.
        /// </summary>
        public FrameworkElement TargetItem { get; }
    }

    /// <summary>
    /// The tab host of docked elements.
    /// </summary>
    public class DockedElementTabbedHost : Control
    {
        /// <summary>
        /// Gets the elements shown as tabs.
        /// </summary>
        public ObservableCollection<FrameworkElement> TabChildren { get; } = new ObservableCollection<FrameworkElement>();

        /// <summary>
        /// Gets or sets the tab control that shows the tabs.
        /// </summary>
        public TabControl InternalTabControl { get; set; }
    }

    /// <summary>
    /// The native window of a floating element.
    /// </summary>
    public class NativeFloatWindow : Window
    {
    }
}
