namespace IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces
{
    /// <summary>
    /// Paused is 0, the default of an unset field, so a delivery's wait handle (reset) agrees
    /// with it; Running is the view models' name for NotPaused.
    /// </summary>
    public enum DeliveryPausedState
    {
        Paused,
        NotPaused,
        Running = NotPaused
    }
}
