namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Events
{
    using System;
    using IXVEVO.Models.Core;

    /// <summary>
    /// Class to define the user interaction required event args.
    /// </summary>
    public class UserInteractionRequiredEventArgs : EventArgs
    {
        /// <summary>Initializes a new instance of the <see cref="UserInteractionRequiredEventArgs"/> class.</summary>
        /// <param name="jobViewModel">The job view model.</param>
        public UserInteractionRequiredEventArgs(ContentJobViewModel jobViewModel)
        {
            // A job view model is required, so JobContext is never null.
            Validator.ThrowIfNull(jobViewModel, "jobViewModel");
            JobContext = jobViewModel;
        }

        /// <summary>Gets the job context.</summary>
        public ContentJobViewModel JobContext { get; private set; }
    }
}
