// Stand-in for SciChart's axis label providers (SciChart.Charting.Visuals.Axes.LabelProviders), written from
// this project's callers; it is not the vendor's code. A label provider turns a data value into label text;
// the stand-in's axes only hold it, since nothing is drawn.

using System;
using System.Globalization;

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    /// <summary>
    /// The data context of one tick label.
    /// </summary>
    public interface ITickLabelViewModel
    {
        /// <summary>
        /// Gets or sets the label text.
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// Gets a value indicating whether the label is written with an exponent.
        /// </summary>
        bool HasExponent { get; }
    }

    /// <summary>
    /// The data context of a tick label that holds the formatted text.
    /// </summary>
    public class DefaultTickLabelViewModel : ITickLabelViewModel
    {
        /// <summary>
        /// Gets or sets the label text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets a value indicating whether the label text is written in scientific notation.
        /// </summary>
        public virtual bool HasExponent
        {
            get { return this.Text != null && this.Text.IndexOfAny(new[] { 'E', 'e' }) >= 0; }
        }
    }

    /// <summary>
    /// Formats the data values of an axis.
    /// </summary>
    public interface ILabelProvider
    {
        /// <summary>
        /// Formats a tick label.
        /// </summary>
        /// <param name="dataValue">The data value.</param>
        /// <returns>The label text.</returns>
        string FormatLabel(IComparable dataValue);

        /// <summary>
        /// Formats a cursor label.
        /// </summary>
        /// <param name="dataValue">The data value.</param>
        /// <returns>The label text.</returns>
        string FormatCursorLabel(IComparable dataValue);

        /// <summary>
        /// Creates the data context of a tick label.
        /// </summary>
        /// <param name="dataValue">The data value.</param>
        /// <returns>The data context.</returns>
        ITickLabelViewModel CreateDataContext(IComparable dataValue);

        /// <summary>
        /// Brings the data context of a tick label up to a data value.
        /// </summary>
        /// <param name="labelDataContext">The data context.</param>
        /// <param name="dataValue">The data value.</param>
        /// <returns>The data context.</returns>
        ITickLabelViewModel UpdateDataContext(ITickLabelViewModel labelDataContext, IComparable dataValue);
    }

    /// <summary>
    /// Base of the label providers: tick label data contexts carry the text FormatLabel gives.
    /// </summary>
    public abstract class LabelProviderBase : ILabelProvider
    {
        /// <summary>
        /// Formats a tick label.
        /// </summary>
        /// <param name="dataValue">The data value.</param>
        /// <returns>The label text.</returns>
        public abstract string FormatLabel(IComparable dataValue);

        /// <summary>
        /// Formats a cursor label; by default as a tick label.
        /// </summary>
        /// <param name="dataValue">The data value.</param>
        /// <returns>The label text.</returns>
        public virtual string FormatCursorLabel(IComparable dataValue)
        {
            return this.FormatLabel(dataValue);
        }

        /// <summary>
        /// Creates the data context of a tick label.
        /// </summary>
        /// <param name="dataValue">The data value.</param>
        /// <returns>The data context.</returns>
        public virtual ITickLabelViewModel CreateDataContext(IComparable dataValue)
        {
            return this.UpdateDataContext(new DefaultTickLabelViewModel(), dataValue);
        }

        /// <summary>
        /// Sets the text of the data context to the formatted data value.
        /// </summary>
        /// <param name="labelDataContext">The data context.</param>
        /// <param name="dataValue">The data value.</param>
        /// <returns>The data context.</returns>
        public virtual ITickLabelViewModel UpdateDataContext(ITickLabelViewModel labelDataContext, IComparable dataValue)
        {
            labelDataContext.Text = this.FormatLabel(dataValue);
            return labelDataContext;
        }
    }

    /// <summary>
    /// Formats numeric data values as numbers in the current culture.
    /// </summary>
    public class NumericLabelProvider : LabelProviderBase
    {
        /// <summary>
        /// Formats a tick label.
        /// </summary>
        /// <param name="dataValue">The data value.</param>
        /// <returns>The label text.</returns>
        public override string FormatLabel(IComparable dataValue)
        {
            return System.Convert.ToDouble(dataValue, CultureInfo.InvariantCulture).ToString(CultureInfo.CurrentCulture);
        }
    }
}
