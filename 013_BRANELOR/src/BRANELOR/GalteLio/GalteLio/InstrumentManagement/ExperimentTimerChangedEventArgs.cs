namespace GalteLio.InstrumentManagement
{
    public enum EnExperimentTimer
    {
        Manual        = 0,
        DataSource    = 1,
        DedicatedTimer = 2
    }
}
