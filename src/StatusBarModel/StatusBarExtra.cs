/*
 * Packs a status text, a ProgressBarExtra and a cancel button into one strip whose progress
 * properties pass range and value straight through to the progress bar. Callers show or hide the
 * progress bar and cancel button together or apart by flag, which never touches the label, and
 * learn of a cancel click through CancelClick.
 */
using System;
using System.Windows.Forms;

namespace RenvaVio.StatusBarModel
{
    /// <summary>
    /// Status bar at the bottom of the main form: a status text, a ProgressBarExtra and a cancel
    /// button. The progress bar and the cancel button are shown and hidden as EStatusDisplayItem
    /// flags.
    /// </summary>
    public class StatusBarExtra : UserControl
    {
        /// <summary>
        /// Values are bits, so they combine: E_SDI_PROGRESS_BAR | E_SDI_CANCEL_BUTTON (3) acts on
        /// both, and E_SDI_NONE acts on neither.
        /// </summary>
        [Flags]
        public enum EStatusDisplayItem
        {
            E_SDI_NONE = 0,
            E_SDI_PROGRESS_BAR = 0x1,
            E_SDI_CANCEL_BUTTON = 0x2
        }

        public event EventHandler CancelClick;

        private System.Windows.Forms.Label label;
        private ProgressBarExtra progressBar;
        private System.Windows.Forms.Button cancelButton;

        #region constructor(s)
        public StatusBarExtra()
        {
            InitializeComponent();
        }
        #endregion

        #region public properties
        public string LabelText
        {
            get { return label.Text; }
            set { label.Text = value; }
        }

        public int ProgressMin
        {
            get { return progressBar.Minimum; }
            set { progressBar.Minimum = value; }
        }

        public int ProgressMax
        {
            get { return progressBar.Maximum; }
            set { progressBar.Maximum = value; }
        }

        public int ProgressValue
        {
            get { return progressBar.Value; }
            set { progressBar.Value = value; }
        }
        #endregion

        #region public functions
        public void ShowStatusItems(EStatusDisplayItem items)
        {
            SetStatusItemsVisible(items, true);
        }

        public void HideStatusItems(EStatusDisplayItem items)
        {
            SetStatusItemsVisible(items, false);
        }
        #endregion

        #region private functions
        private void SetStatusItemsVisible(EStatusDisplayItem items, bool visible)
        {
            // Each bit is tested on its own, so items not in the flags keep their current
            // visibility.
            if ((items & EStatusDisplayItem.E_SDI_PROGRESS_BAR) != 0)
            {
                progressBar.Visible = visible;
            }
            if ((items & EStatusDisplayItem.E_SDI_CANCEL_BUTTON) != 0)
            {
                cancelButton.Visible = visible;
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            if (CancelClick != null)
            {
                CancelClick(this, e);
            }
        }

        /// <summary>
        /// The progress bar is anchored left and right, so it takes any change in width while the
        /// label keeps 300 pixels and the cancel button stays at the right edge.
        /// </summary>
        private void InitializeComponent()
        {
            this.label = new System.Windows.Forms.Label();
            this.progressBar = new RenvaVio.StatusBarModel.ProgressBarExtra();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.label.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.label.Location = new System.Drawing.Point(6, 0);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(300, 29);
            this.label.TabIndex = 0;
            this.label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(310, 0);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(264, 29);
            this.progressBar.TabIndex = 1;
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.Location = new System.Drawing.Point(578, 3);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.label);
            this.Name = "StatusBarExtra";
            this.Size = new System.Drawing.Size(659, 29);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
