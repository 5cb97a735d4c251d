/*
 * Drives the single-document upload end to end through its windows. The delivery runs on a worker
 * task while the test thread waits for the sign-in and status windows and works them. The test
 * then checks the message shown, the status recorded on the delivery object and the bytes that
 * reached the store folder. Deliver and Type are the shared steps, and each scenario builds a
 * fresh delivery object. The scenarios depend on their order, because sign-in done in one step
 * carries over to the next until the fixture is reset.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using EvraVel;
using Xunit;
using Status = EvraVel.HPOnDemandJobDelivery.EJobDeliveryStatus;
using Strings = EvraVel.Resources._string;

namespace IXVEVO.Tests.Cloud
{
    /// <summary>
    /// Tests in the "cloud" collection share one CloudFixture instance, and xUnit does not run them
    /// in parallel with each other.
    /// </summary>
    [Collection("cloud")]
    public class UploadProgramTests
    {
        private readonly CloudFixture _cloud;

        public UploadProgramTests(CloudFixture cloud)
        {
            _cloud = cloud;
            // xUnit builds a new class instance for every test, so each test starts from a freshly
            // reset fixture.
            _cloud.Reset();
        }

        // Runs the program's delivery, lets signIn act on the sign-in window if one opens, and
        // closes the status window, returning its message.
        private string Deliver(HPOnDemandJobDelivery odjd, Action<HPAuthForm> signIn = null)
        {
            // The delivery blocks until its status window closes, so it runs on a worker task and
            // leaves this thread free to find and operate the windows it opens.
            var run = Task.Run(() => HPJobDelivery.DeliverJobWithStatus(odjd));
            // A null signIn means no sign-in window is expected, so the code goes straight to
            // waiting for the status window.
            if (signIn != null)
            {
                signIn(CloudFixture.WaitForForm<HPAuthForm>());
            }
            var status = CloudFixture.WaitForForm<HPStatusForm>();
            // Controls are read and changed through OnUi, on the thread that owns the form,
            // because WinForms controls belong to the thread that created them.
            string message = CloudFixture.OnUi(status, () => CloudFixture.Find(status, "Message").Text);
            CloudFixture.OnUi(status, () => status.Close());
            // Closing the status window lets the delivery return, and the 20000 ms limit turns a
            // hung delivery into a failed assertion instead of a hung test.
            Assert.True(run.Wait(20000));
            return message;
        }

        /// <summary>
        /// Fills both fields in one UI call and then clicks either the sign-in button or "Cancel",
        /// depending on submit.
        /// </summary>
        private static void Type(HPAuthForm form, string password, bool submit)
        {
            CloudFixture.OnUi(form, () =>
            {
                CloudFixture.Find(form, "Username").Text = CloudFixture.Email;
                CloudFixture.Find(form, "Password").Text = password;
                ((Button)CloudFixture.Find(form, submit ? "SignInButton" : "Cancel")).PerformClick();
            });
        }

        [Fact]
        public void DeliveryReportsEachOutcomeInItsStatusWindow()
        {
            var document = Path.Combine(_cloud.Folder, "Quarterly.pdf");
            // Only the bytes are compared after upload, so text that merely looks like a PDF is
            // enough.
            File.WriteAllText(document, "%PDF-1.4 quarterly %%EOF");

            // Not signed in: the sign-in window opens, then the upload goes on.
            var odjd = new HPOnDemandJobDelivery(document, CloudFixture.App);
            Assert.Equal(string.Format(Strings.IDS_JOB_SUCCESS, CloudFixture.App), Deliver(odjd, form => Type(form, CloudFixture.Password, true)));
            Assert.Equal(Status.kJobDeliverySuccess, odjd.GetDeliveryStatus());
            // The stored copy is named after the document without its extension.
            Assert.Equal(File.ReadAllBytes(document), File.ReadAllBytes(Path.Combine(_cloud.StoreFolder, "Quarterly")));

            // Signed in now: no sign-in window.
            odjd = new HPOnDemandJobDelivery(document, CloudFixture.App);
            Assert.Equal(string.Format(Strings.IDS_JOB_SUCCESS, CloudFixture.App), Deliver(odjd));

            // The fixture is already signed in by this point, so an unknown app name fails without
            // any sign-in window opening.
            odjd = new HPOnDemandJobDelivery(document, "No Such App");
            Assert.Equal(string.Format(Strings.IDS_UPLOAD_FAILED, "No Such App"), Deliver(odjd));
            Assert.Equal(Status.kJobDeliveryFailedUnknownDeliveryEndPoint, odjd.GetDeliveryStatus());

            // The path is never written, so the job file is not ready.
            odjd = new HPOnDemandJobDelivery(Path.Combine(_cloud.Folder, "missing.pdf"), CloudFixture.App);
            Assert.Equal(string.Format(Strings.IDS_UPLOAD_FAILED, CloudFixture.App), Deliver(odjd));
            Assert.Equal(Status.kJobDeliveryFailedJobFileNotReady, odjd.GetDeliveryStatus());

            // The reset drops the earlier sign-in, so the sign-in window opens again for the
            // cancel case.
            _cloud.Reset();
            odjd = new HPOnDemandJobDelivery(document, CloudFixture.App);
            // Cancel is clicked with an empty password, and the window reports the print as
            // cancelled.
            Assert.Equal(Strings.IDS_PRINT_CANCELLED, Deliver(odjd, form => Type(form, "", false)));
            Assert.Equal(Status.kJobDeliveryFailedCancelledLogin, odjd.GetDeliveryStatus());

            odjd = new HPOnDemandJobDelivery(document, CloudFixture.App);
            Assert.Equal(Strings.IDS_LOGON_ERROR, Deliver(odjd, form =>
            {
                var message = CloudFixture.Find(form, "lbMessage");
                // Three wrong passwords are tried; before each one lbMessage is cleared, so a
                // non-empty message shows that the form has reacted to that attempt.
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    CloudFixture.OnUi(form, () => message.Text = "");
                    Type(form, "wrong", true);
                    // On the third attempt (attempt == 2) the condition is true at once, so there
                    // is no wait for lbMessage and the code moves on to waiting for a message box.
                    CloudFixture.WaitUntil(() => attempt == 2 || CloudFixture.OnUi(form, () => message.Text) != "");
                }
                // The message box is found by the type name of an open form containing
                // "MessageBox", and closing it lets the delivery finish with a logon error.
                CloudFixture.WaitUntil(() => Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name.Contains("MessageBox")));
                var box = Application.OpenForms.Cast<Form>().First(f => f.GetType().Name.Contains("MessageBox"));
                CloudFixture.OnUi(box, () => box.Close());
            }));
            Assert.Equal(Status.kJobDeliveryFailedInvalidLogin, odjd.GetDeliveryStatus());
        }
    }
}
