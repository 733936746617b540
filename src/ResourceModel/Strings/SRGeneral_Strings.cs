/*
 * Gathers user-facing English texts as const fields, so each use is copied into the calling code
 * at compile time and a change takes effect only when those callers are rebuilt. Captions and
 * texts come in pairs that share a prefix, and one method puts a serial number into a device name.
 */
namespace RenvaVio.ResourceModel.Strings
{
    /// <summary>
    /// Status texts, file dialog texts and message box captions and texts of the main form.
    /// </summary>
    public static class SRGeneral_Strings
    {
        public const string Idle = "Ready";
        public const string Searching = "Searching for devices...";
        public const string Erasing = "Erasing device...";
        public const string Programming = "Programming device...";
        public const string SetTime = "Setting the device clock...";

        /// <summary>
        /// Display text and pattern alternate, separated by "|": "Binary files (*.bin)" matches
        /// *.bin and "All files (*.*)" matches every file.
        /// </summary>
        public const string BinaryFilter = "Binary files (*.bin)|*.bin|All files (*.*)|*.*";
        public const string BinaryTitle = "Select the firmware file";

        public const string ClosingApplicationCaption = "Exit";
        public const string ClosingApplicationText = "Do you want to close the application?";
        public const string NoDevicesCaption = "Search";
        public const string NoDevicesText = "No devices were found. Check that the device is connected and try again.";
        public const string SearchCancelledCaption = "Search";
        public const string SearchCancelledText = "The search was cancelled.";
        public const string AppRestartCaption = "Programming complete";
        public const string AppRestartText = "The device was programmed. The application will now restart and search for it.";
        public const string RestartAppCaption = "Programming failed";
        public const string RestartAppText = "The device could not be programmed. Disconnect and reconnect it, restart the application and try again.";
        public const string SyncTimeOkCaption = "Set clock";
        public const string SyncTimeOkText = "The device clock was set to the computer's date and time.";
        public const string SyncTimeFailCaption = "Set clock";
        public const string SyncTimeFailText = "The device clock could not be set.";

        public static string NorvebexSerialNumber(string serialNumber)
        {
            // With "A1234" this gives "Norvebex device, serial number A1234"; a null serial number
            // is formatted as empty text.
            return string.Format("Norvebex device, serial number {0}", serialNumber);
        }
    }
}
