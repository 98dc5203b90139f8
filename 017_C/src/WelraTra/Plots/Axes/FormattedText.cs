using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace WelraTra.Plots.Axes
{
    /// <summary>
    /// A tick label of an axis: its text (in the axis' numerical notation) and the rectangle it takes on the
    /// axis canvas. The anchor point is the label's top centre (X axis, centred text) or the middle of its
    /// right (right aligned text) or left (left aligned text) edge.
    /// </summary>
    public class FormattedText
    {
        private readonly Thickness padding;
        private readonly TextAlignment textAlignment;

        public FormattedText(int x, int y, Thickness padding, string text, TextAlignment textAlignment, ScientificNumericalNotation notation)
        {
            this.padding = padding;
            this.textAlignment = textAlignment;
            this.Text = ApplyNotation(text, notation);

            var size = this.Measure();
            double left;
            double top;
            switch (textAlignment)
            {
                case TextAlignment.Center:
                    left = x - size.Width / 2;
                    top = y;
                    break;
                case TextAlignment.Right:
                    left = x - size.Width;
                    top = y - size.Height / 2;
                    break;
                default:
                    left = x;
                    top = y - size.Height / 2;
                    break;
            }
            this.LabelRect = new Rect(left, top, size.Width, size.Height);
        }

        public string Text { get; private set; }

        public Rect LabelRect { get; private set; }

        internal TextBlock CreateTextBlock()
        {
            return new TextBlock { Text = this.Text, Padding = this.padding, TextAlignment = this.textAlignment };
        }

        private Size Measure()
        {
            var textBlock = this.CreateTextBlock();
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return textBlock.DesiredSize;
        }

        /// <summary>
        /// None: the text as it is; Normalized: 3.0e0; E: 3e0.
        /// </summary>
        private static string ApplyNotation(string text, ScientificNumericalNotation notation)
        {
            double value;
            if (notation == ScientificNumericalNotation.None ||
                !double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
            {
                return text;
            }
            return value.ToString(notation == ScientificNumericalNotation.Normalized ? "0.0e0" : "0e0", CultureInfo.CurrentCulture);
        }
    }
}
