/*
 * Holds the export dialog's settings: three Units objects for pre time, post time and timeout,
 * plus the export method. Each unit's factor is the number of nanoseconds in one unit. The
 * constructor fills the unit lists, sets default durations in nanoseconds and selects the
 * around-events method.
 */
using GalteLio.UserInteraction;

namespace ExplorerPlugins.ValreMex.ExportDialog
{
    public class DlgExportSettings
    {
        public Units PreTimeUnits { get; set; }
        public Units PostTimeUnits { get; set; }
        public Units TimeoutUnits { get; set; }
        public EnExportMethod ExportMethod { get; set; }

        public DlgExportSettings()
        {
            PreTimeUnits = new Units();
            PreTimeUnits.Add(new Unit("s", 1000*1000*1000));
            PreTimeUnits.Add(new Unit("ms", 1000*1000));

            PostTimeUnits = new Units();
            PostTimeUnits.Add(new Unit("s", 1000*1000*1000));
            PostTimeUnits.Add(new Unit("ms", 1000*1000));

            TimeoutUnits = new Units();
            // The cast to long is needed because 60 × 10^9 overflows int; the other factors (at
            // most 10^9) fit in int.
            TimeoutUnits.Add(new Unit("min", 60 * 1000 * 1000 * (long)1000));
            TimeoutUnits.Add(new Unit("s", 1000 * 1000 * 1000));
            TimeoutUnits.Add(new Unit("ms", 1000 * 1000));

            // Defaults in nanoseconds: 10 ms pre time, 50 ms post time and 10 s timeout.
            PreTimeUnits.TimeInNanoSeconds = 10*1000*1000;
            PostTimeUnits.TimeInNanoSeconds = 50*1000*1000;
            TimeoutUnits.TimeInNanoSeconds = 10L * 1000 * 1000 * 1000;

            ExportMethod = EnExportMethod.AroundEvents;
        }
    }
}
