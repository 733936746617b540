namespace RenvaVio.ResourceModel.Strings
{
    /// <summary>
    /// Button texts of the message box.
    /// </summary>
    public static class SRMessageBoxExtra_Strings
    {
        public const string Ok = "OK";
        public const string Cancel = "Cancel";
        public const string Yes = "Yes";
        public const string No = "No";
    }
}
