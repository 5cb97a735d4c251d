using System.Drawing;
using System.Windows.Forms;

namespace EvraVel
{
    /// <summary>
    /// Shows the delivery's outcome with the success or failure image; OK closes it.
    /// </summary>
    public class HPStatusForm : Form
    {
        public HPStatusForm(string message, bool uploadResult, HPOnDemandJobDelivery odjd)
        {
            Text = odjd.DestinationName;
            ClientSize = new Size(360, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            var ok = new Button { Text = Resources._string.IDS_OK, DialogResult = DialogResult.OK, Location = new Point(272, 76), Size = new Size(76, 24) };
            Controls.Add(new PictureBox { Image = uploadResult ? Properties.Resources.status_success_32 : Properties.Resources.status_failed_32, Location = new Point(12, 12), Size = new Size(32, 32) });
            Controls.Add(new Label { Name = "Message", Text = message, Location = new Point(56, 12), Size = new Size(292, 56) });
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
