namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Interfaces
{
    /// <summary>
    /// Provides mapping to key values. 
    /// </summary>
    public enum ResourceKeyParts
    {
        /// <summary>
        /// Names parts that are combined into resource keys.
        /// </summary>
        ToastTitle,
        Text,
        ServiceName,
        ButtonContent,
        Template,
        JobStatus,

    }
}
