using RenvaVio.ResourceModel.Strings;

namespace RenvaVio.ToolStripExtraModel
{
    partial class ToolStripExtra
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToolStripExtra));
            this.binaryFileButton = new RenvaVio.ToolStripExtraModel.ButtonExtra();
            this.aboutButton = new RenvaVio.ToolStripExtraModel.ButtonExtra();
            this.eraseButton = new RenvaVio.ToolStripExtraModel.ButtonExtra();
            this.exitButton = new RenvaVio.ToolStripExtraModel.ButtonExtra();
            this.programButton = new RenvaVio.ToolStripExtraModel.ButtonExtra();
            this.searchButton = new RenvaVio.ToolStripExtraModel.ButtonExtra();
            this.eraseProgramButton = new RenvaVio.ToolStripExtraModel.ButtonExtra();
            this.binaryDownloadButton = new RenvaVio.ToolStripExtraModel.ButtonExtra();
            this.syncTimeButton = new RenvaVio.ToolStripExtraModel.ButtonExtra();
            this.bluetoothButton = new RenvaVio.ToolStripExtraModel.ButtonExtra();
            this.SuspendLayout();
            // 
            // binaryFileButton
            // 
            this.binaryFileButton.FlatAppearance.BorderSize = 0;
            this.binaryFileButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.binaryFileButton.Image = ((System.Drawing.Image)(resources.GetObject("binaryFileButton.Image")));
            this.binaryFileButton.Location = new System.Drawing.Point(203, 3);
            this.binaryFileButton.Name = "binaryFileButton";
            this.binaryFileButton.Responsive = false;
            this.binaryFileButton.Size = new System.Drawing.Size(34, 34);
            this.binaryFileButton.TabIndex = 5;
            this.binaryFileButton.UseVisualStyleBackColor = true;
            // 
            // aboutButton
            // 
            this.aboutButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.aboutButton.FlatAppearance.BorderSize = 0;
            this.aboutButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.aboutButton.Image = ((System.Drawing.Image)(resources.GetObject("aboutButton.Image")));
            this.aboutButton.Location = new System.Drawing.Point(397, 3);
            this.aboutButton.Name = "aboutButton";
            this.aboutButton.Responsive = false;
            this.aboutButton.Size = new System.Drawing.Size(34, 34);
            this.aboutButton.TabIndex = 4;
            this.aboutButton.UseVisualStyleBackColor = true;
            // 
            // eraseButton
            // 
            this.eraseButton.FlatAppearance.BorderSize = 0;
            this.eraseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.eraseButton.Image = ((System.Drawing.Image)(resources.GetObject("eraseButton.Image")));
            this.eraseButton.Location = new System.Drawing.Point(43, 3);
            this.eraseButton.Name = "eraseButton";
            this.eraseButton.Responsive = false;
            this.eraseButton.Size = new System.Drawing.Size(34, 34);
            this.eraseButton.TabIndex = 3;
            this.eraseButton.UseVisualStyleBackColor = true;
            // 
            // exitButton
            // 
            this.exitButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.exitButton.FlatAppearance.BorderSize = 0;
            this.exitButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.exitButton.Image = ((System.Drawing.Image)(resources.GetObject("exitButton.Image")));
            this.exitButton.Location = new System.Drawing.Point(437, 3);
            this.exitButton.Name = "exitButton";
            this.exitButton.Responsive = false;
            this.exitButton.Size = new System.Drawing.Size(34, 34);
            this.exitButton.TabIndex = 2;
            this.exitButton.UseVisualStyleBackColor = true;
            // 
            // programButton
            // 
            this.programButton.FlatAppearance.BorderSize = 0;
            this.programButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.programButton.Image = ((System.Drawing.Image)(resources.GetObject("programButton.Image")));
            this.programButton.Location = new System.Drawing.Point(83, 3);
            this.programButton.Name = "programButton";
            this.programButton.Responsive = false;
            this.programButton.Size = new System.Drawing.Size(34, 34);
            this.programButton.TabIndex = 1;
            this.programButton.UseVisualStyleBackColor = true;
            // 
            // searchButton
            // 
            this.searchButton.FlatAppearance.BorderSize = 0;
            this.searchButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.searchButton.Image = ((System.Drawing.Image)(resources.GetObject("searchButton.Image")));
            this.searchButton.Location = new System.Drawing.Point(3, 3);
            this.searchButton.Name = "searchButton";
            this.searchButton.Responsive = false;
            this.searchButton.Size = new System.Drawing.Size(34, 34);
            this.searchButton.TabIndex = 0;
            this.searchButton.UseVisualStyleBackColor = true;
            // 
            // eraseProgramButton
            // 
            this.eraseProgramButton.FlatAppearance.BorderSize = 0;
            this.eraseProgramButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.eraseProgramButton.Image = ((System.Drawing.Image)(resources.GetObject("eraseProgramButton.Image")));
            this.eraseProgramButton.Location = new System.Drawing.Point(123, 3);
            this.eraseProgramButton.Name = "eraseProgramButton";
            this.eraseProgramButton.Responsive = false;
            this.eraseProgramButton.Size = new System.Drawing.Size(34, 34);
            this.eraseProgramButton.TabIndex = 6;
            this.eraseProgramButton.UseVisualStyleBackColor = true;
            // 
            // binaryDownloadButton
            // 
            this.binaryDownloadButton.FlatAppearance.BorderSize = 0;
            this.binaryDownloadButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.binaryDownloadButton.Image = ((System.Drawing.Image)(resources.GetObject("binaryDownloadButton.Image")));
            this.binaryDownloadButton.Location = new System.Drawing.Point(243, 3);
            this.binaryDownloadButton.Name = "binaryDownloadButton";
            this.binaryDownloadButton.Responsive = false;
            this.binaryDownloadButton.Size = new System.Drawing.Size(34, 34);
            this.binaryDownloadButton.TabIndex = 7;
            this.binaryDownloadButton.UseVisualStyleBackColor = true;
            // 
            // syncTimeButton
            // 
            this.syncTimeButton.FlatAppearance.BorderSize = 0;
            this.syncTimeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.syncTimeButton.Image = ((System.Drawing.Image)(resources.GetObject("syncTimeButton.Image")));
            this.syncTimeButton.Location = new System.Drawing.Point(163, 3);
            this.syncTimeButton.Name = "syncTimeButton";
            this.syncTimeButton.Responsive = false;
            this.syncTimeButton.Size = new System.Drawing.Size(34, 34);
            this.syncTimeButton.TabIndex = 8;
            this.syncTimeButton.UseVisualStyleBackColor = true;
            // 
            // bluetoothButton
            // 
            this.bluetoothButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bluetoothButton.FlatAppearance.BorderSize = 0;
            this.bluetoothButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bluetoothButton.Image = ((System.Drawing.Image)(resources.GetObject("bluetoothButton.Image")));
            this.bluetoothButton.Location = new System.Drawing.Point(357, 3);
            this.bluetoothButton.Name = "bluetoothButton";
            this.bluetoothButton.Responsive = false;
            this.bluetoothButton.Size = new System.Drawing.Size(34, 34);
            this.bluetoothButton.TabIndex = 9;
            this.bluetoothButton.UseVisualStyleBackColor = true;
            // 
            // ToolStripExtra
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.bluetoothButton);
            this.Controls.Add(this.syncTimeButton);
            this.Controls.Add(this.binaryDownloadButton);
            this.Controls.Add(this.eraseProgramButton);
            this.Controls.Add(this.binaryFileButton);
            this.Controls.Add(this.aboutButton);
            this.Controls.Add(this.eraseButton);
            this.Controls.Add(this.exitButton);
            this.Controls.Add(this.programButton);
            this.Controls.Add(this.searchButton);
            this.Name = "ToolStripExtra";
            this.Size = new System.Drawing.Size(474, 40);
            this.ResumeLayout(false);

        }

        #endregion

        public ButtonExtra searchButton;
        public ButtonExtra programButton;
        public ButtonExtra exitButton;
        public ButtonExtra eraseButton;
        public ButtonExtra aboutButton;
        public ButtonExtra binaryFileButton;
        public ButtonExtra eraseProgramButton;
        public ButtonExtra binaryDownloadButton;
        public ButtonExtra syncTimeButton;
        public ButtonExtra bluetoothButton;
    }
}
