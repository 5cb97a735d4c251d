/*
 * Declares two view-model enums: the kinds of job status template, and the kinds of registration
 * input.
 */
namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels
{  
    public enum JobStatusTemplateKind
    {
        Default,
        DefaultError,
        ServiceLinks,
        ServicePickupCode,
    }

    public enum RegistrationInputMode
    {
        UserEmail,
        UserPin,
        EpeServerAddress,
        EpeUserPin,
    }
}
