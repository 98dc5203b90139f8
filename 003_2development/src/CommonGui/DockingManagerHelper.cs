/*
 * Configures docking for the main diagram control and reacts to instrument windows being floated,
 * hidden and closed inside a DockingManager. InitDockingManager sets the diagram's docking
 * properties and subscribes the handlers; most handlers are empty. DockStateChanged,
 * NativeFloatWindow_Closed and WindowClosing call HandleUiWindowClose on the InstrumentBase stored
 * in each element's Tag. Floating elements that become hidden are queued in a shared list, and
 * their instruments are only told once a native float window closes. The two static methods work
 * on any element and need no instance.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Syncfusion.Windows.Tools.Controls;
using Microsoft.Win32;
using System.Xml.Linq;
using Syncfusion.Windows.Diagram;
using NorneMex.Core.Instruments.Contracts;

namespace CommonGui
{
    public class DockingManagerHelper
    {
        /// <summary>
        /// Elements that went from Float to Hidden and are waiting for a native float window to
        /// close; NativeFloatWindow_Closed drains this list and clears it.
        /// </summary>
        private List<FrameworkElement> closedActiveElements;
        private DockingManager DockingManagerMain;
        private readonly DiagramControl DiagramControlMain;

        public DockingManagerHelper(DockingManager dm, DiagramControl dc)
        {
            this.DockingManagerMain = dm;
            this.DiagramControlMain = dc;
            this.closedActiveElements = new List<FrameworkElement>();
        }

        /// <summary>
        /// When any tab in the sender's tabbed host may not float, the float request is cancelled
        /// and only the selected tab is taken out and floated alone. The source element's floating
        /// rect is then shifted so the new window does not sit exactly on the old one.
        /// </summary>
        public static void HandleDockStateChanging(FrameworkElement sender, DockStateChangingEventArgs e)
        {

            if (e.TargetState == Syncfusion.Windows.Tools.Controls.DockState.Float)
            {
                DockedElementTabbedHost dockedElementTabbedHost = DockingManager.GetHost(sender, DockingManager.GetState(sender));
                if (dockedElementTabbedHost != null)
                {
                    foreach (FrameworkElement tabItemChild in dockedElementTabbedHost.TabChildren)
                    {
                        // A single child with CanFloat false is enough to cancel, and later
                        // children never reset e.Cancel.
                        if (!DockingManager.GetCanFloat(tabItemChild))
                            e.Cancel = true;
                    }

                    if (e.Cancel && dockedElementTabbedHost.InternalTabControl != null)
                    {
                        var p1 = dockedElementTabbedHost.InternalTabControl.SelectedContent as DependencyObject;
                        // The selected tab is removed from the host before its state is set to
                        // Float, so it floats without the other tabs.
                        dockedElementTabbedHost.TabChildren.Remove(dockedElementTabbedHost.InternalTabControl.SelectedItem as FrameworkElement);
                        DockingManager.SetState(p1, Syncfusion.Windows.Tools.Controls.DockState.Float);
                    }
                }
                if (e.SourceElement != null)
                {
                    //Offset the rect to slightly different offset of original document instance
                    Rect floatingRect = DockingManager.GetFloatingWindowRect(e.SourceElement);
                    if (!floatingRect.IsEmpty)
                    {
                        // For example, a rect at (100, 50) moves to (120, 70); an empty rect is
                        // skipped because Rect.Offset throws on Rect.Empty.
                        floatingRect.Offset(20, 20);
                        DockingManager.SetFloatingWindowRect(e.SourceElement, floatingRect);
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the diagram control unable to close or auto-hide, but able to dock, drag and
        /// float. Each call adds another subscription to every event below.
        /// </summary>
        public void InitDockingManager()
        {
            DockingManager.SetCanAutoHide((DependencyObject)this.DiagramControlMain, false);
            DockingManager.SetCanDock((DependencyObject)this.DiagramControlMain, true);
            DockingManager.SetShowHorizontalTabGroupMenuItem((DependencyObject)this.DiagramControlMain, true);
            DockingManager.SetShowVerticalTabGroupMenuItem((DependencyObject)this.DiagramControlMain, true);
            DockingManager.SetShowMoveMenuItem((DependencyObject)this.DiagramControlMain, true);
            DockingManager.SetShowDocumentMenuItem((DependencyObject)this.DiagramControlMain, true);
            DockingManager.SetCanClose((DependencyObject)this.DiagramControlMain, false);
            DockingManager.SetCanDrag((DependencyObject)this.DiagramControlMain, true);
            DockingManager.SetShowMovetoNextTabGroupMenuItem((DependencyObject)this.DiagramControlMain, true);
            DockingManager.SetCanFloat((DependencyObject)this.DiagramControlMain, true);
            DockingManager.SetShowMovetoPreviousTabGroupMenuItem((DependencyObject)this.DiagramControlMain, true);
            DockingManagerMain.DockStateChanged += DockStateChanged;
            DockingManagerMain.CloseButtonClick += CloseButtonClick;
            DockingManagerMain.WindowClosing += WindowClosing;
            DockingManagerMain.ActiveWindowChanged += ActiveWindowChanged;
            DockingManagerMain.CloseAllTabs += CloseAllTabs;
            DockingManagerMain.DockStateChanging += DockStateChanging;
            DockingManagerMain.DockWindowStateChanged += DockWindowStateChanged;
            DockingManagerMain.TabClosed += TabClosed;
            DockingManagerMain.WindowVisibilityChanged += WindowVisibilityChanged;
            DockingManagerMain.ElementHidden += DockingManagerMain_ElementHidden;

            // This is needed in order to be able to drag the widows outside the main execution area.
            // Only works when the window is undocked
            DockingManagerMain.UseNativeFloatWindow = true;
        }

        private void DockingManagerMain_ElementHidden(object container)
        {
        }

        private void ActiveWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private void DockWindowStateChanged(FrameworkElement element, DockWindowStateEventArgs e)
        {
        }

        private void DockStateChanging(FrameworkElement sender, DockStateChangingEventArgs e)
        {
        }

        private void CloseAllTabs(object sender, CloseTabEventArgs e)
        {
        }

        private void WindowVisibilityChanged(object sender, RoutedEventArgs e)
        {
        }

        private void TabClosed(object sender, CloseTabEventArgs e)
        {
        }

        /// <summary>
        /// Only a Float-to-Hidden change queues the element. A Closed handler is attached to every
        /// NativeFloatWindow open at that moment, on each such change, so one window can hold
        /// several subscriptions; after the first run clears the list, the others find it empty.
        /// </summary>
        private void DockStateChanged(FrameworkElement element, DockStateEventArgs e)
        {
            if (e.OldState == DockState.Float && e.NewState == DockState.Hidden)
            {
                this.closedActiveElements.Add(element);

                foreach (object obj in System.Windows.Application.Current.Windows)
                {
                    if (obj is NativeFloatWindow)
                        (obj as NativeFloatWindow).Closed += NativeFloatWindow_Closed;
                }
            }
        }

        /// <summary>
        /// Tells each queued instrument its UI window closed, then empties the queue so no
        /// instrument is told twice for the same hide.
        /// </summary>
        private void NativeFloatWindow_Closed(object sender, EventArgs e)
        {
            foreach (FrameworkElement el in this.closedActiveElements)
                ((InstrumentBase)el.Tag).HandleUiWindowClose(false);

            this.closedActiveElements.Clear();
        }

        private void CloseButtonClick(object sender, CloseButtonEventArgs args)
        {
        }

        /// <summary>
        /// A null Tag leaves the close untouched. When the instrument UI is not floating and its
        /// settings mark the window open, HandleUiWindowClose runs here and again at the end. When
        /// it floats inside a tabbed host, the close is cancelled and the item is hidden instead.
        /// Every non-null path ends with HandleUiWindowClose(false).
        /// </summary>
        private void WindowClosing(object sender, WindowClosingEventArgs args)
        {
            InstrumentBase i = (InstrumentBase)args.TargetItem.Tag;

            if (i != null)
            {
                DockState targetState = DockingManager.GetState(args.TargetItem);
                DockedElementTabbedHost dher = DockingManager.GetHost(args.TargetItem, targetState);
                if (DockingManager.GetState(i.UI) != DockState.Float)
                {
                    if (i.Settings.IsInstrumentWindowOpen == true)
                        i.HandleUiWindowClose(false);
                }
                else if (targetState == DockState.Float && dher != null && dher.InternalTabControl != null)
                {
                    DockingManager.SetState(args.TargetItem, DockState.Hidden);
                    args.Cancel = true;
                }

                i.HandleUiWindowClose(false);
            }
        }

        /// <summary>
        /// Swaps the element between Dock and Float; any other state, such as Hidden, is left as it
        /// is.
        /// </summary>
        public static void SetToolBarDockingManagerState(FrameworkElement mainWindowToolBarStackPanel)
        {
            switch (DockingManager.GetState(mainWindowToolBarStackPanel))
            {
                case DockState.Dock:
                    DockingManager.SetState(mainWindowToolBarStackPanel, DockState.Float);
                    break;
                case DockState.Float:
                    DockingManager.SetState(mainWindowToolBarStackPanel, DockState.Dock);
                    break;
            }
        }
    }
}
