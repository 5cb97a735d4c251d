namespace IXVEVO.Models.Core
{
    /// <summary>
    /// Results of WaitHandle.WaitAny: the index of the first handle, or the timeout value.
    /// </summary>
    public enum WaitHandleReturnValues
    {
        WaitSuccess = 0,
        WaitTimeout = 258
    }
}
