namespace NorneMex.Core.Ports
{
    /// <summary>
    /// A port that receives data from a DataOutPort (DataInPort, TriggerInPort).
    /// </summary>
    public interface IDataInPort
    {
    }
}
