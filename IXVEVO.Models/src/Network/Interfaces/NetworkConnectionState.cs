namespace IXVEVO.Models.Network.Interfaces
{
    // Throughout the comments of this enum using state vs. status. Spec:
    // Each network profile is always in one of these states: State(), Change_In_Progress, or Transition_In_Progress. 
    // Each network profile can later move from one state to another under the following circumstances:
    // 1.	State() → Change_In_Progress 
    // If a user physically moves outside of the range of a wireless AP.
    // 
    // 2.	Change_In_Progress → Transition_In_Progress
    // If connection is detected while the Network Status Monitor is still in the process of notifying all Content Jobs of the current connection state. 
    // Eg. Determining if internet access is available can delay the transition and transition can happen while in this intermediate state.
    // 
    // 3.	Transition_In_Progress → State()
    // Immediately after all Content Jobs are notified of the new Network Status. 
    // Please note that we do not check for new, competing events while in the Transition_In_Progress state.
    // 
    // Note only disabled state is same for cable networks ans wireless
    public enum NetworkConnectionState
    {
        /// <summary>
        /// Network driver is not installed on the computer, or no computers on the printer network are enabled for network communication.
        /// OR Wireless connectivity has been disabled by the user
        /// </summary>
        Disabled,     

        /// <summary>
        /// Network cable is connected, local network configuration is correct, and communication with network peers is working. 
        /// OR Client is paired to the printer (if wireless) 
        /// </summary>
        ConnectedLocalAccess,   

        /// <summary>
        /// Devices have confirmed internet communication beyond the local network.
        /// </summary>
        ConnectedInternetAccess,

        /// <summary>
        /// Wireless network is out of range
        /// </summary>
        Disconnected
    }
}
