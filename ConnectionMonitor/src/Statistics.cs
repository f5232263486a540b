/*
 * A read-only report window: on load it reads every connection in the connection log file through
 * ReadConnections and shows the text built by CountConnections, which counts the connections by
 * type, mode and whole-MHz band.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace Connection_Monitor
{
    public class Statistics : System.Windows.Forms.Form
    {
        public Statistics()
        {
            InitializeComponent();
        }

        internal System.Windows.Forms.TextBox txtStatistics;
        internal System.Windows.Forms.Button btnClose;

        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.txtStatistics = new System.Windows.Forms.TextBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtStatistics
            // 
            this.txtStatistics.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtStatistics.Location = new System.Drawing.Point(12, 12);
            this.txtStatistics.Multiline = true;
            this.txtStatistics.Name = "txtStatistics";
            this.txtStatistics.ReadOnly = true;
            this.txtStatistics.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtStatistics.Size = new System.Drawing.Size(360, 380);
            this.txtStatistics.TabIndex = 0;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnClose.Location = new System.Drawing.Point(147, 402);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(90, 25);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // Statistics
            // 
            this.CancelButton = this.btnClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 437);
            this.Controls.Add(this.txtStatistics);
            this.Controls.Add(this.btnClose);
            this.Name = "Statistics";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Statistics";
            this.Load += new System.EventHandler(this.Statistics_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void Statistics_Load(object sender, EventArgs e)
        {
            // MinValue and MaxValue leave the date range open, so every logged connection is read.
            List<Connection> lstConnections = new ReadConnections().ReadCsvFile(Globals.strConnectionLogFile, DateTime.MinValue, DateTime.MaxValue);
            txtStatistics.Text = CountConnections(lstConnections, Globals.strConnectionLogFile);
            // Puts the caret at the start of the text.
            txtStatistics.SelectionStart = 0;
        }

        /// <summary>
        /// Returns the report text: the total, then counts by connection type, mode and band
        /// (whole MHz), each sorted. A null or empty list gives a single line naming the file.
        /// </summary>
        internal string CountConnections(List<Connection> lstConnections, string strFile)
        {
            if (lstConnections == null || lstConnections.Count == 0)
            {
                return "There are no logged connections in " + strFile;
            }
            // Ordinal comparison sorts by character code, so upper-case names come before
            // lower-case ones: "VARA" lists before "ardop".
            SortedDictionary<string, int> dicTypes = new SortedDictionary<string, int>(StringComparer.Ordinal);
            SortedDictionary<string, int> dicModes = new SortedDictionary<string, int>(StringComparer.Ordinal);
            SortedDictionary<int, int> dicBands = new SortedDictionary<int, int>();
            foreach (Connection objConnection in lstConnections)
            {
                // A null or empty type or mode is counted under "(unknown)" instead of as a blank
                // key.
                string strType = string.IsNullOrEmpty(objConnection.ConnectionType) ? "(unknown)" : objConnection.ConnectionType;
                string strMode = string.IsNullOrEmpty(objConnection.Mode) ? "(unknown)" : objConnection.Mode;
                // Integer division truncates to whole MHz: 14105000 Hz gives 14, 7102500 gives 7,
                // and any frequency below 1 MHz, including 0, gives band 0.
                int intBand = objConnection.Frequency / 1000000;
                // A key seen for the first time starts from 0, so its first connection stores 1.
                dicTypes[strType] = (dicTypes.ContainsKey(strType) ? dicTypes[strType] : 0) + 1;
                dicModes[strMode] = (dicModes.ContainsKey(strMode) ? dicModes[strMode] : 0) + 1;
                dicBands[intBand] = (dicBands.ContainsKey(intBand) ? dicBands[intBand] : 0) + 1;
            }
            StringBuilder sbText = new StringBuilder();
            sbText.AppendLine("Total logged connections: " + lstConnections.Count);
            sbText.AppendLine();
            sbText.AppendLine("By connection type:");
            foreach (KeyValuePair<string, int> kvp in dicTypes)
            {
                sbText.AppendLine("   " + kvp.Key + ": " + kvp.Value);
            }
            sbText.AppendLine();
            sbText.AppendLine("By mode:");
            foreach (KeyValuePair<string, int> kvp in dicModes)
            {
                sbText.AppendLine("   " + kvp.Key + ": " + kvp.Value);
            }
            sbText.AppendLine();
            sbText.AppendLine("By band:");
            foreach (KeyValuePair<int, int> kvp in dicBands)
            {
                sbText.AppendLine("   " + kvp.Key + " MHz: " + kvp.Value);
            }
            return sbText.ToString();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
