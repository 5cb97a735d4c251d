namespace IXVEVO.Models.EndPoints
{
    /// <summary>
    /// Extends EndPointState - EndPointState can not express a "Condition Code"
    /// </summary>
    public enum EndPointCondition 
    {
        // Same as Error State
        CredentialsInvalid = 0,

        // Condition unique to a "Busy" Endpoint
        TimedOut,

        // General communication issue
        CommunicationError,

        // These conditions are all Error State but conditional "Codes" can not be proxied through enum type
        CredentialsMissing,
        /// <summary>
        /// The values continue from 0 in declared order, so adding a member anywhere but the end
        /// changes the values of the members after it.
        /// </summary>
        CredentialsExpired,

        // Seldom used
        ResourceEmpty,

        // Eg. Only return this error state if JobData ALSO has valid endpoint "Hints". Indicator that the endpoint wasn't created or configured properly..
        // Bad Job
        ConfigurationRequired,

        // Associated Condition with Ready State
        Idle,

        // Associated Condition with Busy State
        Processing,

        // Associated Condition connection controls
        Connecting,
        Disconnecting,

        // Eg. JetAdvantage. On disconnect endpoint state goes to "Paused" but re-connect is desired when p-t interface is loaded
        ResumeOnLoad,

        // Associated Condition for NeedsUserInteraction state
        UserInteractionRequired
    }
}
