/*
 * Raises sweep count, source instrument and trigger index for each sweep notification.
 */
using System;

namespace GalteLio.InstrumentManagement
{
    public interface ISweepNotifier
    {
        event Action<SweepNotificationEventArgs> EvtSweepNotification;
    }
}
