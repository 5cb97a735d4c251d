using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Events;



namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Interfaces
{
    
    /// <summary>
    /// Presenter or Controller for User Prompt View and the associated IUserPromptDataContext.
    /// Show a UserPrompt for a given job in the GUI.
    /// </summary>    
    public interface IUserPromptPresenter
    {
        /// <summary>
        /// Callers can check this before Show to avoid opening a second prompt.
        /// </summary>
        bool IsUserPromptActive { get; }

        /// <summary>
        /// Shows the user prompt for the given job.
        /// </summary>
        /// <param name="jobVm">The job view model.</param>
        bool Show(ContentJobViewModel jobVm);

        /// <summary>
        /// Closes the prompt currently shown, if any.
        /// </summary>
        void CloseActivePrompt();
    }
}
