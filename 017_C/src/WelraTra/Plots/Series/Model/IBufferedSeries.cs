/*
 * Base for buffered series: a settable decimal buffer length.
 */
namespace WelraTra.Plots.Series.Model
{
    public interface IBufferedSeries
    {
        decimal BufferLength { get; set; }
    }
}
