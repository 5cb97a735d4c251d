namespace IXVEVO.Models.DeliveryAndStatus.Events
{
    /// <summary>
    /// Numbered from 0 in declared order, so Starting is the default value of an uninitialised
    /// field.
    /// </summary>
    public enum JobManagerState
    {
        Starting,
        Started,
        ProcessingJobs,
        Idle,
        ShuttingDown,
        Shutdown,
        Discarded = Idle    // The view models' name for the manager idling out.
    }
}
