using System;

using Branelor.MeaConfigurations;

namespace BetaScreen
{
    /// <summary>
    /// Names and labels shown to the user.
    /// </summary>
    public static class Nomenclature
    {
        /// <summary>
        /// Gets the label of an electrode: its name in the MEA layout.
        /// </summary>
        /// <param name="meaLayout">The MEA layout (may be null).</param>
        /// <param name="hwChannelID">The hardware channel ID of the electrode.</param>
        /// <returns>The electrode name, or an empty string if the layout does not know the channel.</returns>
        public static string CreateElectrodeLabel(MeaLayout meaLayout, int hwChannelID)
        {
            MeaElectrode electrode = meaLayout?.GetElectrodeFromHardwareID(hwChannelID);
            return electrode?.Name ?? "";
        }

        /// <summary>
        /// Formats a time span given in microseconds as hh:mm:ss.
        /// </summary>
        /// <param name="timeInMicroSeconds">The time in microseconds.</param>
        /// <returns>The time as hh:mm:ss (hours not limited to 24).</returns>
        public static string GetTimeAsHhMmSs(long timeInMicroSeconds)
        {
            TimeSpan time = TimeSpan.FromTicks(timeInMicroSeconds * 10);
            return ((long)time.TotalHours).ToString("00") + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");
        }
    }
}
