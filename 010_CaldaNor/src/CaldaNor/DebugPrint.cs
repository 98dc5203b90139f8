using System.Diagnostics;

namespace CaldaNor
{
    public static class DebugPrint
    {
        /// <summary>
        /// Writes the message to the debug output.
        /// </summary>
        public static void Print(string message)
        {
            Debug.WriteLine(message);
        }
    }
}
