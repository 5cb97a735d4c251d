namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels
{
    using System;
    using App.Interfaces;
    using IXVEVO.Models.DeliveryAndStatus.Interfaces;
    using IXVEVO.Models.EndPoints.Interfaces;
    using Interfaces;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Mvvm;
    using IXVEVO.Models.Core;
    using System.IO;
    using System.Windows;
    using System.Windows.Media;
    using Utilities;

    /// <summary>Class which represents base DataContext for a single job in delivery queue.</summary>
    /// Depending on content item can be either copy, scan or print job.
    public class ContentJobDataContextBase : BindableBase
    {
        #region Private data

        /// <summary>
        /// Progress field.
        /// </summary>
        private double _progress;

        /// <summary>
        /// Document name field.
        /// </summary>
        private string _documentName;

        /// <summary>
        /// Pages field.
        /// </summary>
        private int _pages;

        /// <summary>
        /// Preview image source.
        /// </summary>
        private ImageSource _previewImage;

        /// <summary>
        /// Destination field.
        /// </summary>
        private string _destination;

        /// <summary>
        /// Job size field.
        /// </summary>
        private string _jobSize;

        /// <summary>
        /// Job submitted time field.
        /// </summary>
        private DateTime _submitted;

        /// <summary>
        /// ViewJobStatus field.
        /// </summary>
        private ViewJobStatus _status;

        /// <summary>
        /// Status detail field.
        /// </summary>
        private string _statusDetail;

        /// <summary>
        /// Endpoint field.
        /// </summary>
        private string _endPoint;

        /// <summary>
        /// URI field.
        /// </summary>
        private Uri _serviceUri;

        /// <summary>
        /// Support URI field.
        /// </summary>
        private Uri _serviceSuppportUri;

        /// <summary>
        /// Job status toast kind field.
        /// </summary>
        private JobStatusTemplateKind _serviceStatusToastKind;

        #endregion

        /// <summary>Initializes a new instance of the <see cref="ContentJobDataContextBase"/> class.</summary>
        protected ContentJobDataContextBase()
        {
        }

        #region Properties

        /// <summary>Gets job ID property.</summary>
        public Guid JobUuid { get; private set; }

        /// <summary>Gets job name property.</summary>
        public string DocumentName
        {
            get { return _documentName; }
            protected set { SetProperty(ref _documentName, value); }
        }

        /// <summary>Gets progress property.</summary>
        public double Progress
        {
            get { return _progress; }
            protected set { SetProperty(ref _progress, value); }
        }

        /// <summary>Gets job status property.</summary>
        public ViewJobStatus Status
        {
            get { return _status; }
            protected set { SetProperty(ref _status, value); }
        }

        /// <summary>Gets the job status detail string.  Note that its not guaranteed to be localized.</summary>
        public string StatusDetail
        {
            get { return _statusDetail; }
            protected set { SetProperty(ref _statusDetail, value); }
        }

        /// <summary>Gets pages property.</summary>
        public int Pages
        {
            get { return _pages; }
            protected set { SetProperty(ref _pages, value); }
        }

        /// <summary>Gets preview image property.</summary>
        public ImageSource PreviewImage
        {
            get { return _previewImage; }
            protected set { SetProperty(ref _previewImage, value); }
        }

        /// <summary>Gets destination property.</summary>
        public string Destination
        {
            get { return _destination; }
            protected set { SetProperty(ref _destination, value); }
        }

        /// <summary>Gets job size property.</summary>
        public string JobSize
        {
            get { return _jobSize; }
            protected set { SetProperty(ref _jobSize, value); }
        }

        /// <summary>Gets endpoint property.</summary>
        public string ServiceTypeName
        {
            get { return _endPoint; }
            protected set { SetProperty(ref _endPoint, value); }
        }

        /// <summary>Gets submitted time property.</summary>
        public DateTime Submitted
        {
            get { return _submitted; }
            protected set { SetProperty(ref _submitted, value); }
        }

        /// <summary>Gets service job status toast kind property.</summary>
        public JobStatusTemplateKind ServiceJobStatusToastKind
        {
            get { return _serviceStatusToastKind; }
            protected set { SetProperty(ref _serviceStatusToastKind, value); }
        }

        /// <summary>Gets service URI property.</summary>
        public Uri ServiceUri
        {
            get { return _serviceUri; }
            protected set { SetProperty(ref _serviceUri, value); }
        }

        /// <summary>Gets service Support URI property.</summary>
        public Uri ServiceSupportUri
        {
            get { return _serviceSuppportUri; }
            protected set { SetProperty(ref _serviceSuppportUri, value); }
        }

        #endregion
        #region Methods
        /// <summary>
        /// Processes IJobData to update the values.
        /// </summary>
        /// <param name="statusData">IJobData implementation.</param>
        /// <param name="resources">Resources object.</param>
        protected virtual void UpdateDataContext(IJobData statusData, IViewModelResources resources)
        {
            // Both arguments are checked before any property changes, so a null argument leaves
            // the view model untouched.
            Validator.ThrowIfNull(statusData, "statusData");
            Validator.ThrowIfNull(resources, "resources");

            // Progress and status detail are updated before Status is reassigned, because
            // UpdateStatusDetail compares the old Status with the new state to decide whether to
            // refresh.
            UpdateProgress(statusData);
            UpdateStatusDetail(statusData);

            // The mapped state passes through ProcessViewStatusChange so derived classes can hold
            // or override the status shown.
            Status = ProcessViewStatusChange(ContentJobStateEx.ToViewStatus(statusData.State));

            Pages = statusData.PageCount;

            // Shows delivered over total with zero decimals; for example 512000 of 2048000 bytes
            // would read as two metric values joined by a slash, formatted by BtyesConverter.
            JobSize = BtyesConverter.BytesToMetric(statusData.BytesDelivered, resources, 0)
                + @"/" + BtyesConverter.BytesToMetric(statusData.JobSize, resources, 0);
            // A preview that was not there before is looked for again on each update.
            if (PreviewImage == null)
            {
                InitializeJobImage(statusData.ContentFolder);
            }
        }

        /// <summary>
        /// Updates the job status detail string.
        /// </summary>
        /// <param name="statusData">Data class in which to find the string.</param>
        private void UpdateStatusDetail(IJobData statusData)
        {
            // We don't know when the status detail string stops changing so we'll only update the 
            // value as long as the status hasn't changed.
            if (Status != ContentJobStateEx.ToViewStatus(statusData.State))
            {
                // If the delivery status is not empty and the status doesn't match the view status, try
                // grabbing the full status string.  Note that it's possible that the string is unchanged, 
                // (for example, if the job goes from out of memory to something else with the same level
                // of detail, such as 'device is disabled' or 'device is deleted').
                StatusDetail = string.Empty;
                // With an empty or missing delivery status XML, StatusDetail stays empty rather
                // than keeping the previous text.
                if (!string.IsNullOrEmpty(statusData.DeliveryStatusXml))
                {
                    var xmlData = new CustomDataXml();
                    xmlData.SetXmlString(statusData.DeliveryStatusXml);
                    string statusString;
                    // If the StatusString tag is absent, StatusDetail remains empty.
                    if (xmlData.GetTagValue("StatusString", out statusString))
                    {
                        StatusDetail = statusString;
                    }
                }
            }
        }

        /// <summary>Method updates the progress property.</summary>
        /// <param name="statusData">IJobData object.</param>
        protected virtual void UpdateProgress(IJobData statusData)
        {
            // Progress only moves forward, except that an incoming value whose integer part is
            // zero always replaces it; for example 40 then 35 keeps 40, but 40 then 0.5 becomes
            // 0.5.
            Progress = Progress < statusData.Progress || (int)statusData.Progress == 0
                ? statusData.Progress : Progress;
        }

        /// <summary>Processes view status changes.</summary>
        /// <param name="viewJobStatus">The view job status.</param>
        /// <returns></returns>
        protected virtual ViewJobStatus ProcessViewStatusChange(ViewJobStatus viewJobStatus)
        {
            // The base class shows the mapped status unchanged.
            return viewJobStatus;
        }

        /// <summary>
        /// Initializes DataContext.
        /// </summary>
        /// <param name="jobData">Content delivery job.</param>
        /// <param name="resources">Resources object.</param>
        protected void InitializeDataContext(IJobData jobData, IViewModelResources resources)
        {
            Validator.ThrowIfNull(jobData, "jobData");
            Validator.ThrowIfNull(resources, "resources");

            // JobUuid is set only here, so a job keeps the same identity across later updates.
            JobUuid = jobData.JobUuid;
            DocumentName = jobData.JobName;
            Destination = jobData.JobDestination;
            // InitializeJobImage throws when ContentFolder is null or empty, so every job must
            // have a content folder.
            InitializeJobImage(jobData.ContentFolder);
            Submitted = jobData.JobCreated;
            ServiceTypeName = ResourcesHelper.GetServiceTypeName(resources, jobData.ServiceType);

            // The service type string picks which links and toast template are used; unrecognized
            // types get the default website, support site and template.
            switch (jobData.ServiceType)
            {
                case "JetAdvantage":
                    ServiceUri = JobData.OnDemandWebsiteUri;
                    ServiceSupportUri = JobData.OnDemandHelptUri;
                    ServiceJobStatusToastKind = JobStatusTemplateKind.ServiceLinks;
                    break;
                case "EnterprisePPLService":
                case "PPLService":
                    ServiceUri = JobData.DefaultServiceWebsite;
                    ServiceSupportUri = JobData.DefaultServiceSupportWebsite;
                    ServiceJobStatusToastKind = JobStatusTemplateKind.ServicePickupCode;
                    break;
                default:
                    ServiceUri = JobData.DefaultServiceWebsite;
                    ServiceSupportUri = JobData.DefaultServiceSupportWebsite;
                    ServiceJobStatusToastKind = JobStatusTemplateKind.Default;
                    break;
            }

            // For a job that is already failed, the error template replaces whatever the service
            // type selected above.
            if (jobData.State == ContentJobState.Failed ||
                jobData.State == ContentJobState.FailedRetry ||
                jobData.State == ContentJobState.FailedPaused)
            {
                ServiceJobStatusToastKind = JobStatusTemplateKind.DefaultError;
            }

            // Ends with a full update so that progress, status, pages and size are filled in from
            // the same job data.
            UpdateDataContext(jobData, resources);
        }

        /// <summary>
        /// Updates the view model with the appropriate image file path.
        /// </summary>
        /// <param name="contentFolder">The content folder for the job.</param>
        private void InitializeJobImage(string contentFolder)
        {
            Validator.ThrowIfNullOrEmpty(contentFolder, "contentFolder");
            // An image that is already loaded is never reloaded or replaced.
            if (PreviewImage == null)
            {
                string documentPreviewLocation = Path.Combine(contentFolder, "DocumentPreview.png");
                string documentPageLocation = Path.Combine(contentFolder, "Document0Page0.png");
                // DocumentPreview.png is preferred, and the first page image is used only when it
                // is missing.
                string fileName = File.Exists(documentPreviewLocation) ? documentPreviewLocation
                    : File.Exists(documentPageLocation) ? documentPageLocation : null;
                if (fileName != null)
                {
                    if (PreviewImage == null)
                    {
                        // Get the bitmap but create
                        PreviewImage = ResourcesHelper.CreateBitmapFromUri(new Uri(fileName));
                    }
                }
                else
                {
                    // With neither file present, PreviewImage stays null so a later update can try
                    // again once a file appears.
                    PreviewImage = null;
                }
            }
        }
        #endregion
    }
}
