namespace NorneMex.Core.Ports
{
    /// <summary>
    /// A port that provides a data stream to connected in-ports (DataOutPort).
    /// </summary>
    public interface IDataOutPort
    {
    }
}
