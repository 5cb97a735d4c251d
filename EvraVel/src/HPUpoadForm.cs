using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EvraVel
{
    /// <summary>
    /// Shows the upload's progress while HPOnDemandJobDelivery runs it.
    /// </summary>
    public class HPUpoadForm : Form
    {
        private readonly HPOnDemandJobDelivery _delivery;
        private bool _result;

        public HPUpoadForm(HPOnDemandJobDelivery odjd)
        {
            _delivery = odjd;
            Text = Resources._string.IDS_AUTHENTICATION_TITLE;
            ClientSize = new Size(360, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            Controls.Add(new PictureBox { Image = Properties.Resources.Uploading, Location = new Point(12, 12), Size = new Size(32, 32) });
            Controls.Add(new Label { Text = Resources._string.IDS_UPLOADING_DOCUMENT, Location = new Point(56, 12), Size = new Size(290, 32) });
            Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Location = new Point(12, 60), Size = new Size(336, 16) });
            Shown += (sender, e) => Task.Run(() =>
            {
                _result = _delivery.Deliver(this);
                BeginInvoke(new MethodInvoker(Close));
            });
        }

        /// <summary>
        /// Runs the upload while the window is shown; returns whether it succeeded.
        /// </summary>
        public bool UploadJobWithStatus()
        {
            ShowDialog();
            return _result;
        }
    }
}
