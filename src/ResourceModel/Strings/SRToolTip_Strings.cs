/*
 * Holds, for each of ten toolbar buttons, three const texts named by the button plus Header, Text
 * and Footer, so a new button needs all three with a matching prefix. Most footers state what the
 * button needs; the rest add a side note.
 */
namespace RenvaVio.ResourceModel.Strings
{
    /// <summary>
    /// Header, text and footer of the tooltip of each toolbar button.
    /// </summary>
    public static class SRToolTip_Strings
    {
        public const string SearchButtonHeader = "Search";
        public const string SearchButtonText = "Searches the serial ports for a connected device.";
        public const string SearchButtonFooter = "Lists the device as blank or programmed";

        public const string EraseButtonHeader = "Erase";
        /// <summary>
        /// The \n escape splits the tooltip body into two lines; ProgramButtonText does the same.
        /// </summary>
        public const string EraseButtonText = "Reboots the selected device into its boot program,\nwhich erases its firmware.";
        public const string EraseButtonFooter = "Needs a programmed device";

        public const string ProgramButtonHeader = "Program";
        public const string ProgramButtonText = "Programs the chosen firmware file into the selected blank device.\nA programmed device is first rebooted into its boot program.";
        public const string ProgramButtonFooter = "Needs a firmware file";

        /// <summary>
        /// Combines the Erase and Program texts, and its footer joins both of their requirements.
        /// </summary>
        public const string EraseProgramButtonHeader = "Erase and program";
        public const string EraseProgramButtonText = "Erases the selected device, then programs the chosen firmware file.";
        public const string EraseProgramButtonFooter = "Needs a programmed device and a firmware file";

        public const string SetClockButtonHeader = "Set clock";
        public const string SetClockButtonText = "Sets the device clock to the computer's date and time.";
        public const string SetClockButtonFooter = "Needs a programmed device";

        public const string BinaryFileButtonHeader = "Firmware file";
        public const string BinaryFileButtonText = "Chooses the firmware file to program.";
        public const string BinaryFileButtonFooter = "The choice is remembered";

        public const string BinaryDownloadButtonHeader = "Download firmware";
        public const string BinaryDownloadButtonText = "Downloads the latest firmware file.";
        public const string BinaryDownloadButtonFooter = "Not available";

        public const string BluetoothButtonHeader = "Bluetooth";
        public const string BluetoothButtonText = "Shows the Bluetooth state of the selected device.";
        public const string BluetoothButtonFooter = "Needs a programmed device";

        public const string AboutButtonHeader = "About";
        public const string AboutButtonText = "Shows the product name and version.";
        /// <summary>
        /// The product name is fixed text here, unlike the About dialog, which reads
        /// Application.ProductName, so renaming the product needs this changed by hand.
        /// </summary>
        public const string AboutButtonFooter = "RenvaVio";

        public const string ExitButtonHeader = "Exit";
        public const string ExitButtonText = "Closes the application.";
        public const string ExitButtonFooter = "Asks before closing";
    }
}
