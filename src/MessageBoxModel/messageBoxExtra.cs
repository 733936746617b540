using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RenvaVio.ResourceModel;
using RenvaVio.ResourceModel.Strings;

namespace RenvaVio.MessageBoxModel
{
    /// <summary>
    /// A Form used in place of MessageBox, with an optional checkbox row under the buttons. Build
    /// it with one of the parameterised constructors and call ShowDialog to get back both the
    /// button result and the checkbox state.
    /// </summary>
    public class MessageBoxExtra : Form
    {
        /// <summary>
        /// The option to add a checkbox was not built into the standard MessageBox
        /// </summary>
        bool checkboxOptionIsHidden;

        /// <summary>
        /// Constructor
        /// </summary>
        public MessageBoxExtra()
        {
            InitializeComponent();

            // Load the application icon
            System.Drawing.Icon icon = Resources.GetIcon(Resources.IconFolder + "ApplicationIcon.ico");
            // When no icon comes back, the form keeps its default icon.
            if (icon != null)
                Icon = icon;

            // Set the form's font from the system
            textLabel.Font = System.Drawing.SystemFonts.MessageBoxFont;
            // The splitter is fixed and one pixel wide, so the user cannot drag it and only the
            // checkbox hide and show code below changes the panel sizes.
            splitContainer.IsSplitterFixed = true;
            splitContainer.SplitterWidth = 1;

            // The designer layout includes the checkbox row. It is removed here so every dialog
            // starts without it. Because checkboxOptionIsHidden starts false, this first call
            // always takes effect.
            HideCheckboxOption();
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="text">The string that contains text to be displayed within the MessageBoxExtra.</param>
        /// <param name="caption">The title of the form.</param>
        /// <param name="buttons">Allows for accept or decline options being presented.</param>
        /// <param name="icon">Allows for options of icons to be shows.</param>
        public MessageBoxExtra(
            string text,
            string caption,
            MessageBoxButtons buttons,
            MessageBoxIcon icon
            ) : this()
        {
            // None, or any value GetSystemIcon does not map, gives a null image and an empty icon
            // box.
            iconPictureBox.Image = GetSystemIcon(icon);
            Text = caption;
            textLabel.Text = text;
            PrepareButtons(buttons);
        }

        /// <summary>
        /// Constructor overload
        /// </summary>
        /// <param name="text">The string that contains text to be displayed within the MessageBoxExtra.</param>
        /// <param name="caption">The title of the form.</param>
        /// <param name="buttons">Allows for accept or decline options being presented.</param>
        /// <param name="icon">Allows for options of icons to be shown.</param>
        /// <param name="showCheckboxOption">Indicates whether the checkbox should be presented.</param>
        /// <param name="checkboxOptionText">Text displayed next to the checkbox.</param>
        /// <param name="checkboxChecked">Checkbox should be checked or not checked toi start with.</param>
        public MessageBoxExtra(string text,
            string caption,
            MessageBoxButtons buttons,
            MessageBoxIcon icon,
            bool showCheckboxOption,
            string checkboxOptionText,
            bool checkboxChecked
            ) : this( text, caption, buttons, icon )
        {
            // This runs after the chained constructor has already hidden the checkbox, so showing
            // it undoes exactly one hide. When showCheckboxOption is false, checkboxOptionText and
            // checkboxChecked are ignored.
            if (showCheckboxOption)
            {
                ShowCheckboxOption();
                checkBox.Text = checkboxOptionText;
                checkBox.Checked = checkboxChecked;
            }
        }

        /// <summary>
        /// Overloaded ShowDialog() method. This returns an DialogResultExtra class.
        /// </summary>
        public new DialogResultExtra ShowDialog()
        {
            // This hides Form.ShowDialog rather than overriding it, so a caller holding a plain
            // Form reference gets only a DialogResult. Arguments are evaluated left to right, so
            // the checkbox is read after the modal loop ends. A dialog closed this way is hidden,
            // not disposed, so its controls can still be read.
            return new DialogResultExtra(
                base.ShowDialog(),
                CheckboxOptionIsChecked
                );
        }

        /// <summary>
        /// Prepares the labels and buttons based on the enum selected in the MessageBoxButtons
        /// </summary>
        /// <param name="buttons">The indictator what buttons to show</param>
        void PrepareButtons(MessageBoxButtons buttons)
        {
            // The designer places Accept, Decline and Cancel left to right at x 177, 258 and 339.
            // Visible buttons are moved right so they stay flush with the right edge when others
            // are hidden. Any other MessageBoxButtons value keeps the designer text and layout.
            switch (buttons)
            {
                case MessageBoxButtons.OK:                  // OK

                    acceptButton.Text = SRMessageBoxExtra_Strings.Ok;
                    acceptButton.DialogResult = DialogResult.OK;
                    // With a single button, it takes the rightmost slot.
                    acceptButton.Location = cancelButton.Location;
                    declineButton.Visible = false;
                    cancelButton.Visible = false;
                    break;

                case MessageBoxButtons.OKCancel:            // OK, Cancel

                    acceptButton.Text = SRMessageBoxExtra_Strings.Ok;
                    acceptButton.DialogResult = DialogResult.OK;
                    // With two buttons, OK takes the middle slot next to Cancel.
                    acceptButton.Location = declineButton.Location;
                    declineButton.Visible = false;
                    cancelButton.Text = SRMessageBoxExtra_Strings.Cancel;
                    cancelButton.DialogResult = DialogResult.Cancel;
                    break;

                case MessageBoxButtons.YesNo:               // Yes, No

                    acceptButton.Text = SRMessageBoxExtra_Strings.Yes;
                    acceptButton.DialogResult = DialogResult.Yes;
                    // This must read declineButton's location before the next lines move it;
                    // otherwise Yes would land on the Cancel slot.
                    acceptButton.Location = declineButton.Location;
                    // Decline has no Click handler. Clicking a button whose DialogResult is set
                    // closes the modal form with that value.
                    declineButton.Text = SRMessageBoxExtra_Strings.No;
                    declineButton.DialogResult = DialogResult.No;
                    declineButton.Location = cancelButton.Location;
                    cancelButton.Visible = false;
                    break;

                case MessageBoxButtons.YesNoCancel:         // Yes, No, Cancel

                    acceptButton.Text = SRMessageBoxExtra_Strings.Yes;
                    acceptButton.DialogResult = DialogResult.Yes;
                    declineButton.Text = SRMessageBoxExtra_Strings.No;
                    declineButton.DialogResult = DialogResult.No;
                    cancelButton.Text = SRMessageBoxExtra_Strings.Cancel;
                    cancelButton.DialogResult = DialogResult.Cancel;
                    break;
            }
        }

        /// <summary>
        /// Hides the checkbox in the MessageBoxExtra and sets the amount of space the checkbox would take.
        /// </summary>
        void HideCheckboxOption()
        {
            //Only hide checkbox and some space if checkbox is not hidden.
            if(!checkboxOptionIsHidden)
            {
                // The splitter moves down 18 pixels and the form shrinks by the same amount,
                // cutting off the checkbox row at the bottom. With the designer sizes, the
                // splitter goes from 117 to 135 and the client height from 189 to 171. The 18 must
                // match ShowCheckboxOption.
                splitContainer.SplitterDistance += 18;
                ClientSize = new Size(ClientSize.Width, ClientSize.Height - 18);
                checkBox.Visible = false;
                checkboxOptionIsHidden = true;
            }
        }

        /// <summary>
        /// Shows the checkbox in the MessageBoxExtra and sets the amount of space needed for the checkbox to show.
        /// </summary>
        void ShowCheckboxOption()
        {
            //Only show checkbox and some space if checkbox is hidden.
            if (checkboxOptionIsHidden)
            {
                // This reverses HideCheckboxOption exactly. The flag stops either method from
                // being applied twice, so repeated calls cannot drift the layout.
                splitContainer.SplitterDistance -= 18;
                ClientSize = new Size(ClientSize.Width, ClientSize.Height + 18);
                checkBox.Visible = true;
                checkboxOptionIsHidden = false;
            }
        }

        /// <summary>
        /// Returns the truth statement of whether checkbox is checked
        /// </summary>
        public bool CheckboxOptionIsChecked
        {
            get
            {
                return checkBox.Checked;
            }
        }

        /// <summary>
        /// Looks at what icon enum passed in and returns the appropriate image
        /// </summary>
        /// <param name="iconEnum">Indicator of what icon to return</param>
        /// <returns></returns>
        static Image GetSystemIcon(MessageBoxIcon iconEnum)
        {
            System.Drawing.Icon iconOut = null;

            if (iconEnum == MessageBoxIcon.Stop)
                iconEnum = MessageBoxIcon.Hand;
            if (iconEnum == MessageBoxIcon.Hand)
                iconEnum = MessageBoxIcon.Hand;
            if (iconEnum == MessageBoxIcon.Information)
                iconEnum = MessageBoxIcon.Asterisk;
            if (iconEnum == MessageBoxIcon.Warning)
                iconEnum = MessageBoxIcon.Exclamation;

            // The four MessageBox icon groups map to stock system icons. None and any unlisted
            // value leave iconOut null.
            switch (iconEnum)
            {
                case MessageBoxIcon.Hand:           // Error icon
                    iconOut = SystemIcons.Error;
                    break;

                case MessageBoxIcon.Asterisk:       // Information icon
                    iconOut = SystemIcons.Information;
                    break;

                case MessageBoxIcon.Question:       // Question mark icon
                    iconOut = SystemIcons.Question;
                    break;

                case MessageBoxIcon.Exclamation:    // Warning icon
                    iconOut = SystemIcons.Warning;
                    break;
            }

            if (iconOut != null)
                return iconOut.ToBitmap();
            else
                return null;
        }

        /// <summary>
        /// Accept button clicked event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void acceptButton_Click(object sender, EventArgs e)
        {
            // Setting the form's DialogResult ends the modal loop and closes the dialog with this
            // value.
            DialogResult = acceptButton.DialogResult;
        }

        /// <summary>
        /// Cancel button clicked event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void cancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = cancelButton.DialogResult;
        }

        /// <summary>
        /// Disposal event.
        /// </summary>
        /// <param name="disposing"></param>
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
        /// Initiliases all the controls on the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.iconPictureBox = new System.Windows.Forms.PictureBox();
            this.topPanel = new System.Windows.Forms.Panel();
            this.checkBox = new System.Windows.Forms.CheckBox();
            this.cancelButton = new System.Windows.Forms.Button();
            this.acceptButton = new System.Windows.Forms.Button();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.textLabel = new System.Windows.Forms.Label();
            this.declineButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).BeginInit();
            this.topPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // iconPictureBox
            // 
            this.iconPictureBox.Location = new System.Drawing.Point( 32, 32 );
            this.iconPictureBox.Name = "iconPictureBox";
            this.iconPictureBox.Size = new System.Drawing.Size( 32, 32 );
            this.iconPictureBox.TabIndex = 0;
            this.iconPictureBox.TabStop = false;
            // 
            // topPanel
            // 
            this.topPanel.BackColor = System.Drawing.SystemColors.Window;
            this.topPanel.Controls.Add( this.textLabel );
            this.topPanel.Controls.Add( this.iconPictureBox );
            this.topPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.topPanel.Location = new System.Drawing.Point( 0, 0 );
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size( 426, 117 );
            this.topPanel.TabIndex = 1;
            // 
            // checkBox
            // 
            this.checkBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBox.Location = new System.Drawing.Point( 10, 39 );
            this.checkBox.Name = "checkBox";
            this.checkBox.Size = new System.Drawing.Size( 413, 24 );
            this.checkBox.TabIndex = 2;
            this.checkBox.Text = "Do this for all..?";
            this.checkBox.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.Location = new System.Drawing.Point( 339, 14 );
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size( 75, 23 );
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler( this.cancelButton_Click );
            // 
            // acceptButton
            // 
            this.acceptButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.acceptButton.Location = new System.Drawing.Point( 177, 14 );
            this.acceptButton.Name = "acceptButton";
            this.acceptButton.Size = new System.Drawing.Size( 75, 23 );
            this.acceptButton.TabIndex = 4;
            this.acceptButton.Text = "Yes";
            this.acceptButton.UseVisualStyleBackColor = true;
            this.acceptButton.Click += new System.EventHandler( this.acceptButton_Click );
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point( 0, 0 );
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add( this.topPanel );
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add( this.declineButton );
            this.splitContainer.Panel2.Controls.Add( this.cancelButton );
            this.splitContainer.Panel2.Controls.Add( this.acceptButton );
            this.splitContainer.Panel2.Controls.Add( this.checkBox );
            this.splitContainer.Size = new System.Drawing.Size( 426, 189 );
            this.splitContainer.SplitterDistance = 117;
            this.splitContainer.TabIndex = 5;
            // 
            // textLabel
            // 
            this.textLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textLabel.Location = new System.Drawing.Point( 70, 9 );
            this.textLabel.Name = "textLabel";
            this.textLabel.Size = new System.Drawing.Size( 344, 80 );
            this.textLabel.TabIndex = 1;
            this.textLabel.Text = "Message text...";
            this.textLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // declineButton
            // 
            this.declineButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.declineButton.Location = new System.Drawing.Point( 258, 14 );
            this.declineButton.Name = "declineButton";
            this.declineButton.Size = new System.Drawing.Size( 75, 23 );
            this.declineButton.TabIndex = 5;
            this.declineButton.Text = "No";
            this.declineButton.UseVisualStyleBackColor = true;
            // 
            // MessageBoxExtra
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 426, 189 );
            this.Controls.Add( this.splitContainer );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageBoxExtra";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "MessageBoxExtra";
            ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).EndInit();
            this.topPanel.ResumeLayout( false );
            this.splitContainer.Panel1.ResumeLayout( false );
            this.splitContainer.Panel2.ResumeLayout( false );
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout( false );
            this.ResumeLayout( false );
        }

        private IContainer components;
        private PictureBox iconPictureBox;
        private Panel topPanel;
        private CheckBox checkBox;
        private Button cancelButton;
        private Button acceptButton;
        private SplitContainer splitContainer;
        private Label textLabel;
        private Button declineButton;

        #endregion

    }

    /// <summary>
    /// Class to record the details of what has been selected within the MessageBoxExtra form.
    /// </summary>
    public class DialogResultExtra
    {
        /// <summary>
        /// A default instance reports OK with the checkbox unchecked.
        /// </summary>
        DialogResult dialogResult = DialogResult.OK;
        bool checkBoxOptionChecked;

        /// <summary>
        /// Constructor without parameters.
        /// </summary>
        public DialogResultExtra() { }

        /// <summary>
        /// Constructor with optional passed in parameters.
        /// </summary>
        /// <param name="dialogResultIn"></param>
        /// <param name="checkBoxOptionCheckedIn"></param>
        public DialogResultExtra(
            DialogResult dialogResultIn,
            bool checkBoxOptionCheckedIn)
        {
            dialogResult = dialogResultIn;
            checkBoxOptionChecked = checkBoxOptionCheckedIn;
        }

        /// <summary>
        /// Returns the DialogResult of the form
        /// </summary>
        public DialogResult DialogResult
        {
            get
            {
                return dialogResult;
            }
        }

        /// <summary>
        /// Returns the truth of whether the checkbox was checked.
        /// </summary>
        public bool CheckBoxOptionChecked
        {
            get
            {
                return checkBoxOptionChecked;
            }
        }
    }
}
