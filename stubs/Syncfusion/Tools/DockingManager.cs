// Stand-in for Syncfusion's WPF DockingManager, written from this project's callers; it is not the vendor's code.
// The manager holds its child elements (as logical children) with their docking settings as attached
// properties. Setting an element's State raises DockStateChanging (which may cancel it) and DockStateChanged;
// setting ActiveWindow raises ActiveWindowChanged; SaveDockState/LoadDockState write and read the state,
// side, target and floating rectangle of the named children. Nothing is laid out, so there are no tab hosts
// (GetHost gives null) and no user closes a window: the close and visibility events are never raised.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;

namespace Syncfusion.Windows.Tools.Controls
{
    /// <summary>
    /// Docks, tabs and floats its child elements.
    /// </summary>
    [ContentProperty(nameof(Children))]
    public class DockingManager : Control
    {
        /// <summary>
        /// Identifies the State attached property: whether the element is docked, floating or hidden.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.RegisterAttached("State", typeof(DockState), typeof(DockingManager), new PropertyMetadata(DockState.Dock, OnStateChanged, CoerceState));

        /// <summary>
        /// Identifies the <see cref="ActiveWindow"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ActiveWindowProperty =
            DependencyProperty.Register(nameof(ActiveWindow), typeof(FrameworkElement), typeof(DockingManager), new PropertyMetadata(null, OnActiveWindowChanged));

        /// <summary>
        /// The manager an element is a child of.
        /// </summary>
        private static readonly DependencyProperty OwnerProperty =
            DependencyProperty.RegisterAttached("Owner", typeof(DockingManager), typeof(DockingManager));

        /// <summary>
        /// Identifies the CanAutoHide attached property: whether the element may be auto-hidden.
        /// </summary>
        public static readonly DependencyProperty CanAutoHideProperty =
            DependencyProperty.RegisterAttached("CanAutoHide", typeof(bool), typeof(DockingManager), new PropertyMetadata(true));

        /// <summary>
        /// Gets whether the element may be auto-hidden.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static bool GetCanAutoHide(DependencyObject element)
        {
            return (bool)element.GetValue(CanAutoHideProperty);
        }

        /// <summary>
        /// Sets whether the element may be auto-hidden.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetCanAutoHide(DependencyObject element, bool value)
        {
            element.SetValue(CanAutoHideProperty, value);
        }

        /// <summary>
        /// Identifies the CanClose attached property: whether the element may be closed.
        /// </summary>
        public static readonly DependencyProperty CanCloseProperty =
            DependencyProperty.RegisterAttached("CanClose", typeof(bool), typeof(DockingManager), new PropertyMetadata(true));

        /// <summary>
        /// Gets whether the element may be closed.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static bool GetCanClose(DependencyObject element)
        {
            return (bool)element.GetValue(CanCloseProperty);
        }

        /// <summary>
        /// Sets whether the element may be closed.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetCanClose(DependencyObject element, bool value)
        {
            element.SetValue(CanCloseProperty, value);
        }

        /// <summary>
        /// Identifies the CanDock attached property: whether the element may be docked.
        /// </summary>
        public static readonly DependencyProperty CanDockProperty =
            DependencyProperty.RegisterAttached("CanDock", typeof(bool), typeof(DockingManager), new PropertyMetadata(true));

        /// <summary>
        /// Gets whether the element may be docked.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static bool GetCanDock(DependencyObject element)
        {
            return (bool)element.GetValue(CanDockProperty);
        }

        /// <summary>
        /// Sets whether the element may be docked.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetCanDock(DependencyObject element, bool value)
        {
            element.SetValue(CanDockProperty, value);
        }

        /// <summary>
        /// Identifies the CanDrag attached property: whether the element may be dragged.
        /// </summary>
        public static readonly DependencyProperty CanDragProperty =
            DependencyProperty.RegisterAttached("CanDrag", typeof(bool), typeof(DockingManager), new PropertyMetadata(true));

        /// <summary>
        /// Gets whether the element may be dragged.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static bool GetCanDrag(DependencyObject element)
        {
            return (bool)element.GetValue(CanDragProperty);
        }

        /// <summary>
        /// Sets whether the element may be dragged.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetCanDrag(DependencyObject element, bool value)
        {
            element.SetValue(CanDragProperty, value);
        }

        /// <summary>
        /// Identifies the CanFloat attached property: whether the element may float.
        /// </summary>
        public static readonly DependencyProperty CanFloatProperty =
            DependencyProperty.RegisterAttached("CanFloat", typeof(bool), typeof(DockingManager), new PropertyMetadata(true));

        /// <summary>
        /// Gets whether the element may float.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static bool GetCanFloat(DependencyObject element)
        {
            return (bool)element.GetValue(CanFloatProperty);
        }

        /// <summary>
        /// Sets whether the element may float.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetCanFloat(DependencyObject element, bool value)
        {
            element.SetValue(CanFloatProperty, value);
        }

        /// <summary>
        /// Identifies the CanFloatMaximize attached property: whether the floating window of the element may be maximized.
        /// </summary>
        public static readonly DependencyProperty CanFloatMaximizeProperty =
            DependencyProperty.RegisterAttached("CanFloatMaximize", typeof(bool), typeof(DockingManager), new PropertyMetadata(false));

        /// <summary>
        /// Gets whether the floating window of the element may be maximized.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static bool GetCanFloatMaximize(DependencyObject element)
        {
            return (bool)element.GetValue(CanFloatMaximizeProperty);
        }

        /// <summary>
        /// Sets whether the floating window of the element may be maximized.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetCanFloatMaximize(DependencyObject element, bool value)
        {
            element.SetValue(CanFloatMaximizeProperty, value);
        }

        /// <summary>
        /// Identifies the DesiredClientHeightInFloatMode attached property: the height of the client area of the element's floating window.
        /// </summary>
        public static readonly DependencyProperty DesiredClientHeightInFloatModeProperty =
            DependencyProperty.RegisterAttached("DesiredClientHeightInFloatMode", typeof(double), typeof(DockingManager), new PropertyMetadata(double.NaN));

        /// <summary>
        /// Gets the height of the client area of the element's floating window.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static double GetDesiredClientHeightInFloatMode(DependencyObject element)
        {
            return (double)element.GetValue(DesiredClientHeightInFloatModeProperty);
        }

        /// <summary>
        /// Sets the height of the client area of the element's floating window.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetDesiredClientHeightInFloatMode(DependencyObject element, double value)
        {
            element.SetValue(DesiredClientHeightInFloatModeProperty, value);
        }

        /// <summary>
        /// Identifies the DesiredHeightInFloatingMode attached property: the height of the element's floating window.
        /// </summary>
        public static readonly DependencyProperty DesiredHeightInFloatingModeProperty =
            DependencyProperty.RegisterAttached("DesiredHeightInFloatingMode", typeof(double), typeof(DockingManager), new PropertyMetadata(double.NaN));

        /// <summary>
        /// Gets the height of the element's floating window.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static double GetDesiredHeightInFloatingMode(DependencyObject element)
        {
            return (double)element.GetValue(DesiredHeightInFloatingModeProperty);
        }

        /// <summary>
        /// Sets the height of the element's floating window.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetDesiredHeightInFloatingMode(DependencyObject element, double value)
        {
            element.SetValue(DesiredHeightInFloatingModeProperty, value);
        }

        /// <summary>
        /// Identifies the DesiredWidthInDockedMode attached property: the width of the docked element.
        /// </summary>
        public static readonly DependencyProperty DesiredWidthInDockedModeProperty =
            DependencyProperty.RegisterAttached("DesiredWidthInDockedMode", typeof(double), typeof(DockingManager), new PropertyMetadata(double.NaN));

        /// <summary>
        /// Gets the width of the docked element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static double GetDesiredWidthInDockedMode(DependencyObject element)
        {
            return (double)element.GetValue(DesiredWidthInDockedModeProperty);
        }

        /// <summary>
        /// Sets the width of the docked element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetDesiredWidthInDockedMode(DependencyObject element, double value)
        {
            element.SetValue(DesiredWidthInDockedModeProperty, value);
        }

        /// <summary>
        /// Identifies the DesiredWidthInFloatingMode attached property: the width of the element's floating window.
        /// </summary>
        public static readonly DependencyProperty DesiredWidthInFloatingModeProperty =
            DependencyProperty.RegisterAttached("DesiredWidthInFloatingMode", typeof(double), typeof(DockingManager), new PropertyMetadata(double.NaN));

        /// <summary>
        /// Gets the width of the element's floating window.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static double GetDesiredWidthInFloatingMode(DependencyObject element)
        {
            return (double)element.GetValue(DesiredWidthInFloatingModeProperty);
        }

        /// <summary>
        /// Sets the width of the element's floating window.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetDesiredWidthInFloatingMode(DependencyObject element, double value)
        {
            element.SetValue(DesiredWidthInFloatingModeProperty, value);
        }

        /// <summary>
        /// Identifies the DockAbility attached property: where the element may be docked.
        /// </summary>
        public static readonly DependencyProperty DockAbilityProperty =
            DependencyProperty.RegisterAttached("DockAbility", typeof(DockAbility), typeof(DockingManager), new PropertyMetadata(DockAbility.All));

        /// <summary>
        /// Gets where the element may be docked.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static DockAbility GetDockAbility(DependencyObject element)
        {
            return (DockAbility)element.GetValue(DockAbilityProperty);
        }

        /// <summary>
        /// Sets where the element may be docked.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetDockAbility(DependencyObject element, DockAbility value)
        {
            element.SetValue(DockAbilityProperty, value);
        }

        /// <summary>
        /// Identifies the EnableInteropCompatibility attached property: whether the element's window hosts native content.
        /// </summary>
        public static readonly DependencyProperty EnableInteropCompatibilityProperty =
            DependencyProperty.RegisterAttached("EnableInteropCompatibility", typeof(bool), typeof(DockingManager), new PropertyMetadata(false));

        /// <summary>
        /// Gets whether the element's window hosts native content.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static bool GetEnableInteropCompatibility(DependencyObject element)
        {
            return (bool)element.GetValue(EnableInteropCompatibilityProperty);
        }

        /// <summary>
        /// Sets whether the element's window hosts native content.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetEnableInteropCompatibility(DependencyObject element, bool value)
        {
            element.SetValue(EnableInteropCompatibilityProperty, value);
        }

        /// <summary>
        /// Identifies the FloatingWindowRect attached property: the place and size of the element's floating window.
        /// </summary>
        public static readonly DependencyProperty FloatingWindowRectProperty =
            DependencyProperty.RegisterAttached("FloatingWindowRect", typeof(Rect), typeof(DockingManager), new PropertyMetadata(Rect.Empty));

        /// <summary>
        /// Gets the place and size of the element's floating window.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static Rect GetFloatingWindowRect(DependencyObject element)
        {
            return (Rect)element.GetValue(FloatingWindowRectProperty);
        }

        /// <summary>
        /// Sets the place and size of the element's floating window.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetFloatingWindowRect(DependencyObject element, Rect value)
        {
            element.SetValue(FloatingWindowRectProperty, value);
        }

        /// <summary>
        /// Identifies the Header attached property: the header of the element.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.RegisterAttached("Header", typeof(object), typeof(DockingManager));

        /// <summary>
        /// Gets the header of the element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static object GetHeader(DependencyObject element)
        {
            return (object)element.GetValue(HeaderProperty);
        }

        /// <summary>
        /// Sets the header of the element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetHeader(DependencyObject element, object value)
        {
            element.SetValue(HeaderProperty, value);
        }

        /// <summary>
        /// Identifies the ShowDocumentMenuItem attached property: whether the element's menu offers to show it as a document.
        /// </summary>
        public static readonly DependencyProperty ShowDocumentMenuItemProperty =
            DependencyProperty.RegisterAttached("ShowDocumentMenuItem", typeof(bool), typeof(DockingManager), new PropertyMetadata(true));

        /// <summary>
        /// Gets whether the element's menu offers to show it as a document.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static bool GetShowDocumentMenuItem(DependencyObject element)
        {
            return (bool)element.GetValue(ShowDocumentMenuItemProperty);
        }

        /// <summary>
        /// Sets whether the element's menu offers to show it as a document.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetShowDocumentMenuItem(DependencyObject element, bool value)
        {
            element.SetValue(ShowDocumentMenuItemProperty, value);
        }

        /// <summary>
        /// Identifies the ShowHorizontalTabGroupMenuItem attached property: whether the element's menu offers a horizontal tab group.
        /// </summary>
        public static readonly DependencyProperty ShowHorizontalTabGroupMenuItemProperty =
            DependencyProperty.RegisterAttached("ShowHorizontalTabGroupMenuItem", typeof(bool), typeof(DockingManager), new PropertyMetadata(true));

        /// <summary>
        /// Gets whether the element's menu offers a horizontal tab group.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static bool GetShowHorizontalTabGroupMenuItem(DependencyObject element)
        {
            return (bool)element.GetValue(ShowHorizontalTabGroupMenuItemProperty);
        }

        /// <summary>
        /// Sets whether the element's menu offers a horizontal tab group.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetShowHorizontalTabGroupMenuItem(DependencyObject element, bool value)
        {
            element.SetValue(ShowHorizontalTabGroupMenuItemProperty, value);
        }

        /// <summary>
        /// Identifies the ShowMoveMenuItem attached property: whether the element's menu offers to move it.
        /// </summary>
        public static readonly DependencyProperty ShowMoveMenuItemProperty =
            DependencyProperty.RegisterAttached("ShowMoveMenuItem", typeof(bool), typeof(DockingManager), new PropertyMetadata(true));

        /// <summary>
        /// Gets whether the element's menu offers to move it.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static bool GetShowMoveMenuItem(DependencyObject element)
        {
            return (bool)element.GetValue(ShowMoveMenuItemProperty);
        }

        /// <summary>
        /// Sets whether the element's menu offers to move it.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetShowMoveMenuItem(DependencyObject element, bool value)
        {
            element.SetValue(ShowMoveMenuItemProperty, value);
        }

        /// <summary>
        /// Identifies the ShowMovetoNextTabGroupMenuItem attached property: whether the element's menu offers to move it to the next tab group.
        /// </summary>
        public static readonly DependencyProperty ShowMovetoNextTabGroupMenuItemProperty =
            DependencyProperty.RegisterAttached("ShowMovetoNextTabGroupMenuItem", typeof(bool), typeof(DockingManager), new PropertyMetadata(true));

        /// <summary>
        /// Gets whether the element's menu offers to move it to the next tab group.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static bool GetShowMovetoNextTabGroupMenuItem(DependencyObject element)
        {
            return (bool)element.GetValue(ShowMovetoNextTabGroupMenuItemProperty);
        }

        /// <summary>
        /// Sets whether the element's menu offers to move it to the next tab group.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetShowMovetoNextTabGroupMenuItem(DependencyObject element, bool value)
        {
            element.SetValue(ShowMovetoNextTabGroupMenuItemProperty, value);
        }

        /// <summary>
        /// Identifies the ShowMovetoPreviousTabGroupMenuItem attached property: whether the element's menu offers to move it to the previous tab group.
        /// </summary>
        public static readonly DependencyProperty ShowMovetoPreviousTabGroupMenuItemProperty =
            DependencyProperty.RegisterAttached("ShowMovetoPreviousTabGroupMenuItem", typeof(bool), typeof(DockingManager), new PropertyMetadata(true));

        /// <summary>
        /// Gets whether the element's menu offers to move it to the previous tab group.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static bool GetShowMovetoPreviousTabGroupMenuItem(DependencyObject element)
        {
            return (bool)element.GetValue(ShowMovetoPreviousTabGroupMenuItemProperty);
        }

        /// <summary>
        /// Sets whether the element's menu offers to move it to the previous tab group.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetShowMovetoPreviousTabGroupMenuItem(DependencyObject element, bool value)
        {
            element.SetValue(ShowMovetoPreviousTabGroupMenuItemProperty, value);
        }

        /// <summary>
        /// Identifies the ShowVerticalTabGroupMenuItem attached property: whether the element's menu offers a vertical tab group.
        /// </summary>
        public static readonly DependencyProperty ShowVerticalTabGroupMenuItemProperty =
            DependencyProperty.RegisterAttached("ShowVerticalTabGroupMenuItem", typeof(bool), typeof(DockingManager), new PropertyMetadata(true));

        /// <summary>
        /// Gets whether the element's menu offers a vertical tab group.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static bool GetShowVerticalTabGroupMenuItem(DependencyObject element)
        {
            return (bool)element.GetValue(ShowVerticalTabGroupMenuItemProperty);
        }

        /// <summary>
        /// Sets whether the element's menu offers a vertical tab group.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetShowVerticalTabGroupMenuItem(DependencyObject element, bool value)
        {
            element.SetValue(ShowVerticalTabGroupMenuItemProperty, value);
        }

        /// <summary>
        /// Identifies the SideInDockedMode attached property: where the element docks beside its target.
        /// </summary>
        public static readonly DependencyProperty SideInDockedModeProperty =
            DependencyProperty.RegisterAttached("SideInDockedMode", typeof(DockSide), typeof(DockingManager), new PropertyMetadata(DockSide.Right));

        /// <summary>
        /// Gets where the element docks beside its target.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static DockSide GetSideInDockedMode(DependencyObject element)
        {
            return (DockSide)element.GetValue(SideInDockedModeProperty);
        }

        /// <summary>
        /// Sets where the element docks beside its target.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetSideInDockedMode(DependencyObject element, DockSide value)
        {
            element.SetValue(SideInDockedModeProperty, value);
        }

        /// <summary>
        /// Identifies the TargetNameInDockedMode attached property: the name of the element beside which the element docks.
        /// </summary>
        public static readonly DependencyProperty TargetNameInDockedModeProperty =
            DependencyProperty.RegisterAttached("TargetNameInDockedMode", typeof(string), typeof(DockingManager));

        /// <summary>
        /// Gets the name of the element beside which the element docks.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static string GetTargetNameInDockedMode(DependencyObject element)
        {
            return (string)element.GetValue(TargetNameInDockedModeProperty);
        }

        /// <summary>
        /// Sets the name of the element beside which the element docks.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetTargetNameInDockedMode(DependencyObject element, string value)
        {
            element.SetValue(TargetNameInDockedModeProperty, value);
        }

        /// <summary>
        /// Identifies the ZorderInFloatMode attached property: the z-order of the element's floating window.
        /// </summary>
        public static readonly DependencyProperty ZorderInFloatModeProperty =
            DependencyProperty.RegisterAttached("ZorderInFloatMode", typeof(int), typeof(DockingManager), new PropertyMetadata(0));

        /// <summary>
        /// Gets the z-order of the element's floating window.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static int GetZorderInFloatMode(DependencyObject element)
        {
            return (int)element.GetValue(ZorderInFloatModeProperty);
        }

        /// <summary>
        /// Sets the z-order of the element's floating window.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetZorderInFloatMode(DependencyObject element, int value)
        {
            element.SetValue(ZorderInFloatModeProperty, value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DockingManager"/> class.
        /// </summary>
        public DockingManager()
        {
            this.Children = new ChildCollection(this);
        }

        /// <summary>Raised before the state of a child changes.</summary>
        public event DockStateChangingEventHandler DockStateChanging;

        /// <summary>Raised after the state of a child changed.</summary>
        public event DockStateEventHandler DockStateChanged;

        /// <summary>Raised after the active window changed.</summary>
        public event PropertyChangedCallback ActiveWindowChanged;

        /// <summary>Raised when the window state of a child changed.</summary>
        public event DockWindowStateEventHandler DockWindowStateChanged;

        /// <summary>Raised when the close button of a child was clicked.</summary>
        public event EventHandler<CloseButtonEventArgs> CloseButtonClick;

        /// <summary>Raised before the window of a child closes.</summary>
        public event EventHandler<WindowClosingEventArgs> WindowClosing;

        /// <summary>Raised when all tabs were closed.</summary>
        public event EventHandler<CloseTabEventArgs> CloseAllTabs;

        /// <summary>Raised when a tab was closed.</summary>
        public event EventHandler<CloseTabEventArgs> TabClosed;

        /// <summary>Raised when the visibility of a window changed.</summary>
        public event RoutedEventHandler WindowVisibilityChanged;

        /// <summary>Raised when a child was hidden.</summary>
        public event ElementHiddenEventHandler ElementHidden;

        /// <summary>
        /// Gets the child elements.
        /// </summary>
        public ObservableCollection<FrameworkElement> Children { get; }

        /// <summary>
        /// Gets or sets the active child.
        /// </summary>
        public FrameworkElement ActiveWindow
        {
            get { return (FrameworkElement)this.GetValue(ActiveWindowProperty); }
            set { this.SetValue(ActiveWindowProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether floating children get native windows.
        /// </summary>
        public bool UseNativeFloatWindow { get; set; }

        /// <summary>
        /// Gets whether the element is docked, floating or hidden.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The value.</returns>
        public static DockState GetState(DependencyObject element)
        {
            return (DockState)element.GetValue(StateProperty);
        }

        /// <summary>
        /// Sets whether the element is docked, floating or hidden.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetState(DependencyObject element, DockState value)
        {
            // In this stub, setting State only stores the value and raises DockStateChanging and
            // DockStateChanged. Syncfusion's manager also moves the element into its docked,
            // floating or tabbed place, which nothing here does.
            element.SetValue(StateProperty, value);
        }

        /// <summary>
        /// Gets the tab host that shows the element in the state; the stand-in lays nothing out, so there is none.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="state">The state.</param>
        /// <returns>Null.</returns>
        public static DockedElementTabbedHost GetHost(DependencyObject element, DockState state)
        {
            return null;
        }

        /// <summary>
        /// Makes the element the active child of its manager.
        /// </summary>
        /// <param name="element">The element.</param>
        public static void SelectTab(FrameworkElement element)
        {
            var manager = (DockingManager)element.GetValue(OwnerProperty);
            if (manager != null)
            {
                manager.ActiveWindow = element;
            }
        }

        /// <summary>
        /// Writes the state, side, target and floating rectangle of the named children.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void SaveDockState(XmlWriter writer)
        {
            writer.WriteStartElement("DockingManager");
            foreach (FrameworkElement child in this.Children.Where(c => !string.IsNullOrEmpty(c.Name)))
            {
                writer.WriteStartElement("Element");
                writer.WriteAttributeString("Name", child.Name);
                writer.WriteAttributeString("State", GetState(child).ToString());
                writer.WriteAttributeString("SideInDockedMode", GetSideInDockedMode(child).ToString());
                if (GetTargetNameInDockedMode(child) != null)
                {
                    writer.WriteAttributeString("TargetNameInDockedMode", GetTargetNameInDockedMode(child));
                }

                writer.WriteAttributeString("FloatingWindowRect", GetFloatingWindowRect(child).ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads what <see cref="SaveDockState"/> wrote and gives it to the children of the same names.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void LoadDockState(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element || reader.Name != "Element")
                {
                    continue;
                }

                string name = reader.GetAttribute("Name");
                FrameworkElement child = this.Children.FirstOrDefault(c => c.Name == name);
                if (child == null)
                {
                    continue;
                }

                string target = reader.GetAttribute("TargetNameInDockedMode");
                if (target != null)
                {
                    SetTargetNameInDockedMode(child, target);
                }

                SetSideInDockedMode(child, (DockSide)Enum.Parse(typeof(DockSide), reader.GetAttribute("SideInDockedMode")));
                SetFloatingWindowRect(child, Rect.Parse(reader.GetAttribute("FloatingWindowRect")));
                SetState(child, (DockState)Enum.Parse(typeof(DockState), reader.GetAttribute("State")));
            }
        }

        /// <inheritdoc />
        protected override IEnumerator LogicalChildren
        {
            get { return this.Children.ToList().GetEnumerator(); }
        }

        private static object CoerceState(DependencyObject d, object baseValue)
        {
            var element = d as FrameworkElement;
            var manager = (DockingManager)d.GetValue(OwnerProperty);
            var current = (DockState)d.GetValue(StateProperty);
            if (manager != null && element != null && (DockState)baseValue != current)
            {
                var args = new DockStateChangingEventArgs((DockState)baseValue, element);
                manager.DockStateChanging?.Invoke(element, args);
                if (args.Cancel)
                {
                    return current;
                }
            }

            return baseValue;
        }

        private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var manager = (DockingManager)d.GetValue(OwnerProperty);
            if (manager != null && d is FrameworkElement element)
            {
                manager.DockStateChanged?.Invoke(element, new DockStateEventArgs((DockState)e.OldValue, (DockState)e.NewValue));
            }
        }

        private static void OnActiveWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DockingManager)d).ActiveWindowChanged?.Invoke(d, e);
        }

        /// <summary>
        /// The children of a manager: an element becomes the manager's logical child when added (and is not
        /// added if it already is another element's logical child).
        /// </summary>
        private sealed class ChildCollection : ObservableCollection<FrameworkElement>
        {
            private readonly DockingManager manager;

            public ChildCollection(DockingManager manager)
            {
                this.manager = manager;
            }

            protected override void InsertItem(int index, FrameworkElement item)
            {
                this.manager.AddLogicalChild(item);
                item.SetValue(OwnerProperty, this.manager);
                base.InsertItem(index, item);
            }

            protected override void SetItem(int index, FrameworkElement item)
            {
                this.Release(this[index]);
                this.manager.AddLogicalChild(item);
                item.SetValue(OwnerProperty, this.manager);
                base.SetItem(index, item);
            }

            protected override void RemoveItem(int index)
            {
                this.Release(this[index]);
                base.RemoveItem(index);
            }

            protected override void ClearItems()
            {
                foreach (FrameworkElement item in this)
                {
                    this.Release(item);
                }

                base.ClearItems();
            }

            private void Release(FrameworkElement item)
            {
                item.ClearValue(OwnerProperty);
                this.manager.RemoveLogicalChild(item);
            }
        }
    }
}
