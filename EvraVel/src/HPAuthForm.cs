using System;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace EvraVel
{
    /// <summary>
    /// Borderless sign-in dialog. It returns OK only after the service accepts the credentials. It
    /// returns Cancel when the user cancels or after the allowed failures run out.
    /// </summary>
    public partial class HPAuthForm : Form
    {
        public const uint MOUSEEVENTF_LEFTDOWN = 0x02;
        public const uint MOUSEEVENTF_LEFTUP = 0x04;
        public const uint MOUSEEVENTF_RIGHTDOWN = 0x08;
        public const uint MOUSEEVENTF_RIGHTUP = 0x10;

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        private static extern void mouse_event(uint dwFlags, uint dx, uint dy, uint cButtons, UIntPtr dwExtraInfo);

        protected HPCredential fCredentials;

        /// <summary>
        /// Press point relative to the control that got the mouse-down; it is subtracted from the
        /// screen point during a drag.
        /// </summary>
        private Point fStartPoint = new Point(0, 0);
        private bool fDragWindow = false;
        private bool fDraggable = true;
        private string fExcludeList = string.Empty;
        /// <summary>
        /// Set only when Escape closes the form.
        /// </summary>
        protected bool fCancel = false;
        /// <summary>
        /// Attempts left. It drops by one per failed check and the dialog closes when it reaches
        /// zero, so 3 allows three failed sign-ins.
        /// </summary>
        protected int fLoginRetries = 3;
        protected string fErrorText;
        private bool fUseActivateFormLoad = true;

        /// <summary>
        /// Reads the live text box, not fCredentials, so it reflects edits made after the last
        /// attempt.
        /// </summary>
        public string GetUserName()
        {
            return Username.Text;
        }
        
        public string GetPassword()
        {
            return Password.Text;
        }
 
        /// <summary>
        /// creds must not be null. With RememberMe set, its User and Secret go into the text boxes.
        /// That fires the TextChanged handlers, which hide the placeholder labels and enable Sign
        /// In.
        /// </summary>
        public HPAuthForm(HPCredential creds, bool useActivateFormLoad = true)
        {
            InitializeComponent();
            fUseActivateFormLoad = useActivateFormLoad;
            this.Visible = false;

            RememberMeCheckbox.Checked = creds.RememberMe;
            fCredentials = creds;
            if (creds.RememberMe)
            {
                Username.Text = fCredentials.User.ToString();
                Password.Text = fCredentials.Secret.ToString();
            }

            this.ActiveControl = Username;

            this.Text = Resources._string.IDS_AUTHENTICATION_TITLE;
            SignInLabel.Text = Resources._string.IDS_SIGN_IN;
            EmailLabel.Text = Resources._string.IDS_EMAIL_LABEL;
            PasswordLabel.Text = Resources._string.IDS_PASSWORD;
            SignInButton.Text = Resources._string.IDS_SIGN_IN;
            RememberMeCheckbox.Text = Resources._string.IDS_REMEMBER_ME;
            PrivacyPolicyLink.Text = Resources._string.IDS_PRIVACY_POLICY;
            HelpLink.Text = Resources._string.IDS_HELP_LINK;
            CreateAccountLink.Text = Resources._string.IDS_CREATE_NEW_ACCOUNT;

            this.MouseDown += new MouseEventHandler(HPAuthForm_MouseDown);
            this.MouseUp += new MouseEventHandler(HPAuthForm_MouseUp);
            this.MouseMove += new MouseEventHandler(HPAuthForm_MouseMove);
            this.KeyPress += new KeyPressEventHandler(HPAuthForm_KeyPress);

            //Lock to bottom right. This is necessary since I don't have a caption bar to set the position explicitly 
            //so I leave it up to the OS. An explicit position can be set if a captionbar is used which means I need to 
            //use the border in resize or use my own canvas. 
            var screen = Screen.PrimaryScreen.WorkingArea; // For full screen use Screen.PrimaryScreen.Bounds;

            StartPosition = FormStartPosition.Manual;
            // Width and Height are valid here because InitializeComponent has already run. E.g. a
            // 1920x1040 working area at (0, 0) and a 400x300 form give (1520, 740).
            this.Location = new Point(screen.Right - this.Width,
                                    screen.Bottom - this.Height);

            // The gray labels sit over the empty text boxes as placeholders; clicking one must
            // hand the click to the box beneath.
            EmailLabel.MouseClick += ControlVisibility_Click;
            PasswordLabel.MouseClick += ControlVisibility_Click;
            Username.LostFocus += LabelVisibility_Focus;
            Password.LostFocus += LabelVisibility_Focus;
        }

        /// <summary>
        /// Runs for each Controls.Add in InitializeComponent. Every direct child then forwards its
        /// mouse events for dragging, and its key presses so Escape closes the form from any
        /// focused control. Controls nested deeper are not hooked.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            if (fDraggable)
            {
                //Do not attach to controls in the exclude List
                if (fExcludeList.IndexOf(e.Control.Name) == -1)
                {
                    e.Control.MouseDown += new MouseEventHandler(HPAuthForm_MouseDown);
                    e.Control.MouseUp += new MouseEventHandler(HPAuthForm_MouseUp);
                    e.Control.MouseMove += new MouseEventHandler(HPAuthForm_MouseMove);
                    e.Control.KeyPress += new KeyPressEventHandler(HPAuthForm_KeyPress);
                }
            }

            base.OnControlAdded(e);
        }

        void HPAuthForm_MouseDown(object sender, MouseEventArgs e)
        {
            fDragWindow = true;
            fStartPoint = new Point(e.X, e.Y);
        }

        void HPAuthForm_MouseUp(object sender, MouseEventArgs e)
        {
            fDragWindow = false;
        }

        void HPAuthForm_MouseMove(object sender, MouseEventArgs e)
        {
            //I added this here because on Dummy control I would get these events before the 
            //ControlAdded event was auto fired and I would have the highlight color in the
            //back when moving the mouse over the dummy control
            if ((sender is TextBox) || (sender is Button) ||
                (sender is CheckBox) || (sender is LinkLabel))
            {
                // A press on an input control never drags the window, so text selection and clicks
                // work normally.
                fDragWindow = false;
            }

            if (fDragWindow)
            {
                Point p = new Point(e.X, e.Y);
                Point q = this.PointToScreen(p);
                // Keeps the grab point under the cursor. E.g. pressed at (10, 20) with the form at
                // (500, 300); moving to (15, 25) gives screen (515, 325) and a new location of
                // (505, 305).
                Point r = new Point(q.X - fStartPoint.X, q.Y - fStartPoint.Y);
                this.Location = r;
            }
        }

        /// <summary>
        /// Wrap the call to Validate Credentials in a thread so the form is still responsive
        /// </summary>
        /// <param name="obj"></param>
        static void ThreadedCredentialsValidation(Object obj)
        {
            // The cast throws on any other type; a null argument skips the check and nothing is
            // posted back.
            HPAuthForm authForm = (HPAuthForm)obj;

            if(authForm != null)
            {
                bool authenticated = authForm.ValidateCredentials();
                // This runs on the worker thread; BeginInvoke moves the result back to the UI
                // thread, where the controls and Close may be used. A form closed meanwhile by
                // Cancel or Escape takes no result.
                try
                {
                    authForm.BeginInvoke((MethodInvoker)(() => authForm.CompleteCredentialsCheck(authenticated)));
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        /// <summary>
        /// Completes the credentials check after thread of authentication check has completed.
        /// </summary>
        /// <param name="valid"></param>
        private void CompleteCredentialsCheck(bool valid)
        {
            if (valid)
            {
                fCredentials.RememberMe = RememberMeCheckbox.Checked;
                this.DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                lbMessage.ForeColor = Color.Red;
                lbMessage.Text = fErrorText;
                SignInButton.Enabled = true;
                //This must be below SignInButton.Enabled due to HW latency issues
                SignInProgressBar.Hide();

                // Runs after the message and button are restored, so the last error stays visible
                // behind the box shown when attempts run out.
                if (--fLoginRetries == 0)
                {
                    ShowExceededRetryFailure();
                    // Running out of attempts and a user cancel both give Cancel; callers tell
                    // them apart with ExceededSigninFailureRetries.
                    this.DialogResult = DialogResult.Cancel;
                    Close();
                }
            }
        }

        private void ShowExceededRetryFailure()
        {
            string message = Resources._string.IDS_SIGN_IN_FAILURE_EXCEEDED + "\n" + Resources._string.IDS_SIGN_IN_FAILURE_TASK_CANCELLED;
            
            MessageBox.Show( message, Resources._string.IDS_SIGN_IN, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// True once all attempts have failed.
        /// </summary>
        public bool ExceededSigninFailureRetries()
        {
            return (fLoginRetries <= 0);
        }

        private bool ValidateCredentials()
        {
            bool passed = false;
            // Set before the request so HPOnDemandClient gets the current choice along with the
            // credentials.
            fCredentials.RememberMe = RememberMeCheckbox.Checked;

            HPOnDemandClient client = new HPOnDemandClient(fCredentials);

            if (client.ValidateUser())
            {
                passed = true;
            }
            else
            {
                // The HTTP status is checked first; the transport-level status is used only when
                // neither 401 nor 503 came back.
                HttpStatusCode httpReturnStatus = client.GetWebStatusCode();
                if (httpReturnStatus == HttpStatusCode.Unauthorized)
                {
                    fErrorText = Resources._string.IDS_TEXT_INVALID;
                }
                else if (httpReturnStatus == HttpStatusCode.ServiceUnavailable)
                {
                    fErrorText = Resources._string.IDS_INTERNET_ERROR;
                }
                else
                {
                    WebExceptionStatus exceptionStatusCode = client.GetWebExceptionStatusCode();

                    if (exceptionStatusCode == WebExceptionStatus.ReceiveFailure ||
                       exceptionStatusCode == WebExceptionStatus.SendFailure ||
                       exceptionStatusCode == WebExceptionStatus.TrustFailure)
                    {
                        fErrorText = Resources._string.IDS_INTERNET_SEND_FAILURE;
                    }
                    else
                    {
                        fErrorText = Resources._string.IDS_CONNECT_FAILURE;
                    }
                }
            }
            return passed;
        }

        private void Login_Click_1(object sender, EventArgs e)
        {
            //Collect the username and password entered by the user
            fCredentials.User = Username.Text;
            fCredentials.Secret = Password.Text;
            //This must be above SignInButton.Enabled due to HW latency issues
            SignInProgressBar.Show();
            lbMessage.Text = string.Empty;

            // Stays disabled while the check runs; CompleteCredentialsCheck enables it again after
            // a failure.
            SignInButton.Enabled = false;
            Thread credentialsChecker = new Thread(new ParameterizedThreadStart(ThreadedCredentialsValidation));
            credentialsChecker.Start(this);
        }

        private void Username_TextChanged(object sender, EventArgs e)
        {
            //If the username text box becomes empty and the label is not visible then show the label.
            //If the username text box has text then hide the label.
            if (string.IsNullOrEmpty(Username.Text))
            {
                EmailLabel.Show();                
            }
            else
            {
                EmailLabel.Hide();
            }

            EnableLoginButton();
        }

        private void HPAuthForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            //If the escape key was pressed flag canceled and close the form
            if (e.KeyChar == (char)Keys.Escape)
            {
                fCancel = true;
                this.Close();
            }
        }

        private void privacyPolicy_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/go/privacy");
        }

        private void help_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/support/JetAdvantage");
        }

        private void Password_TextChanged(object sender, EventArgs e)
        {
            //If the Password text box becomes empty and the label is not visible then show the label.
            //If the Password text box has text then hide the label.
            if (string.IsNullOrEmpty(Password.Text))
            {
                PasswordLabel.Show();
            }
            else
            {
                PasswordLabel.Hide();
            }

            EnableLoginButton();
        }

        private void EnableLoginButton()
        {
            // Sign In is allowed only when both fields hold text and no check is running; this
            // runs on every edit of either box.
            SignInButton.Enabled = !String.IsNullOrEmpty(Password.Text) && !String.IsNullOrEmpty(Username.Text) && !SignInProgressBar.Visible;
        }

        private void CreateAccountLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.cloudservice.example/login#/sign-up");
        }

        private void HPAuthForm_Load(object sender, EventArgs e)
        {
            //Necessary for windows 7 to gain focus to the browser. For windows 10 ActivateForm is preferred.
            if(false == fUseActivateFormLoad)
            {
                // Minimizing and then restoring around Show brings the window forward; in this
                // branch TopMost keeps the designer value of true.
                this.WindowState = FormWindowState.Minimized;
                Show();
                this.WindowState = FormWindowState.Normal;
            }
            else
            {
                Show();
                // Setting TopMost and clearing it brings the window to the front without leaving
                // it always on top.
                TopMost = true;
                TopMost = false;
                Activate();
            }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }


        private void ControlVisibility_Click(object sender, MouseEventArgs e)
        {
            try
            {
                Control clickedControl = (Control)sender;

                if (clickedControl == EmailLabel)
                {
                    EmailLabel.Hide();
                }
                else if (clickedControl == PasswordLabel)
                {
                    PasswordLabel.Hide();
                }

                // Coordinates of mouse click in screen info
                Point mouseModeScreenPoint = clickedControl.PointToScreen(e.Location);

                // The replayed click uses the same button the user pressed.
                UInt32 buttonFlags;
                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    buttonFlags = MOUSEEVENTF_RIGHTDOWN | MOUSEEVENTF_RIGHTUP;
                }
                else
                {
                    buttonFlags = MOUSEEVENTF_LEFTDOWN | MOUSEEVENTF_LEFTUP;
                }

                // Replays a press and release so the click reaches the text box the now hidden
                // label was covering.
                mouse_event(buttonFlags, (UInt32)mouseModeScreenPoint.X, (UInt32)mouseModeScreenPoint.Y, 0, UIntPtr.Zero);
            }
            catch (Exception e1)
            {
                // Failures are logged and swallowed so the click handler never throws.
                HPProgram.OnDemandLog(HPProgram.LogType.LOG_INFO, "HPAuthForm::ControlVisibility_Click()", "Exception caught: " + e1.Message);
            }
        }

        /// <summary>
        /// Restores the placeholder on leaving an empty box, since clicking the label hid it
        /// without any text being typed.
        /// </summary>
        private void LabelVisibility_Focus(object sender, EventArgs e)
        {
            //If the username text box loses focus and the textbox is empty then show the label,
            //otherwise hide the label.
            if (sender == Username)
            {
                if (string.IsNullOrEmpty(Username.Text))
                {
                    EmailLabel.Show();
                }
                else
                {
                    EmailLabel.Hide();
                }
            }
            //If the password text box loses focus and the textbox is empty then show the label,
            //otherwise hide the label.
            else if (sender == Password)
            {
                if (string.IsNullOrEmpty(Password.Text))
                {
                    PasswordLabel.Show();
                }
                else
                {
                    PasswordLabel.Hide();
                }
            }
        }
    }
}
