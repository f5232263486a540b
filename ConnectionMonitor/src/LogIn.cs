/*
 * A fixed dialog that edits the account callsign, password and grid square, filled in from Globals
 * when it loads. OK checks the entries and, only if every check passes, stores them in Globals and
 * in the INI file, flushes it, and closes with DialogResult.OK; Cancel closes with
 * DialogResult.Cancel. The caller reads the outcome from DialogResult.
 */
using System;
using System.Windows.Forms;

namespace Connection_Monitor
{
    public class LogIn : System.Windows.Forms.Form
    {
        /// <summary>
        /// blnChangeAccount only picks the window title: true from Settings' "Change Account"
        /// button, false for the startup login.
        /// </summary>
        public LogIn(bool blnChangeAccount)
        {
            InitializeComponent();
            // Set after InitializeComponent, whose own Text assignment it overrides.
            this.Text = blnChangeAccount ? "Change Account" : "Log In";
        }

        internal System.Windows.Forms.Label label1;
        internal System.Windows.Forms.TextBox txtCallsign;
        internal System.Windows.Forms.Label label2;
        internal System.Windows.Forms.TextBox txtPassword;
        internal System.Windows.Forms.Label label3;
        internal System.Windows.Forms.TextBox txtGridsquare;
        internal System.Windows.Forms.Button btnOK;
        internal System.Windows.Forms.Button btnCancel;

        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.txtCallsign = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtGridsquare = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(20, 20);
            this.label1.Name = "label1";
            this.label1.TabIndex = 0;
            this.label1.Text = "Callsign:";
            // 
            // txtCallsign
            // 
            this.txtCallsign.Location = new System.Drawing.Point(110, 17);
            this.txtCallsign.Name = "txtCallsign";
            this.txtCallsign.Size = new System.Drawing.Size(140, 20);
            this.txtCallsign.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(20, 50);
            this.label2.Name = "label2";
            this.label2.TabIndex = 2;
            this.label2.Text = "Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(110, 47);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(140, 20);
            this.txtPassword.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(20, 80);
            this.label3.Name = "label3";
            this.label3.TabIndex = 4;
            this.label3.Text = "Grid square:";
            // 
            // txtGridsquare
            // 
            this.txtGridsquare.Location = new System.Drawing.Point(110, 77);
            this.txtGridsquare.Name = "txtGridsquare";
            this.txtGridsquare.Size = new System.Drawing.Size(140, 20);
            this.txtGridsquare.TabIndex = 5;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(40, 115);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(90, 25);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(150, 115);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 25);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // LogIn
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(280, 160);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtCallsign);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtGridsquare);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LogIn";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Log In";
            this.Load += new System.EventHandler(this.LogIn_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void LogIn_Load(object sender, EventArgs e)
        {
            // Shows the current account so a change starts from the stored values; before any
            // login these are "".
            txtCallsign.Text = Globals.strOurCallsign;
            txtPassword.Text = Globals.strOurPassword;
            txtGridsquare.Text = Globals.strOurGridsquare;
        }

        /// <summary>
        /// Checks in order: no empty field, a valid grid square, then the account and password
        /// with the server. Any failure shows a message and leaves the dialog open.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // The callsign is upper-cased before the checks, so the value validated, stored in
            // Globals and used as the encryption key is the same.
            string strCallsign = txtCallsign.Text.Trim().ToUpper();
            string strPassword = txtPassword.Text.Trim();
            string strGridsquare = txtGridsquare.Text.Trim();
            if (strCallsign == "" || strPassword == "" || strGridsquare == "")
            {
                MessageBox.Show("The callsign, password and grid square must all be entered.", "Missing entry", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (Globals.GridSquareToDecimalDegrees(strGridsquare).blnValid == false)
            {
                MessageBox.Show("The grid square " + strGridsquare + " is not valid.", "Invalid grid square", MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtGridsquare.Focus();
                return;
            }
            // The account check runs only after both local checks pass.
            if (Globals.objWL2KInterop.AccountPasswordValidate(strCallsign, strPassword, "", "") != WinlinkInterop.Enumerations.AccountValidationCodes.Authenticated)
            {
                MessageBox.Show("Your account or password is incorrect.", "Incorrect Winlink Account", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            // Globals change only after all three checks succeed; a failed check leaves the
            // previous account in place.
            Globals.strOurCallsign = strCallsign;
            Globals.strOurPassword = strPassword;
            Globals.strOurGridsquare = strGridsquare;
            // The password is stored encrypted with the upper case callsign as the key, the way
            // Globals.GetPassword decrypts it.
            Globals.objINIFile.WriteString("Main", "Callsign", strCallsign);
            Globals.objINIFile.WriteString("Main", "Password", new MD5lib.Encryption().Encrypt(strPassword, strCallsign));
            Globals.objINIFile.WriteString("Main", "Our Gridsquare", strGridsquare);
            // Flushing here writes the new account to disk at once instead of waiting for a later
            // save.
            Globals.objINIFile.Flush();
            // Setting DialogResult before Close is what ShowDialog returns to the caller.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }
    }
}
