namespace Branelor.ProcessCommunication.Utils
{
  /// <summary>
  /// Interface for lambda expression tree calls
  /// </summary>
  internal interface IInvokableMethod
  {
    /// <summary>
    /// Invokes method call for instance obj with providing parameters
    /// </summary>
    /// <param name="obj">Current instance</param>
    /// <param name="parameter">Method parameter list</param>
    void Invoke(object obj, object[] parameter);
  }
}
