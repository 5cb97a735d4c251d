namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Events
{
    /// <summary>
    /// This enums defines which kind of delivery specific event has occurred.
    /// </summary>
    public enum DeliveryEventKind
    {
        /// <summary>
        /// Events about a single job; the Delivery values concern delivery as a whole.
        /// </summary>
        JobAdded,
        JobSuccessful,
        JobError,
        DeliveryPaused,
        DeliveryResumed,
        DeliveryErrors,
        DeliveryOverallStatusChanged,
    }
}
