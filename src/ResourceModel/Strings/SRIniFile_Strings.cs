/*
 * Holds the warnings for a settings file whose version is invalid or newer, after which defaults
 * are used, and the caption and yes/no question shown when saving fails.
 */
namespace RenvaVio.ResourceModel.Strings
{
    /// <summary>
    /// Messages about the settings file.
    /// </summary>
    public static class SRIniFile_Strings
    {
        public const string ErrorBadIniVersion = "The settings file has no valid version. Default settings are used.";
        public const string ErrorLaterIniVersion = "The settings file was written by a later version of this application. Default settings are used.";
        public const string ErrorWritingIniCaption = "Settings";
        public const string ErrorWritingIniText = "The settings could not be saved. Close the application anyway?";
    }
}
