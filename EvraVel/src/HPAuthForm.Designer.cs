namespace EvraVel
{
    partial class HPAuthForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HPAuthForm));
            this.EmailLabel = new System.Windows.Forms.Label();
            this.PasswordLabel = new System.Windows.Forms.Label();
            this.Username = new System.Windows.Forms.TextBox();
            this.Password = new System.Windows.Forms.TextBox();
            this.SignInButton = new System.Windows.Forms.Button();
            this.RememberMeCheckbox = new System.Windows.Forms.CheckBox();
            this.lbMessage = new System.Windows.Forms.Label();
            this.SignInLabel = new System.Windows.Forms.Label();
            this.PrivacyPolicyLink = new System.Windows.Forms.LinkLabel();
            this.HelpLink = new System.Windows.Forms.LinkLabel();
            this.SignInProgressBar = new System.Windows.Forms.ProgressBar();
            this.CreateAccountLink = new System.Windows.Forms.LinkLabel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.Cancel = new System.Windows.Forms.Button();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // EmailLabel
            // 
            resources.ApplyResources(this.EmailLabel, "EmailLabel");
            this.EmailLabel.ForeColor = System.Drawing.Color.Gray;
            this.EmailLabel.Name = "EmailLabel";
            // 
            // PasswordLabel
            // 
            resources.ApplyResources(this.PasswordLabel, "PasswordLabel");
            this.PasswordLabel.ForeColor = System.Drawing.Color.Gray;
            this.PasswordLabel.Name = "PasswordLabel";
            // 
            // Username
            // 
            this.Username.BackColor = System.Drawing.Color.White;
            this.Username.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.Username, "Username");
            this.Username.Name = "Username";
            this.Username.TextChanged += new System.EventHandler(this.Username_TextChanged);
            // 
            // Password
            // 
            this.Password.BackColor = System.Drawing.Color.White;
            this.Password.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.Password, "Password");
            this.Password.Name = "Password";
            this.Password.UseSystemPasswordChar = true;
            this.Password.TextChanged += new System.EventHandler(this.Password_TextChanged);
            // 
            // SignInButton
            // 
            this.SignInButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(3)))), ((int)(((byte)(161)))), ((int)(((byte)(222)))));
            resources.ApplyResources(this.SignInButton, "SignInButton");
            this.SignInButton.ForeColor = System.Drawing.Color.White;
            this.SignInButton.Name = "SignInButton";
            this.SignInButton.UseVisualStyleBackColor = false;
            this.SignInButton.Click += new System.EventHandler(this.Login_Click_1);
            // 
            // RememberMeCheckbox
            // 
            resources.ApplyResources(this.RememberMeCheckbox, "RememberMeCheckbox");
            this.RememberMeCheckbox.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.RememberMeCheckbox.ForeColor = System.Drawing.Color.Black;
            this.RememberMeCheckbox.Name = "RememberMeCheckbox";
            this.RememberMeCheckbox.UseVisualStyleBackColor = true;
            // 
            // lbMessage
            // 
            resources.ApplyResources(this.lbMessage, "lbMessage");
            this.lbMessage.Name = "lbMessage";
            // 
            // SignInLabel
            // 
            resources.ApplyResources(this.SignInLabel, "SignInLabel");
            this.SignInLabel.ForeColor = System.Drawing.Color.Black;
            this.SignInLabel.Name = "SignInLabel";
            // 
            // PrivacyPolicyLink
            // 
            resources.ApplyResources(this.PrivacyPolicyLink, "PrivacyPolicyLink");
            this.PrivacyPolicyLink.Name = "PrivacyPolicyLink";
            this.PrivacyPolicyLink.TabStop = true;
            this.PrivacyPolicyLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.privacyPolicy_LinkClicked);
            // 
            // HelpLink
            // 
            resources.ApplyResources(this.HelpLink, "HelpLink");
            this.HelpLink.Name = "HelpLink";
            this.HelpLink.TabStop = true;
            this.HelpLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.help_LinkClicked);
            // 
            // SignInProgressBar
            // 
            resources.ApplyResources(this.SignInProgressBar, "SignInProgressBar");
            this.SignInProgressBar.Name = "SignInProgressBar";
            this.SignInProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // CreateAccountLink
            // 
            this.CreateAccountLink.ActiveLinkColor = System.Drawing.Color.Green;
            resources.ApplyResources(this.CreateAccountLink, "CreateAccountLink");
            this.CreateAccountLink.Name = "CreateAccountLink";
            this.CreateAccountLink.TabStop = true;
            this.CreateAccountLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.CreateAccountLink_LinkClicked);
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Image = global::EvraVel.Properties.Resources.CloudJetAdvantage;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // Cancel
            // 
            resources.ApplyResources(this.Cancel, "Cancel");
            this.Cancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(216)))), ((int)(((byte)(69)))), ((int)(((byte)(40)))));
            this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel.ForeColor = System.Drawing.Color.WhiteSmoke;
            this.Cancel.Name = "Cancel";
            this.Cancel.UseVisualStyleBackColor = false;
            this.Cancel.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // pictureBox2
            // 
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // HPAuthForm
            // 
            this.AcceptButton = this.SignInButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.Cancel;
            this.ControlBox = false;
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.PasswordLabel);
            this.Controls.Add(this.EmailLabel);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.CreateAccountLink);
            this.Controls.Add(this.SignInProgressBar);
            this.Controls.Add(this.HelpLink);
            this.Controls.Add(this.PrivacyPolicyLink);
            this.Controls.Add(this.SignInLabel);
            this.Controls.Add(this.lbMessage);
            this.Controls.Add(this.RememberMeCheckbox);
            this.Controls.Add(this.SignInButton);
            this.Controls.Add(this.Password);
            this.Controls.Add(this.Username);
            this.Controls.Add(this.pictureBox2);
            this.ForeColor = System.Drawing.Color.Black;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HPAuthForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.TransparencyKey = System.Drawing.Color.Fuchsia;
            this.Load += new System.EventHandler(this.HPAuthForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label EmailLabel;
        private System.Windows.Forms.Label PasswordLabel;
        private System.Windows.Forms.TextBox Username;
        private System.Windows.Forms.TextBox Password;
        private System.Windows.Forms.Button SignInButton;
        private System.Windows.Forms.CheckBox RememberMeCheckbox;
        private System.Windows.Forms.Label lbMessage;
        private System.Windows.Forms.Label SignInLabel;
        private System.Windows.Forms.LinkLabel PrivacyPolicyLink;
        private System.Windows.Forms.LinkLabel HelpLink;
        private System.Windows.Forms.ProgressBar SignInProgressBar;
        private System.Windows.Forms.LinkLabel CreateAccountLink;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button Cancel;
        private System.Windows.Forms.PictureBox pictureBox2;
    }
}
