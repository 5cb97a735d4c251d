using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using EvraVel;
using IXVEVO.Models.Cancellation;
using IXVEVO.Models.DeliveryAndStatus;
using IXVEVO.Models.DeliveryAndStatus.Delivery;
using IXVEVO.Models.EndPoints.Events;
using IXVEVO.Models.EndPoints.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Network;
using IXVEVO.Models.Observe.Interfaces;
using Microsoft.Win32;
using Xunit;

namespace IXVEVO.Tests.Cloud
{
    [Collection("cloud")]
    public class EvraVelTests
    {
        private readonly CloudFixture _cloud;

        public EvraVelTests(CloudFixture cloud)
        {
            _cloud = cloud;
            // xunit builds a new instance for each test, so the reset happens before every test.
            _cloud.Reset();
        }

        /// <summary>
        /// Asks for 2 copies, long-edge duplex, monochrome and landscape; the upload test looks for
        /// these values in the stored profile. The ticket has no NUp feature, so it carries no
        /// pages-per-sheet value.
        /// </summary>
        public const string Ticket =
            "<psf:PrintTicket xmlns:psf=\"http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework\" xmlns:psk=\"http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords\" version=\"1\">" +
            "<psf:ParameterInit name=\"psk:JobCopiesAllDocuments\"><psf:Value>2</psf:Value></psf:ParameterInit>" +
            "<psf:Feature name=\"psk:JobDuplexAllDocumentsContiguously\"><psf:Option name=\"psk:TwoSidedLongEdge\" /></psf:Feature>" +
            "<psf:Feature name=\"psk:PageOutputColor\"><psf:Option name=\"psk:Monochrome\" /></psf:Feature>" +
            "<psf:Feature name=\"psk:PageOrientation\"><psf:Option name=\"psk:Landscape\" /></psf:Feature>" +
            "</psf:PrintTicket>";

        /// <summary>
        /// Records the states an end point reports.
        /// </summary>
        public class StateRecorder : IHPObserver<IEvent>
        {
            /// <summary>
            /// A concurrent queue, because events can arrive on other threads while the test reads
            /// it.
            /// </summary>
            public readonly ConcurrentQueue<EndPointState> States = new ConcurrentQueue<EndPointState>();

            public void OnCompleted(IHPObservable<IEvent> observable) { }

            public void OnError(Exception error, IHPObservable<IEvent> observable) { }

            public void OnNext(IEvent value, IHPObservable<IEvent> observable)
            {
                // Only end point state events are kept; any other event is ignored.
                var stateEvent = value as EndPointStateEvent;
                if (stateEvent != null)
                {
                    States.Enqueue(stateEvent.State);
                }
            }
        }

        internal static void SignIn()
        {
            var credentials = HPCredential.Create();
            credentials.User = CloudFixture.Email;
            credentials.Secret = CloudFixture.Password;
            Assert.True(new HPOnDemandClient(credentials).ValidateUser());
        }

        private static ZalbeVelEndPoint CreateEndPoint(string appName, string ticketFile)
        {
            var config = new JobConfiguration { Uuid = Guid.NewGuid(), JobName = "Report.pdf", MimeType = "application/pdf", JobTicketFile = ticketFile };
            var endPoint = new ZalbeVelEndPoint(appName);
            // The job name Report.pdf is what the upload test later finds stored as Report.
            Assert.True(endPoint.InitializeEndPoint(new DeliveryAttributes(config), new SystemNetworkConnectivityService()));
            return endPoint;
        }

        private static Thread ShowDialog(Form form, Action<DialogResult> result)
        {
            // ShowDialog blocks until the form closes, so it runs on a new thread. The result
            // comes out through the callback and is read after Join.
            var thread = new Thread(() => result(form.ShowDialog()));
            thread.Start();
            return thread;
        }

        [Fact]
        public void SignInDialogSavesTheTokenForGoodCredentialsAndNeedsBothFields()
        {
            var result = DialogResult.None;
            var thread = ShowDialog(new HPAuthForm(HPCredential.Create()), r => result = r);
            var form = CloudFixture.WaitForForm<HPAuthForm>();
            var signIn = (Button)CloudFixture.Find(form, "SignInButton");

            // The button starts disabled and is enabled only once both the user name and the
            // password are filled in.
            Assert.False(CloudFixture.OnUi(form, () => signIn.Enabled));
            CloudFixture.OnUi(form, () => CloudFixture.Find(form, "Username").Text = CloudFixture.Email);
            Assert.False(CloudFixture.OnUi(form, () => signIn.Enabled));
            CloudFixture.OnUi(form, () => CloudFixture.Find(form, "Password").Text = CloudFixture.Password);
            Assert.True(CloudFixture.OnUi(form, () => signIn.Enabled));

            CloudFixture.OnUi(form, () => signIn.PerformClick());
            Assert.True(thread.Join(20000));
            Assert.Equal(DialogResult.OK, result);
            // A fresh HPCredential reads what was saved, so a non-empty token shows the sign-in
            // was stored.
            Assert.False(string.IsNullOrEmpty(HPCredential.Create().Token));
        }

        [Fact]
        public void SignInDialogCancelsAfterThreeWrongPasswords()
        {
            var result = DialogResult.None;
            var auth = new HPAuthForm(HPCredential.Create());
            var thread = ShowDialog(auth, r => result = r);
            var form = CloudFixture.WaitForForm<HPAuthForm>();
            var message = CloudFixture.Find(form, "lbMessage");
            CloudFixture.OnUi(form, () => CloudFixture.Find(form, "Username").Text = CloudFixture.Email);
            CloudFixture.OnUi(form, () => CloudFixture.Find(form, "Password").Text = "wrong");

            for (int attempt = 1; attempt <= 2; attempt++)
            {
                // The message is cleared first, so the wait below sees the text of this failure
                // and not of the one before.
                CloudFixture.OnUi(form, () => { message.Text = ""; ((Button)CloudFixture.Find(form, "SignInButton")).PerformClick(); });
                CloudFixture.WaitUntil(() => CloudFixture.OnUi(form, () => message.Text) == EvraVel.Resources._string.IDS_TEXT_INVALID);
                // One or two failures do not yet reach the retry limit.
                Assert.False(auth.ExceededSigninFailureRetries());
            }
            CloudFixture.OnUi(form, () => ((Button)CloudFixture.Find(form, "SignInButton")).PerformClick());
            // The third failure shows a message box before the dialog closes.
            CloudFixture.WaitUntil(() => Application.OpenForms.Cast<Form>().Any(f => !(f is HPAuthForm)));
            // The message box is the first open form that is not the sign-in dialog. Closing it
            // lets the dialog return.
            var box = Application.OpenForms.Cast<Form>().First(f => !(f is HPAuthForm));
            CloudFixture.OnUi(box, () => box.Close());

            Assert.True(thread.Join(20000));
            Assert.Equal(DialogResult.Cancel, result);
            Assert.True(auth.ExceededSigninFailureRetries());
            // No token is kept after the failed sign-ins.
            Assert.True(string.IsNullOrEmpty(HPCredential.Create().Token));
        }

        [Fact]
        public void StoredCredentialsKeepTheUserOnlyWithRememberMe()
        {
            var credentials = HPCredential.Create();
            credentials.User = CloudFixture.Email;
            credentials.Token = "token-1";
            credentials.RememberMe = true;
            // With RememberMe on, both the user and the token are saved, and a new instance reads
            // them back.
            Assert.True(credentials.SaveCredentials());

            var stored = HPCredential.Create();
            Assert.Equal(CloudFixture.Email, stored.User);
            Assert.Equal("token-1", stored.Token);
            Assert.True(stored.Exists());

            // With RememberMe off, saving drops the user name but keeps the token.
            stored.RememberMe = false;
            Assert.True(stored.SaveCredentials());
            var reread = HPCredential.Create();
            Assert.True(string.IsNullOrEmpty(reread.User));
            Assert.Equal("token-1", reread.Token);
        }

        [Fact]
        public async Task EndPointUploadsTheDocumentWithTheTicketsIntent()
        {
            SignIn();
            var ticketFile = Path.Combine(_cloud.Folder, "ticket.xml");
            File.WriteAllText(ticketFile, Ticket);
            using (var endPoint = CreateEndPoint(CloudFixture.App, ticketFile))
            using (var cancel = new CancelTokenSource())
            {
                var recorder = new StateRecorder();
                endPoint.Subscribe(recorder);
                Assert.True(await endPoint.ConnectAsync(cancel.Token));

                // Contains CRLF and a line that starts with --. It is written in two chunks, 20
                // bytes and then the rest, and the stored file must equal it byte for byte.
                var document = Encoding.ASCII.GetBytes("%PDF-1.4 first part\r\n--not a boundary\r\nsecond part %%EOF");
                await endPoint.WriteAsync(document.Take(20).ToArray(), 20, cancel.Token);
                await endPoint.WriteAsync(document.Skip(20).ToArray(), document.Length - 20, cancel.Token);
                endPoint.WriteDone();

                // These checks follow WriteDone directly, so the upload must be finished and the
                // end point back to Ready by then.
                Assert.Equal(EndPointState.Ready, endPoint.Status.State);
                Assert.Equal(document, File.ReadAllBytes(Path.Combine(_cloud.StoreFolder, "Report")));
                string intent = File.ReadAllText(Path.Combine(_cloud.StoreFolder, "Report.profile"));
                Assert.Contains("\"copies_i\": 2", intent);
                Assert.Contains("\"duplex_t\": \"TwoSidedLongEdge\"", intent);
                Assert.Contains("\"colorMode_t\": \"Monochrome\"", intent);
                Assert.Contains("\"orientation_t\": \"Landscape\"", intent);
                // Busy must have been reported at some point during the upload.
                Assert.Contains(EndPointState.Busy, recorder.States);
            }
        }

        [Fact]
        public async Task EndPointAsksForCredentialsAndConnectsOnceTheyAreGiven()
        {
            // There is no SignIn here, so after the reset there is no stored token and connecting
            // must prompt.
            using (var endPoint = CreateEndPoint(CloudFixture.App, null))
            using (var cancel = new CancelTokenSource())
            {
                var recorder = new StateRecorder();
                endPoint.Subscribe(recorder);
                var connect = endPoint.ConnectAsync(cancel.Token);
                CloudFixture.WaitUntil(() => recorder.States.Contains(EndPointState.NeedsCredentials));
                // The connect stays pending while credentials are needed.
                Assert.False(connect.IsCompleted);

                Assert.False(endPoint.SetEndPointStatusResponseXml("<CustomData><ValidateCredentials>Yes</ValidateCredentials><Email>" + CloudFixture.Email + "</Email><Password>wrong</Password></CustomData>"));
                // A wrong password is rejected, and the state shows InvalidCredentials.
                Assert.Equal(EndPointState.InvalidCredentials, endPoint.Status.State);
                // The password is XML-escaped in this response. Unescaped it is the fixture's
                // password, so a true result shows the end point decodes the XML before signing
                // in.
                Assert.True(endPoint.SetEndPointStatusResponseXml("<CustomData><ValidateCredentials>Yes</ValidateCredentials><Email>" + CloudFixture.Email + "</Email><Password>secret&amp;&lt;1</Password></CustomData>"));

                // The pending connect ends true once valid credentials are given, and a token is
                // saved.
                Assert.True(await connect);
                Assert.False(string.IsNullOrEmpty(HPCredential.Create().Token));

                // Reconnected without stored credentials, a sign-in signalled elsewhere does not
                // pass the new prompt on the earlier prompt's result.
                endPoint.Disconnect();
                // Deletes the registry key, removing the token saved by the first connect.
                _cloud.Reset();
                var again = endPoint.ConnectAsync(cancel.Token);
                CloudFixture.WaitUntil(() => recorder.States.Count(s => s == EndPointState.NeedsCredentials) == 2);
                // Signals the named global event that stands for a sign-in made elsewhere. With no
                // stored token, the new connect must still not finish within 1.5 s, and it ends
                // false once cancelled.
                using (var recheck = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\++HPJAOnDemandRecheckEventName"))
                {
                    recheck.Set();
                }
                Assert.False(again.Wait(1500));
                cancel.Cancel();
                Assert.False(await again);
            }
        }

        [Fact]
        public void ResponseWithoutALengthIsReadWholeAsUtf8()
        {
            // Finds a free port the same way the fixture does.
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var listener = new System.Net.HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var reply = Task.Run(() =>
            {
                var context = listener.GetContext();
                // Sent chunked with no Content-Length and with a non-ASCII character, so the
                // response must be read to its end and decoded as UTF-8 to match.
                context.Response.SendChunked = true;
                var body = Encoding.UTF8.GetBytes("{\"title\": \"B\u00fcrodrucker\"}");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            var response = (System.Net.HttpWebResponse)System.Net.WebRequest.Create(url).GetResponse();
            Assert.Equal("{\"title\": \"B\u00fcrodrucker\"}", HPOnDemandUtility.BuildStringFromResponse(response));
            reply.Wait();
            listener.Stop();
        }

        [Fact]
        public async Task EndPointFailsForAnUnknownDestination()
        {
            SignIn();
            using (var endPoint = CreateEndPoint("No Such App", null))
            using (var cancel = new CancelTokenSource())
            {
                // Connecting succeeds even for an app missing from the list. The failure only
                // shows on the write, as an Error state, and nothing is stored.
                Assert.True(await endPoint.ConnectAsync(cancel.Token));
                await endPoint.WriteAsync(new byte[] { 1, 2, 3 }, 3, cancel.Token);
                Assert.Equal(EndPointState.Error, endPoint.Status.State);
                Assert.Empty(Directory.GetFiles(_cloud.StoreFolder));
            }
        }

        /// <summary>
        /// Exposes HPWebClient's GetDeliveryFolder through a public method.
        /// </summary>
        private class DestinationProbe : HPWebClient
        {
            public DestinationProbe(string name) : base(name) { }

            public string DeliveryFolder()
            {
                return GetDeliveryFolder();
            }
        }

        [Fact]
        public void DestinationIsRebuiltFromTheAppListThenLoadedFromTheRegistry()
        {
            SignIn();
            Assert.Equal(_cloud.Server.Url + "/v2/documents/print", new DestinationProbe(CloudFixture.App).DeliveryFolder());
            Assert.Null(new DestinationProbe("No Such App").DeliveryFolder());

            // With the service out of reach, the saved destination still answers.
            using (var key = Registry.CurrentUser.CreateSubKey(CloudFixture.RegistryKey))
            {
                // Points the service at port 1 on loopback, where the lookup below is not expected
                // to reach it. The lookup must then answer from the destination saved by the first
                // one.
                key.SetValue("OnDemandServer", "http://127.0.0.1:1");
            }
            Assert.Equal(_cloud.Server.Url + "/v2/documents/print", new DestinationProbe(CloudFixture.App).DeliveryFolder());
        }

        [Fact]
        public async Task SplashImagesOfTheUiLanguageAreDownloadedAndCleanedUp()
        {
            var splash = Path.Combine(_cloud.Folder, "splash");
            // The index page holds JSON that names images per language. en-us lists one.png and
            // two.png; de-de lists drei.png, which is never written.
            File.WriteAllText(Path.Combine(splash, "index.html"),
                "<html><body>{\"siteroot\": \"" + _cloud.Server.Url + "/splash\", \"dynamicsplashlink\": \"http://more.example/info\", " +
                "\"language\": {\"en-us\": {\"dynamicsplashimages\": [\"one.png\", \"two.png\"]}, \"de-de\": {\"dynamicsplashimages\": [\"drei.png\"]}}}</body></html>");
            File.WriteAllBytes(Path.Combine(splash, "one.png"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(splash, "two.png"), new byte[] { 4, 5 });
            var culture = Thread.CurrentThread.CurrentUICulture;
            // en-US selects the en-us list. The old culture is restored in finally, so later tests
            // on this thread are not affected.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            try
            {
                var splashFiles = new DynamicSplashFiles();
                var files = await splashFiles.GetSplashFilesAsync();
                // Only the en-us images are downloaded, and the second file's content shows the
                // bytes were copied whole.
                Assert.Equal(new[] { "one.png", "two.png" }, files.Select(Path.GetFileName).OrderBy(f => f));
                Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(files.Single(f => f.EndsWith("two.png"))));
                Assert.Equal("http://more.example/info", splashFiles.GetMoreInfoLink());

                splashFiles.Cleanup();
                // Cleanup must delete every downloaded file.
                Assert.DoesNotContain(files, File.Exists);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }
    }
}
