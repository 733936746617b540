namespace RenvaVio.ResourceModel.Strings
{
    /// <summary>
    /// Single words and names shown in the device list and the Bluetooth dialog.
    /// </summary>
    public static class SRGeneral
    {
        public const string BlankDevice = "Blank device (SAM-BA boot)";
        public const string NorvebexDevice = "Norvebex device";
        public const string Bluetooth = "Bluetooth";
        public const string BluetoothIsCurrently = "Bluetooth is currently";
        public const string Enable = "Enable";
        public const string Disable = "Disable";
        public const string Enabled = "Enabled";
        public const string Disabled = "Disabled";
        public const string Unknown = "Unknown";
    }
}
