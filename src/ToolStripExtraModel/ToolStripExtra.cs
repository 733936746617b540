/*
 * Gives each of the ten designer-created buttons a three-part tooltip of header, text and footer.
 * The strings come from the SRToolTip_Strings resources, and one shared ToolTipExtra draws them.
 * The constructor must run InitializeComponent first, since AddToolTips reads the button fields
 * that it creates.
 */
using System.Windows.Forms;

using RenvaVio.ToolTipModel;
using RenvaVio.ResourceModel.Strings;

namespace RenvaVio.ToolStripExtraModel
{
    public partial class ToolStripExtra : UserControl
    {
        //  create a tooltip object to use
        ToolTipExtra toolTip = new ToolTipExtra();

        #region constructor(s)
        public ToolStripExtra()
        {
            InitializeComponent();
            // ToolTipExtra.SetToolTip stores each control in a Hashtable with Add, so this must
            // run once per instance; a second call would throw on the duplicate keys.
            AddToolTips();
        }
        #endregion

        #region private functions

        /// <summary>
        /// Each call sets the plain tooltip text on the button, which makes the bubble appear. It
        /// also records the full item that the owner-drawn tooltip later measures and paints.
        /// </summary>
        private void AddToolTips()
        {
            toolTip.SetToolTip(this.searchButton, new ToolTipExtraItem(
                SRToolTip_Strings.SearchButtonHeader,
                SRToolTip_Strings.SearchButtonText,
                SRToolTip_Strings.SearchButtonFooter));

            toolTip.SetToolTip(this.eraseButton, new ToolTipExtraItem(
                SRToolTip_Strings.EraseButtonHeader,
                SRToolTip_Strings.EraseButtonText,
                SRToolTip_Strings.EraseButtonFooter));

            toolTip.SetToolTip(this.programButton, new ToolTipExtraItem(
                SRToolTip_Strings.ProgramButtonHeader,
                SRToolTip_Strings.ProgramButtonText,
                SRToolTip_Strings.ProgramButtonFooter));

            toolTip.SetToolTip(this.eraseProgramButton, new ToolTipExtraItem(
                SRToolTip_Strings.EraseProgramButtonHeader,
                SRToolTip_Strings.EraseProgramButtonText,
                SRToolTip_Strings.EraseProgramButtonFooter));

            // The sync-time button takes the SetClock strings; the resource names differ from the
            // field name.
            toolTip.SetToolTip(this.syncTimeButton, new ToolTipExtraItem(
                SRToolTip_Strings.SetClockButtonHeader,
                SRToolTip_Strings.SetClockButtonText,
                SRToolTip_Strings.SetClockButtonFooter));

            toolTip.SetToolTip(this.binaryFileButton, new ToolTipExtraItem(
                SRToolTip_Strings.BinaryFileButtonHeader,
                SRToolTip_Strings.BinaryFileButtonText,
                SRToolTip_Strings.BinaryFileButtonFooter));

            toolTip.SetToolTip(this.binaryDownloadButton, new ToolTipExtraItem(
               SRToolTip_Strings.BinaryDownloadButtonHeader,
               SRToolTip_Strings.BinaryDownloadButtonText,
               SRToolTip_Strings.BinaryDownloadButtonFooter));

            toolTip.SetToolTip(this.bluetoothButton, new ToolTipExtraItem(
               SRToolTip_Strings.BluetoothButtonHeader,
               SRToolTip_Strings.BluetoothButtonText,
               SRToolTip_Strings.BluetoothButtonFooter));

            toolTip.SetToolTip(this.aboutButton, new ToolTipExtraItem(
                SRToolTip_Strings.AboutButtonHeader,
                SRToolTip_Strings.AboutButtonText,
                SRToolTip_Strings.AboutButtonFooter));

            toolTip.SetToolTip(this.exitButton, new ToolTipExtraItem(
                SRToolTip_Strings.ExitButtonHeader,
                SRToolTip_Strings.ExitButtonText,
                SRToolTip_Strings.ExitButtonFooter));
        }
        #endregion
    }
}
