/*
 * Builds a fixed-size About dialog that shows Application.ProductName in its title and bold label,
 * and VersionClass.Version below; OK or Enter closes it with DialogResult.OK.
 */
using System.Windows.Forms;
using RenvaVio.VersionModel;

namespace RenvaVio.AboutModel
{
    /// <summary>
    /// Shows the product name and version; closed with OK.
    /// </summary>
    public class AboutForm : Form
    {
        private System.Windows.Forms.Label productLabel;
        private System.Windows.Forms.Label versionLabel;
        private System.Windows.Forms.Button okButton;

        public AboutForm()
        {
            // Creates the labels, so it must run before their texts are set.
            InitializeComponent();
            this.Text = "About " + Application.ProductName;
            productLabel.Text = Application.ProductName;
            versionLabel.Text = "Version " + VersionClass.Version;
        }

        private void InitializeComponent()
        {
            this.productLabel = new System.Windows.Forms.Label();
            this.versionLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.productLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.productLabel.Location = new System.Drawing.Point(12, 12);
            this.productLabel.Name = "productLabel";
            this.productLabel.Size = new System.Drawing.Size(276, 24);
            this.productLabel.TabIndex = 0;
            this.versionLabel.Location = new System.Drawing.Point(12, 44);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(276, 20);
            this.versionLabel.TabIndex = 1;
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(213, 76);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(300, 111);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.productLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
