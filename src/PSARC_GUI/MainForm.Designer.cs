namespace PSARC_GUI
{
    partial class MainForm
    {
        /// <summary>
        /// Creates and places the window's controls
        /// </summary>
        private void InitializeComponent()
        {
            this.firstLabel = new System.Windows.Forms.Label();
            this.firstFile = new System.Windows.Forms.NumericUpDown();
            this.lastLabel = new System.Windows.Forms.Label();
            this.lastFile = new System.Windows.Forms.NumericUpDown();
            this.extractButton = new System.Windows.Forms.Button();
            this.listButton = new System.Windows.Forms.Button();
            this.logBox = new System.Windows.Forms.ListBox();
            ((System.ComponentModel.ISupportInitialize)(this.firstFile)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lastFile)).BeginInit();
            this.SuspendLayout();
            // 
            // firstLabel
            // 
            this.firstLabel.AutoSize = true;
            this.firstLabel.Location = new System.Drawing.Point(12, 14);
            this.firstLabel.Name = "firstLabel";
            this.firstLabel.Text = "First file";
            // 
            // firstFile
            // 
            this.firstFile.Location = new System.Drawing.Point(70, 12);
            this.firstFile.Maximum = new decimal(int.MaxValue);
            this.firstFile.Name = "firstFile";
            this.firstFile.Size = new System.Drawing.Size(80, 20);
            // 
            // lastLabel
            // 
            this.lastLabel.AutoSize = true;
            this.lastLabel.Location = new System.Drawing.Point(160, 14);
            this.lastLabel.Name = "lastLabel";
            this.lastLabel.Text = "Last file";
            // 
            // lastFile
            // 
            this.lastFile.Location = new System.Drawing.Point(218, 12);
            this.lastFile.Maximum = new decimal(int.MaxValue);
            this.lastFile.Name = "lastFile";
            this.lastFile.Size = new System.Drawing.Size(80, 20);
            // 
            // extractButton
            // 
            this.extractButton.Location = new System.Drawing.Point(310, 10);
            this.extractButton.Name = "extractButton";
            this.extractButton.Size = new System.Drawing.Size(80, 23);
            this.extractButton.Text = "Extract...";
            this.extractButton.Click += new System.EventHandler(this.extractButton_Click);
            // 
            // listButton
            // 
            this.listButton.Location = new System.Drawing.Point(396, 10);
            this.listButton.Name = "listButton";
            this.listButton.Size = new System.Drawing.Size(80, 23);
            this.listButton.Text = "List...";
            this.listButton.Click += new System.EventHandler(this.listButton_Click);
            // 
            // logBox
            // 
            this.logBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.logBox.HorizontalScrollbar = true;
            this.logBox.Location = new System.Drawing.Point(12, 42);
            this.logBox.Name = "logBox";
            this.logBox.Size = new System.Drawing.Size(464, 290);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(488, 344);
            this.Controls.Add(this.firstLabel);
            this.Controls.Add(this.firstFile);
            this.Controls.Add(this.lastLabel);
            this.Controls.Add(this.lastFile);
            this.Controls.Add(this.extractButton);
            this.Controls.Add(this.listButton);
            this.Controls.Add(this.logBox);
            this.Name = "MainForm";
            this.Text = "PSARC_GUI";
            ((System.ComponentModel.ISupportInitialize)(this.firstFile)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lastFile)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label firstLabel;
        private System.Windows.Forms.NumericUpDown firstFile;
        private System.Windows.Forms.Label lastLabel;
        private System.Windows.Forms.NumericUpDown lastFile;
        private System.Windows.Forms.Button extractButton;
        private System.Windows.Forms.Button listButton;
        private System.Windows.Forms.ListBox logBox;
    }
}
