using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelraTra.Helper
{
    /// <summary>
    /// Adds and removes the children of the panels an axis draws on.
    /// </summary>
    internal static class GridExensions
    {
        /// <summary>
        /// Removes <paramref name="child"/> from <paramref name="panel"/>; nothing happens for a null child.
        /// </summary>
        public static void RemoveChild(this Panel panel, UIElement child)
        {
            if (child != null)
            {
                panel.Children.Remove(child);
            }
        }

        /// <summary>
        /// The first child of the collection for which <paramref name="predicate"/> is true, or null.
        /// </summary>
        public static UIElement FirstOrDefault(this UIElementCollection children, Func<UIElement, bool> predicate)
        {
            foreach (UIElement child in children)
            {
                if (predicate(child))
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds the text of <paramref name="label"/> to <paramref name="canvas"/> at the label's place.
        /// </summary>
        public static void AddLabel(this Canvas canvas, Plots.Axes.FormattedText label, Brush foreground)
        {
            var textBlock = label.CreateTextBlock();
            if (foreground != null)
            {
                textBlock.Foreground = foreground;
            }
            Canvas.SetLeft(textBlock, label.LabelRect.Left);
            Canvas.SetTop(textBlock, label.LabelRect.Top);
            canvas.Children.Add(textBlock);
        }
    }
}
