namespace RenvaVio
{
    using RenvaVio.ToolStripExtraModel;
    using RenvaVio.StatusBarModel;
    using global::BrightIdeasSoftware;

    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private ToolStripExtra toolStripExtra;
        private BrightIdeasSoftware.TreeListView treeListView;
        private StatusBarExtra statusBar;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.treeListView = new BrightIdeasSoftware.TreeListView();
            this.statusBar = new RenvaVio.StatusBarModel.StatusBarExtra();
            this.toolStripExtra = new RenvaVio.ToolStripExtraModel.ToolStripExtra();
            ((System.ComponentModel.ISupportInitialize)(this.treeListView)).BeginInit();
            this.SuspendLayout();
            // 
            // treeListView
            // 
            this.treeListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeListView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.treeListView.Location = new System.Drawing.Point(0, 40);
            this.treeListView.Name = "treeListView";
            this.treeListView.OwnerDraw = true;
            this.treeListView.ShowGroups = false;
            this.treeListView.Size = new System.Drawing.Size(659, 27);
            this.treeListView.TabIndex = 1;
            this.treeListView.UseCompatibleStateImageBehavior = false;
            this.treeListView.View = System.Windows.Forms.View.Details;
            this.treeListView.VirtualMode = true;
            // 
            // statusBar
            // 
            this.statusBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.statusBar.LabelText = "Ready";
            this.statusBar.Location = new System.Drawing.Point(0, 73);
            this.statusBar.Name = "statusBar";
            this.statusBar.ProgressMax = 100;
            this.statusBar.ProgressMin = 0;
            this.statusBar.ProgressValue = 0;
            this.statusBar.Size = new System.Drawing.Size(659, 29);
            this.statusBar.TabIndex = 2;
            // 
            // toolStripExtra
            // 
            this.toolStripExtra.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.toolStripExtra.Location = new System.Drawing.Point(0, 0);
            this.toolStripExtra.Name = "toolStripExtra";
            this.toolStripExtra.Size = new System.Drawing.Size(659, 40);
            this.toolStripExtra.TabIndex = 0;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(659, 102);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.treeListView);
            this.Controls.Add(this.toolStripExtra);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Text = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.treeListView)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
