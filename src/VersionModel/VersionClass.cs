namespace RenvaVio.VersionModel
{
    /// <summary>
    /// Version parts are kept as const strings so the derived strings below are fixed at compile
    /// time.
    /// </summary>
    class VersionClass
    {
        //      PROJECT NUMBER
        public const string PROJECT_NUMBER = "214";

        //      CODE
        public const string CODE_NUMBER = "077";            //      Unique for this application

        //      MAJOR
        public const string MAJOR_NUMBER = "00";

        //      DEVELOPMENT
        public const string DEVELOPMENT_NUMBER = "03";

        //      VERSION
        public const string ASSEMBLY_VERSION_NUMBER = "214.077.00.03";

        //      DRAWING
        public const string DRAWING_NUMBER = PROJECT_NUMBER + CODE_NUMBER + "A";

        #region version number strings
        //  LONG_VERSION_NUMBER 
        public const string LONG_VERSION_NUMBER = CODE_NUMBER
            + "." + MAJOR_NUMBER
            + "." + DEVELOPMENT_NUMBER;

        //  SHORT_VERSION_NUMBER
        public const string SHORT_VERSION_NUMBER = CODE_NUMBER
            + "." + MAJOR_NUMBER;

        //  VERSION
        //          Don't change the calculations, it selects the version string at compile time so must reference the const values
        public static string Version
        {
            get
            {
                return PROJECT_NUMBER
                    + "."
                    + ((DEVELOPMENT_NUMBER == MAJOR_NUMBER) ? SHORT_VERSION_NUMBER : LONG_VERSION_NUMBER);
            }
        } 
        #endregion
    }
}
