namespace IXVEVO.DeliveryAndStatus.Desktop.App.Interfaces
{
    /// <summary>
    /// The result state of a user prompt.
    /// </summary>
    public enum UserPromptStatus
    {
        /// <summary>
        /// Default value before the prompt has any result.
        /// </summary>
        Unknown,
        Error,
        Success,
        Canceled,
        ConnectionError
    }
}
