namespace GalteLio.InstrumentManagement
{
    public enum EnDaqStatus
    {
        StartingProcess = 0,
        RunningState    = 1,
        ResumingProcess = 2,
        ResumedState    = 3,
        PausingProcess  = 4,
        PausedState     = 5,
        StoppingProcess = 6,
        StoppedStateNormal    = 7,
        StoppedStateError = 8
    }
}
