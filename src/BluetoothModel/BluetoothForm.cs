/*
 * Shows a small dialog that reports a device's Bluetooth mode and offers one button to switch it.
 * Setting SerialNumber titles the group box, and setting CurrentMode rewrites the status label and
 * the button text. The form changes nothing itself: its two buttons only close it with OK or
 * Cancel, and the caller acts on that result.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using RenvaVio.ResourceModel;
using Strings = RenvaVio.ResourceModel.Strings;
using RenvaVio.NorvebexModel;

namespace RenvaVio.BluetoothModel
{
    public class BluetoothForm : Form
    {
        // Private attributes
        private Norvebex.EBluetoothMode currentMode;
        private string serialNumber = string.Empty;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox;
        private System.Windows.Forms.Label currentModeLabel;
        private System.Windows.Forms.Button changeModeButton;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.Label tokenLabel;

        public BluetoothForm()
        {
            InitializeComponent();
            this.Text = Strings.SRGeneral.Bluetooth;

            // Assigning through the property fills both labels with their localized texts before
            // tokenLabel is placed below.
            CurrentMode = Norvebex.EBluetoothMode.EBM_UNKNOWN;

            // Puts tokenLabel right after the auto-sized currentModeLabel. This runs only once,
            // and that holds because every mode writes the same text to currentModeLabel, so its
            // width does not change.
            tokenLabel.Location = new Point(currentModeLabel.Location.X + currentModeLabel.Width, tokenLabel.Location.Y);
        }

        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
            set
            {
                serialNumber = value;

                // Set group-box text
                groupBox.Text = Strings.SRGeneral_Strings.NorvebexSerialNumber(serialNumber);
            }
        }

        // Public attributes
        public Norvebex.EBluetoothMode CurrentMode
        {
            get
            {
                return currentMode;
            }
            set
            {
                // EBM_UNKNOWN and EBM_DISABLED both offer Enable, while EBM_ENABLED offers
                // Disable. EBM_MIN equals EBM_UNKNOWN, so it lands in the first case, and any
                // other value leaves the field and the labels unchanged.
                switch (value)
                {
                    case Norvebex.EBluetoothMode.EBM_UNKNOWN:
                        currentMode = value;
                        currentModeLabel.Text = Strings.SRGeneral.BluetoothIsCurrently;
                        tokenLabel.Text = Strings.SRGeneral.Unknown;
                        changeModeButton.Text = Strings.SRGeneral.Enable;
                        break;

                    case Norvebex.EBluetoothMode.EBM_DISABLED:
                        currentMode = value;
                        currentModeLabel.Text = Strings.SRGeneral.BluetoothIsCurrently;
                        tokenLabel.Text = Strings.SRGeneral.Disabled;
                        changeModeButton.Text = Strings.SRGeneral.Enable;
                        break;

                    case Norvebex.EBluetoothMode.EBM_ENABLED:
                        currentMode = value;
                        currentModeLabel.Text = Strings.SRGeneral.BluetoothIsCurrently;
                        tokenLabel.Text = Strings.SRGeneral.Enabled;
                        changeModeButton.Text = Strings.SRGeneral.Disable;
                        break;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.groupBox = new System.Windows.Forms.GroupBox();
            this.tokenLabel = new System.Windows.Forms.Label();
            this.changeModeButton = new System.Windows.Forms.Button();
            this.currentModeLabel = new System.Windows.Forms.Label();
            this.closeButton = new System.Windows.Forms.Button();
            this.groupBox.SuspendLayout();
            this.SuspendLayout();
            this.groupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.groupBox.Controls.Add(this.tokenLabel);
            this.groupBox.Controls.Add(this.changeModeButton);
            this.groupBox.Controls.Add(this.currentModeLabel);
            this.groupBox.Location = new System.Drawing.Point(12, 12);
            this.groupBox.Name = "groupBox";
            this.groupBox.Size = new System.Drawing.Size(506, 49);
            this.groupBox.TabIndex = 0;
            this.groupBox.TabStop = false;
            this.groupBox.Text = "Bluetooth";
            this.currentModeLabel.AutoSize = true;
            this.currentModeLabel.Location = new System.Drawing.Point(6, 24);
            this.currentModeLabel.Name = "currentModeLabel";
            this.currentModeLabel.Size = new System.Drawing.Size(35, 13);
            this.currentModeLabel.TabIndex = 0;
            this.currentModeLabel.Text = "label1";
            this.changeModeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.changeModeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.changeModeButton.Location = new System.Drawing.Point(425, 19);
            this.changeModeButton.Name = "changeModeButton";
            this.changeModeButton.Size = new System.Drawing.Size(75, 23);
            this.changeModeButton.TabIndex = 1;
            this.changeModeButton.Text = "OK";
            this.changeModeButton.UseVisualStyleBackColor = true;
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(443, 73);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 1;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.tokenLabel.AutoSize = true;
            this.tokenLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tokenLabel.Location = new System.Drawing.Point(47, 24);
            this.tokenLabel.Name = "tokenLabel";
            this.tokenLabel.Size = new System.Drawing.Size(41, 13);
            this.tokenLabel.TabIndex = 2;
            this.tokenLabel.Text = "label1";
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(530, 108);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.groupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "BluetoothForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "BluetoothForm";
            this.groupBox.ResumeLayout(false);
            this.groupBox.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
