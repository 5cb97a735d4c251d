using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Models.Core;
using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
using IXVEVO.Models.EndPoints;
using IXVEVO.Models.EndPoints.Interfaces;
using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Network.Interfaces;

namespace EvraVel
{
    /// <summary>
    /// Connects by checking stored credentials and prompting until they validate, the token is
    /// cancelled, or the end point is disposed. One upload stream is opened on the first write and
    /// closed in WriteDone.
    /// </summary>
    public class ZalbeVelEndPoint : IXVEVO.Models.EndPoints.EndPoint, IAssemblyEndPoint
    {
        /// <summary>
        /// 1024 * 1024 = 1,048,576 bytes, assigned to SendBufferSize in the constructor.
        /// </summary>
        protected const UInt32 JETADVANTAGE_SEND_BUFFER_SIZE = (1024 * 1024);
        /// <summary>
        /// credential validation flag
        /// </summary>
        private bool _canConnect = false;
        /// <summary>
        /// flag to inform connectivity to wait as credentials are being validated
        /// </summary>
        private ManualResetEvent _continueConnect = new ManualResetEvent(false);
        /// <summary>
        /// HP jetadvantage on demand credential instance
        /// </summary>
        private HPCredential _credentials;
        /// <summary>
        /// method initialization flag
        /// </summary>
        protected Boolean? _initialized = null;
        /// <summary>
        /// flag set when the end point is connected
        /// </summary>
        protected bool _connected = false;
        /// <summary>
        /// HP jetadvantage on demand name
        /// </summary>
        protected String _appEndPointName;
        /// <summary>
        /// HP jetadvantage on demand client instance
        /// </summary>
        protected HPOnDemandClient _onDemandClient = null;
        /// <summary>
        /// flag to specify the status of user validation
        /// </summary>
        protected Boolean _unauthorizedUser = false;

        /// <summary>
        /// HP Web Client instance.
        /// </summary>
        protected HPWebClient _uploadClient = null;

        /// <summary>
        /// Stream instance used to write data upstream from the destination reference.
        /// </summary>
        protected Stream _uploadStream = null;

        /// <summary>
        /// handle that indicates HPJA credentials have been validation
        /// </summary>
        private EventWaitHandle _globalHPJACheckCredentialEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\++HPJAOnDemandRecheckEventName");
        /// <summary>
        /// Constructs the end point and configures framework settings with required values.
        /// </summary>
        /// <param name="appName">JetAdvantage application name.</param>
        public ZalbeVelEndPoint(string appName)
        {
            // The name must be non-empty because WriteAsync passes it to CreateUploadClient.
            Validator.ThrowIfNullOrEmpty(appName, "appName");
            _appEndPointName = appName;
            SendBufferSize = JETADVANTAGE_SEND_BUFFER_SIZE;
        }

        /// <summary>
        /// method initializes endpoint with delivery attributes and interface networkConnectivityService
        /// </summary>
        /// <param name="attributes">delivery attributes</param>
        /// <param name="connectivityService">network connectivity service</param>
        /// <returns>initialized succeeded or failed</returns>
        public bool InitializeEndPoint(IDeliveryAttributes attributes, INetworkConnectivityService connectivityService)
        {
            // Initialization runs only once. Later calls return the first result, even when it was
            // false.
            if (_initialized == null)
            {
                // Set to false before the checks, so a first call with a null argument leaves the
                // end point uninitialized for good.
                _initialized = false;

                if (attributes != null && connectivityService != null)
                {
                    _deliveryAttributes = attributes;
                    _connectivityService = connectivityService;
                    // This must follow the assignment above because it writes into
                    // _deliveryAttributes.Properties.
                    UpdateDeliveryAttributesAddress();
                    _initialized = true;

                }
            }
            return (bool)_initialized;
        }

        /// <summary>
        /// method will update address endpoint property based on HPOnDemand server url
        /// </summary>
        private void UpdateDeliveryAttributesAddress() 
        {
            HPCredential credentials = HPCredential.Create();
            HPOnDemandClient onDemandclient = new HPOnDemandClient(credentials);
            string serverUrl = onDemandclient.GetServerUrl();
            int indexHttp = serverUrl.IndexOf("://");
            if (indexHttp > 0)
            {
                serverUrl = serverUrl.Substring(indexHttp + ("://").Length);
            }
            _deliveryAttributes.Properties.Add("DestinationAddress", serverUrl);
            Address = serverUrl;
        }

        /// <summary>
        /// method sets the network adapter
        /// </summary>
        /// <param name="networkAdapter">network adaputer instance</param>
        public void SetNetworkAdapter(INetworkAdapter networkAdapter)
        {
            NetworkAdapter = networkAdapter;
        }

        /// <summary>
        /// method will initialize the destination reference and get the available application
        /// based on the credentials provided.
        /// </summary>
        public override async Task<bool> ConnectAsync(ICancelToken cancelToken)
        {
            return await Task.Run(() =>
            {
                // InitializeEndPoint must be called first. _initialized.Value throws
                // InvalidOperationException while it is still null.
                if (!_connected && _initialized.Value && !cancelToken.IsCancellationRequested)
                {
                    NotifyEndPointStatus(EndPointState.Sending);
                    _credentials = HPCredential.Create();
                    _onDemandClient = new HPOnDemandClient(_credentials);
                    String availableAppContent = _onDemandClient.GetAvailableAppsContent();
                    if (!cancelToken.IsCancellationRequested)
                    {
                        // An empty app list with a 401 status forces the credential check in the
                        // loop below, even when stored credentials exist.
                        if (String.IsNullOrEmpty(availableAppContent))
                        {
                            HttpStatusCode statusCode = _onDemandClient.GetWebStatusCode();

                            if (HttpStatusCode.Unauthorized == statusCode)
                            {
                                _unauthorizedUser = true;
                            }
                        }

                        bool isValidUser = false;
                        // Each pass that fails validation prompts the user. It then replaces the
                        // credential and client before the next pass.
                        while (!isValidUser && !cancelToken.IsCancellationRequested && !Disposed)
                        {

                            // When the user is not marked unauthorized and credentials exist, the
                            // user is accepted without calling ValidateUser.
                            if (_unauthorizedUser || !_credentials.Exists())
                            {
                                if (!_onDemandClient.ValidateUser())
                                {
                                    isValidUser = PromptAndValidateCredentials(cancelToken);
                                    // After a successful prompt the loop ends here without
                                    // validating again, because the prompt path already validated
                                    // the credentials.
                                    _onDemandClient = new HPOnDemandClient((_credentials = HPCredential.Create()));
                                    continue;
                                }
                            }
                            isValidUser = true;
                        }
                        if (isValidUser)
                        {
                            if (_globalHPJACheckCredentialEvent != null)
                            {
                                // Signals the machine-wide named event, which ends the wait in
                                // PromptAndValidateCredentials for every waiter sharing the name.
                                _globalHPJACheckCredentialEvent.Set();
                            }
                            _connected = true;
                            NotifyEndPointStatus(EndPointState.Success);
                        }
                        else
                        {
                            if (cancelToken.IsCancellationRequested)
                            {
                                NotifyEndPointStatus(EndPointState.Disconnecting);
                            }
                            else
                            {
                                NotifyEndPointStatus(EndPointState.Faulted);
                                // Reports the web exception status of the most recent client.
                                NotifyOnError(new Exception(_onDemandClient.GetWebExceptionStatusCode().ToString()));
                            }
                        }
                    }
                }
                // Also true when the end point was already connected before this call.
                return _connected;
            });

        }

        /// <summary>
        /// Disconnects from the destination indicated in the reference.
        /// </summary>
        public override void Disconnect()
        {
            // Idle is reported even when the end point was not connected.
            if (_connected)
            {
                if (_uploadStream != null)
                {
                    // Disposing the stream here skips EndUploadAsync, so the upload status code is
                    // never checked.
                    _uploadStream.Dispose();
                    _uploadStream = null;
                }
                _uploadClient = null;

                _onDemandClient = null;
                _connected = false;
            }
            NotifyEndPointStatus(EndPointState.Idle);
        }

        /// <summary>
        /// Sends data to the designated destination.
        /// </summary>
        /// <param name="buffer">Sequence of bytes to be transmitted.</param>
        /// <param name="count">Number of bytes to transmit.</param>
        public override async Task WriteAsync(Byte[] buffer, int count, ICancelToken cancelToken)
        {
            //verify input
            Validator.ThrowIfNull(cancelToken, "cancelToken");

            if (cancelToken.IsCancellationRequested)
            {
                NotifyEndPointStatus(EndPointState.Disconnecting);
            }
            else if (_connected && _onDemandClient != null)
            {
                // The first write creates the upload client, applies the job ticket and opens the
                // stream. Later writes reuse that stream.
                if (_uploadClient == null)
                {
                    _uploadClient = _onDemandClient.CreateUploadClient(_appEndPointName);
                    // The job ticket is processed before BeginUploadAsync opens the stream.
                    _uploadClient.ProcessJobIntent(_deliveryAttributes.JobConfig.JobTicketFile);
                    _uploadStream = await _uploadClient.BeginUploadAsync(_deliveryAttributes.JobConfig.JobName, cancelToken, _deliveryAttributes.JobConfig.MimeType);
                }
                if (_uploadStream != null)
                {
                    // The byte count is reported before the write happens.
                    NotifyEndPointStatus(EndPointState.Sending, count);
                    if (!cancelToken.IsCancellationRequested)
                    {
                        await _uploadStream.WriteAsync(buffer, 0, count, cancelToken.Token);
                    }
                    else
                    {
                        NotifyEndPointStatus(EndPointState.Disconnecting);
                    }
                }
                else
                {
                    NotifyEndPointStatus(EndPointState.Faulted);
                }
            }
            else
            {
                NotifyEndPointStatus(EndPointState.Faulted);
            }
        }

        /// <summary>
        /// method is used to indicate successful data provided for transmission
        /// </summary>
        public override void WriteDone()
        {
            // Requires an earlier WriteAsync that created the upload client.
            if (_connected && _uploadClient != null)
            {
                NotifyEndPointStatus(EndPointState.Sending);
                // Blocks until the upload finishes. A failure surfaces as an AggregateException.
                _uploadClient.EndUploadAsync(_uploadStream).Wait();
                _uploadStream = null;

                // Only HTTP 200 counts as success. Any other code, including other 2xx codes, is
                // reported as an error.
                if (_uploadClient.HttpUploadStatusCode == HttpStatusCode.OK)
                {
                    Status.State = EndPointState.Success;
                    NotifyOnComplete();
                }
                else
                {
                    Status.State = EndPointState.Faulted;
                    NotifyOnError(new Exception(_uploadClient.HttpUploadStatusCode.ToString()));
                }
            }
            else
            {
                NotifyEndPointStatus(EndPointState.Faulted);
            }
        }

        /// <summary>
        /// Processes end point status response from asseembly code
        /// </summary>
        /// <param name="xml">Status response from end point</param>
        /// <returns></returns>
        public override bool SetEndPointStatusResponseXml(String xml)
        {
            Boolean hasStatusReceived = false;
            _statusXml = xml;
            CustomDataXml cdXmlMessage = new CustomDataXml();
            cdXmlMessage.SetXmlString(_statusXml);
            String validateCreds;
            // "No" means the user declined. The waiting prompt is released with _canConnect
            // unchanged, and true is returned.
            if (cdXmlMessage.GetTagValue(ZalbeVelDeliveryConstants.VALIDATE_CREDENTIALS, out validateCreds))
            {
                if (validateCreds.Equals(ZalbeVelDeliveryConstants.NO))
                {
                    NotifyEndPointStatus(EndPointState.AuthenticationRequired);
                    hasStatusReceived = true;
                    _continueConnect.Set();
                }
                else
                {
                    String email;
                    String password;

                    // Any value other than "Yes", or a missing email or password, leaves
                    // everything unchanged and returns false.
                    if (cdXmlMessage.GetTagValue(ZalbeVelDeliveryConstants.VALIDATE_CREDENTIALS, out validateCreds) && validateCreds.Equals(ZalbeVelDeliveryConstants.YES) && cdXmlMessage.GetTagValue(ZalbeVelDeliveryConstants.USER_EMAIL, out email) && cdXmlMessage.GetTagValue(ZalbeVelDeliveryConstants.PASSWORD, out password))
                    {
                        // _credentials is created in ConnectAsync. A status with credentials that
                        // arrives before ConnectAsync throws NullReferenceException.
                        _credentials.User = email;
                        _credentials.Secret = password;

                        String rememberMe;
                        if (cdXmlMessage.GetTagValue(ZalbeVelDeliveryConstants.REMEMBER_ME, out rememberMe))
                        {
                            // When the tag is absent, RememberMe keeps its current value.
                            _credentials.RememberMe = rememberMe.Equals(ZalbeVelDeliveryConstants.YES);
                        }
                        hasStatusReceived = ValidateCredentials();
                        if (hasStatusReceived)
                        {
                            NotifyEndPointStatus(EndPointState.Success);
                            _canConnect = true;
                            _continueConnect.Set();
                        }
                        else
                        {
                            // On a failed validation the prompt is not released, so the user can
                            // send new credentials.
                            NotifyEndPointStatus(EndPointState.Invalid);
                        }
                    }
                }
            }
            return hasStatusReceived;
        }

        /// <summary>
        /// Prompts the user to provide login credentials. If a valid login is provided, the end point
        /// proceeds with connectivity. Otherwise connectivity fails.
        /// </summary>
        /// <returns>True if authentication was successful, false otherwise.</returns>
        protected virtual bool PromptAndValidateCredentials(ICancelToken cancelToken)
        {
            // Returns only after the user responds, credentials are validated elsewhere, or the
            // token is cancelled. A validation signalled before this prompt is spent, and so is
            // the result of an earlier prompt.
            _globalHPJACheckCredentialEvent.Reset();
            _canConnect = false;
            NotifyEndPointStatus(EndPointState.AuthenticationRequired);

            //wait for connect event or cancel event
            WaitHandle.WaitAny(new[] { _continueConnect, _globalHPJACheckCredentialEvent, cancelToken.WaitHandle });

            //reset the event to wait upon next iteration
            _continueConnect.Reset();

            // Cancellation takes precedence, so this is false even when _canConnect is true.
            return !cancelToken.IsCancellationRequested && _canConnect;
        }

        /// <summary>
        /// Release managed resources.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            if (_continueConnect != null)
            {
                _continueConnect.Dispose();
                // Fields are set to null so that ConnectAsync's null check skips the global event
                // after disposal.
                _continueConnect = null;
            }
            if (_globalHPJACheckCredentialEvent != null)
            {
                _globalHPJACheckCredentialEvent.Dispose();
                _globalHPJACheckCredentialEvent = null;
            }
        }

        /// <summary>
        /// method will validate the client by checking against the Url , we will be
        /// connected to
        /// </summary>
        /// <returns>true if connection is available , false otherwise</returns>
        private bool ValidateCredentials()
        {
            // Uses a new client built from the current _credentials. Every failure returns false,
            // whatever the status code.
            bool isValidCredential = false;

            HPOnDemandClient hpODClient = new HPOnDemandClient(_credentials);
            if (hpODClient.ValidateUser())
            {
               isValidCredential = true;
            }
            else 
            {
               HttpStatusCode statusCode = hpODClient.GetWebStatusCode();
               if ((statusCode == HttpStatusCode.Unauthorized)
                   || (statusCode == HttpStatusCode.ServiceUnavailable))
               {
                  isValidCredential = false;
               }
               else
               {
                  WebExceptionStatus exceptionStatus = hpODClient.GetWebExceptionStatusCode();
                  switch (exceptionStatus)
                  {
                     case WebExceptionStatus.ReceiveFailure:
                     case WebExceptionStatus.SendFailure:
                     case WebExceptionStatus.TrustFailure:
                        isValidCredential = false;
                        break;

                     default:
                        isValidCredential = false;
                        break;
                  }
               }
            }
            return isValidCredential;
        }

    }
}
