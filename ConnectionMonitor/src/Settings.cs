/*
 * Lets the user edit the program's map, logging, update and snapshot settings, which are held in
 * static fields on Globals. Settings_Load copies each Globals value into the controls and fills
 * the five colour lists from KnownColor. It also converts the stored UTC dates to local time for
 * the pickers, then sets which controls are enabled. Save checks the log file name, the snapshot
 * window and the three numbers. Only after all checks pass does it assign Globals, write each
 * value through Globals.objINIFile and flush it. The checkbox handlers re-run EnableSnapshot and
 * the login button re-runs CheckSHAREScontrols, so enabled states follow the current choices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Connection_Monitor
{
    /// <summary>
    /// Save sets DialogResult to OK and Cancel sets it to Cancel, each before Close. A caller that
    /// shows the form with ShowDialog can read that value to learn whether Globals were changed.
    /// </summary>
    public class Settings : System.Windows.Forms.Form
    {
        /// <summary>
        /// InitializeComponent creates every control and wires the Load and CheckedChanged
        /// handlers, so all controls exist before Settings_Load fills in their values.
        /// </summary>
        public Settings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds timer1, the one component created with this container, so Dispose releases it
        /// together with the form.
        /// </summary>
        private System.ComponentModel.IContainer components;
        internal System.Windows.Forms.Label label1;
        internal System.Windows.Forms.TextBox txtPersistence;
        internal System.Windows.Forms.Label label2;
        internal System.Windows.Forms.TextBox txtMinDistance;
        internal System.Windows.Forms.Button btnSave;
        internal System.Windows.Forms.Button btnCancel;
        internal System.Windows.Forms.CheckBox chkRangeMiles;
        internal System.Windows.Forms.Label label3;
        internal System.Windows.Forms.TextBox txtConnectionLineWidth;
        internal System.Windows.Forms.Label label4;
        internal System.Windows.Forms.ComboBox cmbConnectionLineColor;
        internal System.Windows.Forms.CheckBox chkMarkOurPosition;
        internal System.Windows.Forms.Button btnLogin;
        internal System.Windows.Forms.CheckBox chkFieldTest;
        internal System.Windows.Forms.GroupBox groupBox2;
        internal System.Windows.Forms.CheckBox chkLogConnections;
        internal System.Windows.Forms.TextBox txtConnectionLogFile;
        internal System.Windows.Forms.Button btnBrowseLogFile;
        internal System.Windows.Forms.GroupBox groupBox3;
        internal System.Windows.Forms.ComboBox cmbSharesLineColor;
        internal System.Windows.Forms.Label lblSharesLineColor;
        internal System.Windows.Forms.CheckBox chkFlashNewConnections;
        internal System.Windows.Forms.Timer timer1;
        internal System.Windows.Forms.ComboBox cmbFlashLineColor;
        internal System.Windows.Forms.Label label5;
        internal System.Windows.Forms.CheckBox chkShowHamConnections;
        internal System.Windows.Forms.CheckBox chkShowSHARESConnections;
        internal System.Windows.Forms.GroupBox groupBox1;
        internal System.Windows.Forms.CheckBox chkPlaySound;
        internal System.Windows.Forms.CheckBox chkShowP2PConnections;
        internal System.Windows.Forms.Label label6;
        internal System.Windows.Forms.ComboBox cmbP2PConnectionLineColor;
        internal System.Windows.Forms.CheckBox chkShowROConnections;
        internal System.Windows.Forms.Label label7;
        internal System.Windows.Forms.ComboBox cmbROConnectionLineColor;
        internal System.Windows.Forms.GroupBox GroupBox5;
        internal System.Windows.Forms.CheckBox chkShowSnapshot;
        internal System.Windows.Forms.DateTimePicker dtpEndTime;
        internal System.Windows.Forms.DateTimePicker dtpStartTime;
        internal System.Windows.Forms.Label lblEndTime;
        internal System.Windows.Forms.Label lblStartTime;
        internal System.Windows.Forms.DateTimePicker dtpEndDate;
        internal System.Windows.Forms.CheckBox chkLimitEndDate;
        internal System.Windows.Forms.DateTimePicker dtpStartDate;
        internal System.Windows.Forms.CheckBox chkLimitStartDate;
        internal System.Windows.Forms.CheckBox chkConfirmClosing;

        /// <summary>
        /// The container is disposed only on an explicit Dispose call and not from a finalizer. The
        /// child controls are released by base.Dispose through the Controls collection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.
        //Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Settings));
            this.label1 = new System.Windows.Forms.Label();
            this.txtPersistence = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtMinDistance = new System.Windows.Forms.TextBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.chkRangeMiles = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtConnectionLineWidth = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.cmbConnectionLineColor = new System.Windows.Forms.ComboBox();
            this.chkMarkOurPosition = new System.Windows.Forms.CheckBox();
            this.btnLogin = new System.Windows.Forms.Button();
            this.chkFieldTest = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.chkPlaySound = new System.Windows.Forms.CheckBox();
            this.chkFlashNewConnections = new System.Windows.Forms.CheckBox();
            this.chkLogConnections = new System.Windows.Forms.CheckBox();
            this.txtConnectionLogFile = new System.Windows.Forms.TextBox();
            this.btnBrowseLogFile = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.cmbSharesLineColor = new System.Windows.Forms.ComboBox();
            this.lblSharesLineColor = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.cmbFlashLineColor = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.chkShowHamConnections = new System.Windows.Forms.CheckBox();
            this.chkShowSHARESConnections = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkShowROConnections = new System.Windows.Forms.CheckBox();
            this.chkShowP2PConnections = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.cmbP2PConnectionLineColor = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.cmbROConnectionLineColor = new System.Windows.Forms.ComboBox();
            this.GroupBox5 = new System.Windows.Forms.GroupBox();
            this.chkShowSnapshot = new System.Windows.Forms.CheckBox();
            this.dtpEndTime = new System.Windows.Forms.DateTimePicker();
            this.dtpStartTime = new System.Windows.Forms.DateTimePicker();
            this.lblEndTime = new System.Windows.Forms.Label();
            this.lblStartTime = new System.Windows.Forms.Label();
            this.dtpEndDate = new System.Windows.Forms.DateTimePicker();
            this.chkLimitEndDate = new System.Windows.Forms.CheckBox();
            this.dtpStartDate = new System.Windows.Forms.DateTimePicker();
            this.chkLimitStartDate = new System.Windows.Forms.CheckBox();
            this.chkConfirmClosing = new System.Windows.Forms.CheckBox();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.GroupBox5.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(19, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(200, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Clear connection after this many minutes:";
            // 
            // txtPersistence
            // 
            this.txtPersistence.Location = new System.Drawing.Point(219, 20);
            this.txtPersistence.Name = "txtPersistence";
            this.txtPersistence.Size = new System.Drawing.Size(70, 20);
            this.txtPersistence.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(34, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(185, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Minimum distance of connection (km):";
            // 
            // txtMinDistance
            // 
            this.txtMinDistance.Location = new System.Drawing.Point(219, 46);
            this.txtMinDistance.Name = "txtMinDistance";
            this.txtMinDistance.Size = new System.Drawing.Size(70, 20);
            this.txtMinDistance.TabIndex = 3;
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(45, 497);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(112, 25);
            this.btnSave.TabIndex = 4;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(189, 497);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(112, 25);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // chkRangeMiles
            // 
            this.chkRangeMiles.AutoSize = true;
            this.chkRangeMiles.Location = new System.Drawing.Point(14, 20);
            this.chkRangeMiles.Name = "chkRangeMiles";
            this.chkRangeMiles.Size = new System.Drawing.Size(127, 17);
            this.chkRangeMiles.TabIndex = 6;
            this.chkRangeMiles.Text = "Display range in miles";
            this.chkRangeMiles.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(108, 73);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(111, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Connection line width:";
            // 
            // txtConnectionLineWidth
            // 
            this.txtConnectionLineWidth.Location = new System.Drawing.Point(219, 71);
            this.txtConnectionLineWidth.Name = "txtConnectionLineWidth";
            this.txtConnectionLineWidth.Size = new System.Drawing.Size(70, 20);
            this.txtConnectionLineWidth.TabIndex = 8;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(85, 100);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(134, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "CMS connection line color:";
            // 
            // cmbConnectionLineColor
            // 
            this.cmbConnectionLineColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbConnectionLineColor.FormattingEnabled = true;
            this.cmbConnectionLineColor.Location = new System.Drawing.Point(219, 97);
            this.cmbConnectionLineColor.Name = "cmbConnectionLineColor";
            this.cmbConnectionLineColor.Size = new System.Drawing.Size(147, 21);
            this.cmbConnectionLineColor.TabIndex = 10;
            // 
            // chkMarkOurPosition
            // 
            this.chkMarkOurPosition.AutoSize = true;
            this.chkMarkOurPosition.Location = new System.Drawing.Point(14, 37);
            this.chkMarkOurPosition.Name = "chkMarkOurPosition";
            this.chkMarkOurPosition.Size = new System.Drawing.Size(173, 17);
            this.chkMarkOurPosition.TabIndex = 22;
            this.chkMarkOurPosition.Text = "Display marker for your location";
            this.chkMarkOurPosition.UseVisualStyleBackColor = true;
            // 
            // btnLogin
            // 
            this.btnLogin.Location = new System.Drawing.Point(333, 497);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(112, 25);
            this.btnLogin.TabIndex = 26;
            this.btnLogin.Text = "Change Account";
            this.btnLogin.UseVisualStyleBackColor = true;
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            // 
            // chkFieldTest
            // 
            this.chkFieldTest.AutoSize = true;
            this.chkFieldTest.Location = new System.Drawing.Point(14, 88);
            this.chkFieldTest.Name = "chkFieldTest";
            this.chkFieldTest.Size = new System.Drawing.Size(166, 17);
            this.chkFieldTest.TabIndex = 27;
            this.chkFieldTest.Text = "Install field-test (beta) updates";
            this.chkFieldTest.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.chkPlaySound);
            this.groupBox2.Controls.Add(this.chkFlashNewConnections);
            this.groupBox2.Controls.Add(this.chkFieldTest);
            this.groupBox2.Controls.Add(this.chkMarkOurPosition);
            this.groupBox2.Controls.Add(this.chkRangeMiles);
            this.groupBox2.Location = new System.Drawing.Point(286, 242);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(193, 115);
            this.groupBox2.TabIndex = 28;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Options";
            // 
            // chkPlaySound
            // 
            this.chkPlaySound.AutoSize = true;
            this.chkPlaySound.Location = new System.Drawing.Point(14, 71);
            this.chkPlaySound.Name = "chkPlaySound";
            this.chkPlaySound.Size = new System.Drawing.Size(172, 17);
            this.chkPlaySound.TabIndex = 29;
            this.chkPlaySound.Text = "Play sound on new connection";
            this.chkPlaySound.UseVisualStyleBackColor = true;
            // 
            // chkFlashNewConnections
            // 
            this.chkFlashNewConnections.AutoSize = true;
            this.chkFlashNewConnections.Location = new System.Drawing.Point(14, 54);
            this.chkFlashNewConnections.Name = "chkFlashNewConnections";
            this.chkFlashNewConnections.Size = new System.Drawing.Size(135, 17);
            this.chkFlashNewConnections.TabIndex = 28;
            this.chkFlashNewConnections.Text = "Flash new connections";
            this.chkFlashNewConnections.UseVisualStyleBackColor = true;
            // 
            // chkLogConnections
            // 
            this.chkLogConnections.AutoSize = true;
            this.chkLogConnections.Location = new System.Drawing.Point(17, 23);
            this.chkLogConnections.Name = "chkLogConnections";
            this.chkLogConnections.Size = new System.Drawing.Size(198, 17);
            this.chkLogConnections.TabIndex = 29;
            this.chkLogConnections.Text = "Log each connection to this CSV file";
            this.chkLogConnections.UseVisualStyleBackColor = true;
            // 
            // txtConnectionLogFile
            // 
            this.txtConnectionLogFile.Location = new System.Drawing.Point(17, 46);
            this.txtConnectionLogFile.Name = "txtConnectionLogFile";
            this.txtConnectionLogFile.Size = new System.Drawing.Size(346, 20);
            this.txtConnectionLogFile.TabIndex = 30;
            // 
            // btnBrowseLogFile
            // 
            this.btnBrowseLogFile.Location = new System.Drawing.Point(371, 46);
            this.btnBrowseLogFile.Name = "btnBrowseLogFile";
            this.btnBrowseLogFile.Size = new System.Drawing.Size(75, 20);
            this.btnBrowseLogFile.TabIndex = 31;
            this.btnBrowseLogFile.Text = "Browse";
            this.btnBrowseLogFile.UseVisualStyleBackColor = true;
            this.btnBrowseLogFile.Click += new System.EventHandler(this.btnBrowseLogFile_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.btnBrowseLogFile);
            this.groupBox3.Controls.Add(this.txtConnectionLogFile);
            this.groupBox3.Controls.Add(this.chkLogConnections);
            this.groupBox3.Location = new System.Drawing.Point(22, 397);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(457, 79);
            this.groupBox3.TabIndex = 32;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Connection Logging";
            // 
            // cmbSharesLineColor
            // 
            this.cmbSharesLineColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSharesLineColor.FormattingEnabled = true;
            this.cmbSharesLineColor.Location = new System.Drawing.Point(219, 208);
            this.cmbSharesLineColor.Name = "cmbSharesLineColor";
            this.cmbSharesLineColor.Size = new System.Drawing.Size(147, 21);
            this.cmbSharesLineColor.TabIndex = 33;
            // 
            // lblSharesLineColor
            // 
            this.lblSharesLineColor.AutoSize = true;
            this.lblSharesLineColor.Location = new System.Drawing.Point(63, 211);
            this.lblSharesLineColor.Name = "lblSharesLineColor";
            this.lblSharesLineColor.Size = new System.Drawing.Size(156, 13);
            this.lblSharesLineColor.TabIndex = 34;
            this.lblSharesLineColor.Text = "SHARES Connection line color:";
            // 
            // cmbFlashLineColor
            // 
            this.cmbFlashLineColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFlashLineColor.FormattingEnabled = true;
            this.cmbFlashLineColor.Location = new System.Drawing.Point(219, 179);
            this.cmbFlashLineColor.Name = "cmbFlashLineColor";
            this.cmbFlashLineColor.Size = new System.Drawing.Size(147, 21);
            this.cmbFlashLineColor.TabIndex = 35;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(83, 184);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(136, 13);
            this.label5.TabIndex = 36;
            this.label5.Text = "Flash connection line color:";
            // 
            // chkShowHamConnections
            // 
            this.chkShowHamConnections.AutoSize = true;
            this.chkShowHamConnections.Location = new System.Drawing.Point(17, 23);
            this.chkShowHamConnections.Name = "chkShowHamConnections";
            this.chkShowHamConnections.Size = new System.Drawing.Size(163, 17);
            this.chkShowHamConnections.TabIndex = 37;
            this.chkShowHamConnections.Text = "Show ham CMS connections";
            this.chkShowHamConnections.UseVisualStyleBackColor = true;
            // 
            // chkShowSHARESConnections
            // 
            this.chkShowSHARESConnections.AutoSize = true;
            this.chkShowSHARESConnections.Location = new System.Drawing.Point(17, 83);
            this.chkShowSHARESConnections.Name = "chkShowSHARESConnections";
            this.chkShowSHARESConnections.Size = new System.Drawing.Size(187, 17);
            this.chkShowSHARESConnections.TabIndex = 38;
            this.chkShowSHARESConnections.Text = "Show SHARES CMS connections";
            this.chkShowSHARESConnections.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.chkConfirmClosing);
            this.groupBox1.Controls.Add(this.chkShowROConnections);
            this.groupBox1.Controls.Add(this.chkShowP2PConnections);
            this.groupBox1.Controls.Add(this.chkShowSHARESConnections);
            this.groupBox1.Controls.Add(this.chkShowHamConnections);
            this.groupBox1.Location = new System.Drawing.Point(22, 242);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(215, 127);
            this.groupBox1.TabIndex = 39;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Which Connections to Show";
            // 
            // chkShowROConnections
            // 
            this.chkShowROConnections.AutoSize = true;
            this.chkShowROConnections.Location = new System.Drawing.Point(17, 43);
            this.chkShowROConnections.Name = "chkShowROConnections";
            this.chkShowROConnections.Size = new System.Drawing.Size(169, 17);
            this.chkShowROConnections.TabIndex = 40;
            this.chkShowROConnections.Text = "Show Radio-Only connections";
            this.chkShowROConnections.UseVisualStyleBackColor = true;
            // 
            // chkShowP2PConnections
            // 
            this.chkShowP2PConnections.AutoSize = true;
            this.chkShowP2PConnections.Location = new System.Drawing.Point(17, 63);
            this.chkShowP2PConnections.Name = "chkShowP2PConnections";
            this.chkShowP2PConnections.Size = new System.Drawing.Size(137, 17);
            this.chkShowP2PConnections.TabIndex = 39;
            this.chkShowP2PConnections.Text = "Show P2P connections";
            this.chkShowP2PConnections.UseVisualStyleBackColor = true;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(88, 155);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(131, 13);
            this.label6.TabIndex = 40;
            this.label6.Text = "P2P connection line color:";
            // 
            // cmbP2PConnectionLineColor
            // 
            this.cmbP2PConnectionLineColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbP2PConnectionLineColor.FormattingEnabled = true;
            this.cmbP2PConnectionLineColor.Location = new System.Drawing.Point(219, 153);
            this.cmbP2PConnectionLineColor.Name = "cmbP2PConnectionLineColor";
            this.cmbP2PConnectionLineColor.Size = new System.Drawing.Size(147, 21);
            this.cmbP2PConnectionLineColor.TabIndex = 41;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(56, 125);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(163, 13);
            this.label7.TabIndex = 42;
            this.label7.Text = "Radio-Only connection line color:";
            // 
            // cmbROConnectionLineColor
            // 
            this.cmbROConnectionLineColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbROConnectionLineColor.FormattingEnabled = true;
            this.cmbROConnectionLineColor.Location = new System.Drawing.Point(220, 124);
            this.cmbROConnectionLineColor.Name = "cmbROConnectionLineColor";
            this.cmbROConnectionLineColor.Size = new System.Drawing.Size(147, 21);
            this.cmbROConnectionLineColor.TabIndex = 43;
            // 
            // GroupBox5
            // 
            this.GroupBox5.Controls.Add(this.chkShowSnapshot);
            this.GroupBox5.Controls.Add(this.dtpEndTime);
            this.GroupBox5.Controls.Add(this.dtpStartTime);
            this.GroupBox5.Controls.Add(this.lblEndTime);
            this.GroupBox5.Controls.Add(this.lblStartTime);
            this.GroupBox5.Controls.Add(this.dtpEndDate);
            this.GroupBox5.Controls.Add(this.chkLimitEndDate);
            this.GroupBox5.Controls.Add(this.dtpStartDate);
            this.GroupBox5.Controls.Add(this.chkLimitStartDate);
            this.GroupBox5.Location = new System.Drawing.Point(381, 97);
            this.GroupBox5.Name = "GroupBox5";
            this.GroupBox5.Size = new System.Drawing.Size(377, 101);
            this.GroupBox5.TabIndex = 48;
            this.GroupBox5.TabStop = false;
            this.GroupBox5.Text = "Display Snapshot of Stored Connection Records";
            // 
            // chkShowSnapshot
            // 
            this.chkShowSnapshot.AutoSize = true;
            this.chkShowSnapshot.Location = new System.Drawing.Point(12, 22);
            this.chkShowSnapshot.Name = "chkShowSnapshot";
            this.chkShowSnapshot.Size = new System.Drawing.Size(211, 17);
            this.chkShowSnapshot.TabIndex = 31;
            this.chkShowSnapshot.Text = "Display snapshot of stored connections";
            this.chkShowSnapshot.UseVisualStyleBackColor = true;
            this.chkShowSnapshot.CheckedChanged += new System.EventHandler(this.chkShowSnapshot_CheckedChanged);
            // 
            // dtpEndTime
            // 
            this.dtpEndTime.CustomFormat = "HH:mm";
            this.dtpEndTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpEndTime.Location = new System.Drawing.Point(250, 69);
            this.dtpEndTime.Name = "dtpEndTime";
            this.dtpEndTime.ShowUpDown = true;
            this.dtpEndTime.Size = new System.Drawing.Size(54, 20);
            this.dtpEndTime.TabIndex = 30;
            // 
            // dtpStartTime
            // 
            this.dtpStartTime.CustomFormat = "HH:mm";
            this.dtpStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpStartTime.Location = new System.Drawing.Point(249, 44);
            this.dtpStartTime.Name = "dtpStartTime";
            this.dtpStartTime.ShowUpDown = true;
            this.dtpStartTime.Size = new System.Drawing.Size(54, 20);
            this.dtpStartTime.TabIndex = 29;
            // 
            // lblEndTime
            // 
            this.lblEndTime.AutoSize = true;
            this.lblEndTime.Location = new System.Drawing.Point(309, 72);
            this.lblEndTime.Name = "lblEndTime";
            this.lblEndTime.Size = new System.Drawing.Size(61, 13);
            this.lblEndTime.TabIndex = 28;
            this.lblEndTime.Text = "(Local time)";
            // 
            // lblStartTime
            // 
            this.lblStartTime.AutoSize = true;
            this.lblStartTime.Location = new System.Drawing.Point(309, 47);
            this.lblStartTime.Name = "lblStartTime";
            this.lblStartTime.Size = new System.Drawing.Size(61, 13);
            this.lblStartTime.TabIndex = 27;
            this.lblStartTime.Text = "(Local time)";
            // 
            // dtpEndDate
            // 
            this.dtpEndDate.CustomFormat = "yyyy-MM-dd";
            this.dtpEndDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpEndDate.Location = new System.Drawing.Point(131, 69);
            this.dtpEndDate.Name = "dtpEndDate";
            this.dtpEndDate.Size = new System.Drawing.Size(97, 20);
            this.dtpEndDate.TabIndex = 11;
            // 
            // chkLimitEndDate
            // 
            this.chkLimitEndDate.AutoSize = true;
            this.chkLimitEndDate.Location = new System.Drawing.Point(12, 69);
            this.chkLimitEndDate.Name = "chkLimitEndDate";
            this.chkLimitEndDate.Size = new System.Drawing.Size(119, 17);
            this.chkLimitEndDate.TabIndex = 10;
            this.chkLimitEndDate.Text = "Limit end date/time:";
            this.chkLimitEndDate.UseVisualStyleBackColor = true;
            this.chkLimitEndDate.CheckedChanged += new System.EventHandler(this.chkLimitEndDate_CheckedChanged);
            // 
            // dtpStartDate
            // 
            this.dtpStartDate.CustomFormat = "yyyy-MM-dd";
            this.dtpStartDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpStartDate.Location = new System.Drawing.Point(131, 44);
            this.dtpStartDate.Name = "dtpStartDate";
            this.dtpStartDate.Size = new System.Drawing.Size(97, 20);
            this.dtpStartDate.TabIndex = 9;
            // 
            // chkLimitStartDate
            // 
            this.chkLimitStartDate.AutoSize = true;
            this.chkLimitStartDate.Location = new System.Drawing.Point(12, 45);
            this.chkLimitStartDate.Name = "chkLimitStartDate";
            this.chkLimitStartDate.Size = new System.Drawing.Size(121, 17);
            this.chkLimitStartDate.TabIndex = 8;
            this.chkLimitStartDate.Text = "Limit start date/time:";
            this.chkLimitStartDate.UseVisualStyleBackColor = true;
            this.chkLimitStartDate.CheckedChanged += new System.EventHandler(this.chkLimitStartDate_CheckedChanged);
            // 
            // chkConfirmClosing
            // 
            this.chkConfirmClosing.AutoSize = true;
            this.chkConfirmClosing.Location = new System.Drawing.Point(17, 103);
            this.chkConfirmClosing.Name = "chkConfirmClosing";
            this.chkConfirmClosing.Size = new System.Drawing.Size(188, 17);
            this.chkConfirmClosing.TabIndex = 41;
            this.chkConfirmClosing.Text = "Ask for confirmation before closing";
            this.chkConfirmClosing.UseVisualStyleBackColor = true;
            // 
            // Settings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(778, 549);
            this.Controls.Add(this.GroupBox5);
            this.Controls.Add(this.cmbROConnectionLineColor);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.cmbP2PConnectionLineColor);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.cmbFlashLineColor);
            this.Controls.Add(this.lblSharesLineColor);
            this.Controls.Add(this.cmbSharesLineColor);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.btnLogin);
            this.Controls.Add(this.cmbConnectionLineColor);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtConnectionLineWidth);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.txtMinDistance);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtPersistence);
            this.Controls.Add(this.label1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Settings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Settings";
            this.Load += new System.EventHandler(this.Settings_Load);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.GroupBox5.ResumeLayout(false);
            this.GroupBox5.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private void Settings_Load(object sender, EventArgs e)
        {
            // The numbers are shown as plain integer text, which btnSave_Click trims and parses
            // back with Int32.TryParse.
            txtPersistence.Text = Globals.intPersistence.ToString();
            txtMinDistance.Text = Globals.intMinDistance.ToString();
            chkRangeMiles.Checked = Globals.blnRangeMiles;
            chkMarkOurPosition.Checked = Globals.blnMarkOurPosition;
            chkFlashNewConnections.Checked = Globals.blnFlashNewConnections;
            chkPlaySound.Checked = Globals.blnPlaySound;
            chkShowHamConnections.Checked = Globals.blnShowHamConnections;
            chkShowP2PConnections.Checked = Globals.blnShowP2PConnections;
            chkShowROConnections.Checked = Globals.blnShowROConnections;
            chkShowSHARESConnections.Checked = Globals.blnShowSHARESConnections;
            chkConfirmClosing.Checked = Globals.blnConfirmClosing;
            // The field-test box maps to blnAutoupdateTest, which Save writes under the "Main"
            // section rather than "Map".
            chkFieldTest.Checked = Globals.blnAutoupdateTest;
            // The five colour lists must be filled before their Text is set below. With
            // DropDownList style, Text only selects an existing item, so a stored name that is not
            // a KnownColor leaves the box empty and saves as an empty string.
            foreach (string strColor in GetSystemColors())
            {
                // Each box receives the same names in the same order, so an index in one list
                // matches the same colour in every other list.
                this.cmbConnectionLineColor.Items.Add(strColor);
                cmbP2PConnectionLineColor.Items.Add(strColor);
                cmbROConnectionLineColor.Items.Add(strColor);
                cmbSharesLineColor.Items.Add(strColor);
                cmbFlashLineColor.Items.Add(strColor);
            }
            cmbConnectionLineColor.Text = Globals.strConnectionLineColor;
            cmbP2PConnectionLineColor.Text = Globals.strP2PConnectionLineColor;
            cmbROConnectionLineColor.Text = Globals.strROConnectionLineColor;
            cmbSharesLineColor.Text = Globals.strSharesConnectionLineColor;
            cmbFlashLineColor.Text = Globals.strFlashLineColor;
            txtConnectionLineWidth.Text = Globals.intConnectionLineWidth.ToString();
            chkLogConnections.Checked = Globals.blnLogConnections;
            txtConnectionLogFile.Text = Globals.strConnectionLogFile;
            // Each of these assignments raises CheckedChanged when the value actually changes,
            // which runs EnableSnapshot against a partly loaded form. The call at the end of this
            // method settles the final enabled states, whatever order the events fired in.
            chkShowSnapshot.Checked = Globals.blnShowSnapshot;
            chkLimitStartDate.Checked = Globals.blnLimitStartDate;
            chkLimitEndDate.Checked = Globals.blnLimitEndDate;
            // DateTime.MinValue marks a start date never set. The picker then defaults to the
            // persistence window, for example now minus 30 minutes when intPersistence is 30.
            if (Globals.dttStartDate == DateTime.MinValue)
            {
                dtpStartDate.Value = DateTime.Now.AddMinutes(-Globals.intPersistence);
                dtpStartTime.Value = DateTime.Now.AddMinutes(-Globals.intPersistence);
            }
            else
            {
                // The same stored value feeds both pickers. The date picker shows only its date
                // part and the time picker only its time part, through their custom formats.
                dtpStartDate.Value = Globals.dttStartDate.ToLocalTime();
                dtpStartTime.Value = Globals.dttStartDate.ToLocalTime();
            }
            // DateTime.MaxValue marks an end date never set, so the picker defaults to now.
            // Converting MaxValue to local time is avoided here.
            if (Globals.dttEndDate == DateTime.MaxValue)
            {
                dtpEndDate.Value = DateTime.Now;
                dtpEndTime.Value = DateTime.Now;
            }
            else
            {
                // Stored end dates are UTC as written by Save, so ToLocalTime shows them in the
                // user's zone. For example, 18:00 UTC displays as 13:00 where local time is UTC
                // minus five hours.
                dtpEndDate.Value = Globals.dttEndDate.ToLocalTime();
                dtpEndTime.Value = Globals.dttEndDate.ToLocalTime();
            }
            // Both are called after the checkboxes are loaded. EnableSnapshot depends on the
            // Checked states, and CheckSHAREScontrols may clear the SHARES checkbox just set
            // above.
            EnableSnapshot();
            CheckSHAREScontrols();
        }

        /// <summary>
        /// The checks run in a fixed order: log file name, then snapshot window, then the three
        /// numbers. Any failure shows a message and returns with the dialog still open and no
        /// Global or INI value changed, so the user can correct the field and click Save again.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            // Trim makes a name made only of spaces count as empty. An empty name is accepted when
            // logging is off and is then saved as an empty string.
            if (chkLogConnections.Checked == true && txtConnectionLogFile.Text.Trim() == "")
            {
                MessageBox.Show("You must specify the name of the connection log file.", "Missing log file name", MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtConnectionLogFile.Focus();
                return;
            }
            // Start and end are rebuilt from separate date and time pickers, then converted to
            // UTC, so Globals and the INI file hold UTC while the pickers show local time.
            // Settings_Load reverses this with ToLocalTime.
            DateTime dttStartDate = CombineDateTime(dtpStartDate.Value, dtpStartTime.Value).ToUniversalTime();
            // Both bounds are built even when their limit boxes are off, because both are always
            // assigned and stored further down.
            DateTime dttEndDate = CombineDateTime(dtpEndDate.Value, dtpEndTime.Value).ToUniversalTime();
            if (chkShowSnapshot.Checked == true && chkLimitStartDate.Checked == true && chkLimitEndDate.Checked == true)
            {
                // The order check runs only when the snapshot and both limits are on. With either
                // limit off, the unused bound is still saved but is never compared, so an inverted
                // window can be stored.
                if (dttEndDate <= dttStartDate)
                {
                    MessageBox.Show("The snapshot ending date-time is less than or equal to the starting time.", "Invalid snapshot times", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    dtpStartDate.Focus();
                    return;
                }
            }
            // Empty, non-numeric or out-of-range numbers are refused before any Global is changed.
            Int32 intPersistence, intMinDistance, intConnectionLineWidth;
            // The || chain stops at the first field that fails, and the message names all three
            // fields because it cannot say which one failed. Only a failed parse is refused, so a
            // value such as 0 or -5 passes and is saved.
            if (!Int32.TryParse(txtPersistence.Text.Trim(), out intPersistence) || !Int32.TryParse(txtMinDistance.Text.Trim(), out intMinDistance)
                || !Int32.TryParse(txtConnectionLineWidth.Text.Trim(), out intConnectionLineWidth))
            {
                MessageBox.Show("The persistence, minimum distance and line width must be whole numbers.", "Invalid number", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Globals.intPersistence = intPersistence;
            Globals.intMinDistance = intMinDistance;
            // In DropDownList style, Text is either a listed colour name or empty. So only
            // KnownColor names or an empty string ever reach these Globals.
            Globals.strConnectionLineColor = cmbConnectionLineColor.Text.Trim();
            Globals.strP2PConnectionLineColor = cmbP2PConnectionLineColor.Text.Trim();
            Globals.strROConnectionLineColor = cmbROConnectionLineColor.Text.Trim();
            Globals.strSharesConnectionLineColor = cmbSharesLineColor.Text.Trim();
            Globals.strFlashLineColor = cmbFlashLineColor.Text.Trim();
            Globals.intConnectionLineWidth = intConnectionLineWidth;
            Globals.blnRangeMiles = chkRangeMiles.Checked;
            Globals.blnMarkOurPosition = chkMarkOurPosition.Checked;
            Globals.blnFlashNewConnections = chkFlashNewConnections.Checked;
            Globals.blnPlaySound = chkPlaySound.Checked;
            Globals.blnShowHamConnections = chkShowHamConnections.Checked;
            Globals.blnShowP2PConnections = chkShowP2PConnections.Checked;
            Globals.blnShowROConnections = chkShowROConnections.Checked;
            Globals.blnShowSHARESConnections = chkShowSHARESConnections.Checked;
            Globals.blnConfirmClosing = chkConfirmClosing.Checked;
            Globals.blnAutoupdateTest = chkFieldTest.Checked;
            Globals.blnLogConnections = chkLogConnections.Checked;
            Globals.strConnectionLogFile = txtConnectionLogFile.Text.Trim();
            Globals.blnShowSnapshot = chkShowSnapshot.Checked;
            Globals.blnLimitStartDate = chkLimitStartDate.Checked;
            Globals.blnLimitEndDate = chkLimitEndDate.Checked;
            // These are the UTC values built above, assigned even when the matching limit is off.
            // The last picker values therefore carry over to the next time the dialog opens.
            Globals.dttStartDate = dttStartDate;
            Globals.dttEndDate = dttEndDate;
            // This key is written before the snapshot rule below and lives in the "Main" section,
            // while the rest are grouped by section further down.
            Globals.objINIFile.WriteBoolean("Main", "Test Autoupdate", Globals.blnAutoupdateTest);
            // This runs after dttStartDate and the other Globals are assigned but before the INI
            // writes, so a snapshot with no start or end limit is saved as off. The checkbox
            // itself is left checked until the dialog is opened again.
            if (Globals.blnLimitStartDate == false && Globals.blnLimitEndDate == false)
            {
                Globals.blnShowSnapshot = false;
            }

            // The writes use three sections: "Map" for display and snapshot settings, "Logging"
            // for the log flag and file name, and "Main" for the closing and update options.
            Globals.objINIFile.WriteInteger("Map", "Persistence", Globals.intPersistence);
            Globals.objINIFile.WriteInteger("Map", "Min Distance", Globals.intMinDistance);
            Globals.objINIFile.WriteInteger("Map", "Connection Line Width", Globals.intConnectionLineWidth);
            Globals.objINIFile.WriteString("Map", "Connection Line Color", Globals.strConnectionLineColor);
            Globals.objINIFile.WriteString("Map", "P2P Connection Line Color", Globals.strP2PConnectionLineColor);
            Globals.objINIFile.WriteString("Map", "Radio-Only Connection Line Color", Globals.strROConnectionLineColor);
            Globals.objINIFile.WriteString("Map", "SHARES Connection Line Color", Globals.strSharesConnectionLineColor);
            Globals.objINIFile.WriteString("Map", "Flash line color", Globals.strFlashLineColor);
            Globals.objINIFile.WriteBoolean("Map", "Range in miles", Globals.blnRangeMiles);
            Globals.objINIFile.WriteBoolean("Map", "Mark our position", Globals.blnMarkOurPosition);
            Globals.objINIFile.WriteBoolean("Map", "Flash new connections", Globals.blnFlashNewConnections);
            Globals.objINIFile.WriteBoolean("Map", "Play sound", Globals.blnPlaySound);
            Globals.objINIFile.WriteBoolean("Map", "Show ham connections", Globals.blnShowHamConnections);
            Globals.objINIFile.WriteBoolean("Map", "Show P2P connections", Globals.blnShowP2PConnections);
            Globals.objINIFile.WriteBoolean("Map", "Show Radio-Only connections", Globals.blnShowROConnections);
            Globals.objINIFile.WriteBoolean("Map", "Show SHARES connections", Globals.blnShowSHARESConnections);
            Globals.objINIFile.WriteBoolean("Logging", "Log connections", Globals.blnLogConnections);
            // Confirm Closing sits among the Map writes here but goes to the "Main" section.
            Globals.objINIFile.WriteBoolean("Main", "Confirm Closing", Globals.blnConfirmClosing);
            Globals.objINIFile.WriteString("Logging", "Connection log file", Globals.strConnectionLogFile);
            Globals.objINIFile.WriteBoolean("Map", "Show snapshot", Globals.blnShowSnapshot);
            Globals.objINIFile.WriteBoolean("Map", "Limit start date", Globals.blnLimitStartDate);
            Globals.objINIFile.WriteBoolean("Map", "Limit end date", Globals.blnLimitEndDate);
            // WriteDateTime receives the UTC values assigned above, and Settings_Load relies on
            // that when it calls ToLocalTime.
            Globals.objINIFile.WriteDateTime("Map", "Start date", Globals.dttStartDate);
            Globals.objINIFile.WriteDateTime("Map", "End date", Globals.dttEndDate);
            // The INI writes are committed here, before the dialog returns OK, so the caller can
            // reread settings at once.
            Globals.objINIFile.Flush();
            // Setting DialogResult on a form shown with ShowDialog already ends it. The explicit
            // Close also ends a form shown without ShowDialog.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Enables the SHARES colour and visibility controls only for a SHARES account, and forces
        /// the visibility box off otherwise. It is called again after a login change, so the box is
        /// cleared if the new account lacks SHARES.
        /// </summary>
        private void CheckSHAREScontrols()
        {
            //chkShowSHARESConnections, lblSharesLineColor, and cmbSharesLineColor need to be enabled
            //only if the user is logged in with a SHARES account
            bool blnIsSHARESuser = Globals.SHARESuser("");
            // The label and the colour box follow the same flag. A non-SHARES account sees the
            // colour greyed out, but the box keeps its loaded value, which Save writes back
            // unchanged.
            lblSharesLineColor.Enabled = blnIsSHARESuser;
            cmbSharesLineColor.Enabled = blnIsSHARESuser;
            // Clearing the checkbox before disabling it means a non-SHARES user always saves
            // blnShowSHARESConnections as false.
            if (!blnIsSHARESuser)
            {
                chkShowSHARESConnections.Checked = false;
            }
            chkShowSHARESConnections.Enabled = blnIsSHARESuser;
        }

        /// <summary>
        /// Globals are assigned only in btnSave_Click, so closing here leaves every setting as it
        /// was loaded. Any SHARES login change made through btnLogin still stands.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            //No need to change any settings, as we haven't modified any of the named variables
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }
        private void btnSetConnectionLineColor_Click(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Returns every KnownColor name in enum order, including system colours such as
        /// ActiveBorder, as well as named colours. Each entry is the enum member name, which is
        /// also what gets stored in the INI file.
        /// </summary>
        private List<string> GetSystemColors()
        {
            List<string> l = new List<string>();
            // Enum.GetValues returns the members sorted by underlying value, so every call yields
            // the same list in the enum's numeric order.
            foreach (KnownColor kc in Enum.GetValues(typeof(KnownColor)))
            {
                // ToString gives the member name; for example, KnownColor.Red becomes "Red".
                l.Add(kc.ToString());
            }
            return l;
        }

        /// <summary>
        /// The login dialog is modal. The SHARES controls are re-evaluated afterwards whatever the
        /// outcome, because the account may have changed.
        /// </summary>
        private void btnLogin_Click(object sender, EventArgs e)
        {
            LogIn objLogIn = new LogIn(true);

            objLogIn.ShowDialog();
            // A form shown with ShowDialog is hidden, not disposed, when it closes. It is
            // therefore disposed here once the dialog has returned.
            objLogIn.Dispose();
            CheckSHAREScontrols();
        }

        private void btnBrowseLogFile_Click(object sender, EventArgs e)
        {
            SaveFileDialog objSaveFileDialog = new SaveFileDialog();

            objSaveFileDialog.Title = "Select Log File";
            // There are two filter entries, so FilterIndex can only be 1 or 2.
            objSaveFileDialog.Filter = "csv files (*.csv)|*.csv|All files (*.*)|*.*";
            objSaveFileDialog.DefaultExt = "csv";
            // With DefaultExt set to "csv", AddExtension lets the dialog append that extension to
            // a name typed without one.
            objSaveFileDialog.AddExtension = true;
            // FilterIndex is 1-based, so 2 preselects "All files" rather than the CSV filter.
            objSaveFileDialog.FilterIndex = 2;
            // RestoreDirectory puts the process's current directory back after the dialog closes,
            // so browsing does not change where relative paths resolve.
            objSaveFileDialog.RestoreDirectory = true;
            if (objSaveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // The path is only placed in the text box. It is stored when Save is clicked, and
                // only after the empty-name check.
                txtConnectionLogFile.Text = objSaveFileDialog.FileName;
            }
        }

        /// <summary>
        /// All three CheckedChanged handlers route to EnableSnapshot, so any toggle recomputes all
        /// eight enabled states together.
        /// </summary>
        private void chkShowSnapshot_CheckedChanged(object sender, EventArgs e)
        {
            EnableSnapshot();
        }

        private void chkLimitStartDate_CheckedChanged(object sender, EventArgs e)
        {
            EnableSnapshot();
        }

        private void chkLimitEndDate_CheckedChanged(object sender, EventArgs e)
        {
            EnableSnapshot();
        }

        /// <summary>
        /// The date and time pickers are enabled only when the snapshot is on and their own limit
        /// box is checked. The limit boxes themselves depend only on the snapshot box.
        /// </summary>
        private void EnableSnapshot()
        {
            // For example, with the snapshot on, start limit checked and end limit unchecked: both
            // limit boxes, both start pickers and the start label are enabled, while both end
            // pickers and the end label are disabled.
            if (chkShowSnapshot.Checked == true)
            {
                chkLimitStartDate.Enabled = true;
                dtpStartDate.Enabled = chkLimitStartDate.Checked;
                dtpStartTime.Enabled = chkLimitStartDate.Checked;
                lblStartTime.Enabled = chkLimitStartDate.Checked;
                chkLimitEndDate.Enabled = true;
                dtpEndDate.Enabled = chkLimitEndDate.Checked;
                dtpEndTime.Enabled = chkLimitEndDate.Checked;
                lblEndTime.Enabled = chkLimitEndDate.Checked;
            }
            else
            {
                // Disabling leaves the Checked states and picker values unchanged, so
                // btnSave_Click still reads and saves them.
                chkLimitStartDate.Enabled = false;
                dtpStartDate.Enabled = false;
                dtpStartTime.Enabled = false;
                lblStartTime.Enabled = false;
                chkLimitEndDate.Enabled = false;
                dtpEndDate.Enabled = false;
                dtpEndTime.Enabled = false;
                lblEndTime.Enabled = false;
            }
        }

        /// <summary>
        /// Builds a yyyyMMddHHmmss string, for example 2024-03-05 with 14:07:09 giving
        /// "20240305140709", and parses it with Globals.ParseNetworkDate. The date comes from the
        /// first argument and the time from the second, and any fractional seconds are dropped.
        /// </summary>
        public DateTime CombineDateTime(DateTime dttDate, DateTime dttTime)
        {
            // Each part is zero-padded, D4 for the year and D2 for the rest. The string is
            // therefore always 14 digits for years 1 to 9999; for example, 9:05 becomes "0905" in
            // the time part.
            return Globals.ParseNetworkDate(dttDate.Year.ToString("D4") + dttDate.Month.ToString("D2") + dttDate.Day.ToString("D2") + dttTime.Hour.ToString("D2") + dttTime.Minute.ToString("D2") + dttTime.Second.ToString("D2"));
        }
    }
}
