using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using RenvaVio.CommandLineModel;
using RenvaVio.IniFileModel;
using RenvaVio.ResourceModel;
using RenvaVio.ResourceModel.Strings;

namespace RenvaVio.IniFileModel
{
    /// <summary>
    /// Description of IniFile.
    /// </summary>
    public class IniFile
    {
        // Statics
        static string                   path;
        /// <summary>
        /// All state is static, so there is one settings document per process. Read sets
        /// initialised only after the file has loaded. While it is false, every read returns its
        /// default and Write saves nothing.
        /// </summary>
        static bool                     initialised                         = false;
        /// <summary>
        /// Every Write* call sets this, and only a successful Write clears it, so Write touches the
        /// disk only when something changed.
        /// </summary>
        static bool                     dirty                               = false;
        static System.Text.Encoding     encoding                            = System.Text.Encoding.UTF8;
        static System.Xml.XmlDocument   xmlDocument;

        /// <summary>
        /// This version is stamped into every file that loads. WRITE_VERSION is the newest file
        /// version this code accepts on reading.
        /// </summary>
        static int                      writeVersion                        = 1;
        static int                      readVersion;

        // Keywords
        private const string            EMPTY_STRING                        = "\"\"";

        public const int                BAD_VERSION                         = -1;
        public const int                WRITE_VERSION                       = 1;
        public const string             FILE_EXTENSION                      = ".xml";
        public const string             DEFAULT_DIR                         = "default";
        public const string             SECTION                             = "section";
        public const string             NAME                                = "name";
        public const string             ENTRY                               = "entry";
        public const string             DEFAULT                             = "default";
        public const string             LANGUAGE_DEFAULT                    = "en-GB";
        public const string             TRUE                                = "true";
        public const string             FALSE                               = "false";
        public const string             YES                                 = "yes";
        public const string             NO                                  = "no";

        public const string             THIS_FILE                           = "thisFile";
            public const string             VERSION                         = "version";
        public const string             STARTUP                             = "startup";
            public const string             LANGUAGE                        = "language";
        public const string             MAIN_FORM                           = "mainForm";
            public const string             WINDOW_POSITION                 = "windowPosition";
        public const string             OPTIONS                             = "options";
            public const string             BINARY_PATH                     = "binaryPath";
            public const string             READ_CONFIG_PATH                = "readConfigPath";
            public const string             DEBUG                           = "debug";

        /// <summary>
        /// Selects the subfolder the settings file lives in. Initialise replaces it from the "env"
        /// command-line parameter.
        /// </summary>
        static string environment = IniFile.DEFAULT_DIR;

        /// <summary>
        /// Constructor.
        /// </summary>
        public IniFile()
        {
        }

        public static int ReadVersion
        {
            get
            {
                return readVersion;
            }
        }

        public static string Environment
        {
            get
            {
                return environment;
            }
        }

        public static bool IsDirty
        {
            get
            {
                return dirty;
            }
        }

        //
        // Public Methods
        //

        // Initialises the ini file and reads it in to memory.
        // The only routine that throws an exception is the xml reader
        // which is captured and a dialog shows message stating this.
        public static void Initialise()
        {
            // Get the internal environment and see if it exists and write call this the external environment
            environment = CommandLine.GetParameter( CommandLine.PARAM_ENV );

            // If the environment name is null then set it to the default
            if ( environment == null )
                environment = DEFAULT_DIR;
            
            // The environment has to be set first, because Read builds the folder path from it.
            Read();
        }

        // Private methods used to Read and Write to the ini file in the program settings directory
        static void Read()
        {
            // Enter the company folder if it exists otherwise create it
            path = System.Environment.GetFolderPath(
                System.Environment.SpecialFolder.ApplicationData ) + "\\" + Application.CompanyName;
            // The path is built one folder at a time:
            // ApplicationData\company\product\environment\product.xml. If any folder cannot be
            // created, Read ends with a message and leaves initialised false.
            if ( ! Directory.Exists( path ) )
            {
                try
                {
                    Directory.CreateDirectory( path );
                }
                catch ( Exception ex )
                {
                    MainForm.Instance.ShowMessageBoxExtra( ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error );
                    return;
                }
            }

            // Enter the product folder if it exists otherwise create it
            path += "\\" + Application.ProductName;
            if ( ! Directory.Exists( path ) )
            {
                try
                {
                    Directory.CreateDirectory( path );
                }
                catch ( Exception ex )
                {
                    MainForm.Instance.ShowMessageBoxExtra( ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error );
                    return;
                }
            }

            // Enter the configuration folder if it exists otherwise create it
            path += "\\" + environment;
            if ( ! Directory.Exists( path ) )
            {
                try
                {
                    Directory.CreateDirectory( path );
                }
                catch ( Exception ex )
                {
                    MainForm.Instance.ShowMessageBoxExtra( ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error );
                    return;
                }
            }

            // Look for the file that has the name of the product and extension .xml and write this as a basic ini file if
            // it does not exist
            path = path + "\\" + Application.ProductName + FILE_EXTENSION;
            // A missing file is first created from the embedded default. If that fails, Read stops
            // without loading anything.
            if ( ! File.Exists( path ) )
                if ( ! WriteBasicIniFile() )
                    return;

            try
            {
                xmlDocument                                                 = new XmlDocument();
                using ( TextReader xmlTextReader                            = new StreamReader( path, encoding ) )
                {
                    // With XmlResolver null, the reader does not fetch DTDs or other external
                    // resources named in the file.
                    XmlTextReader xmlReader                                 = new XmlTextReader( xmlTextReader );
                    xmlReader.XmlResolver                                   = null;

                    // A parse error goes to the catch below and leaves initialised false.
                    xmlDocument.Load( xmlReader );

                    xmlReader.Close();
                }
            }
            catch ( Exception ex )
            {
                MainForm.Instance.ShowMessageBoxExtra( ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error );
                return;
            }

            // This must be set before ReadInt, because ReadString returns the default while
            // initialised is false.
            initialised                                                     = true;

            // Found the ini file, check version
            readVersion                                                     = ReadInt(
                THIS_FILE, VERSION, BAD_VERSION );
            // The current version is stamped before the checks, which marks the document dirty. If
            // the version is then rejected, initialised is cleared so Write never saves it. For
            // example, a file with version 2 is rejected as later than WRITE_VERSION 1 and stays
            // unchanged on disk.
            WriteInt( THIS_FILE, VERSION, writeVersion );

            // A missing or non-numeric version reads as BAD_VERSION.
            if ( readVersion == BAD_VERSION )
            {
                MainForm.Instance.ShowMessageBoxExtra( SRIniFile_Strings.ErrorBadIniVersion, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error );
                initialised                                                 = false;
                return;
            }
            else
            {
                if ( readVersion > WRITE_VERSION )
                {
                    MainForm.Instance.ShowMessageBoxExtra( SRIniFile_Strings.ErrorLaterIniVersion, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error );
                    initialised                                             = false;
                    return;
                }
            }
        }

        public static bool Write()
        {
            // Returns true when there is nothing to save, including when the file never loaded.
            if ( ! initialised )
                return true;

            if ( ! dirty )
                return true;

            // The old file is deleted before saving. On any failure the message is shown and dirty
            // stays true, so a later Write tries again.
            if ( File.Exists( path ) )
            {
                try
                {
                    File.Delete( path );
                }
                catch ( Exception ex )
                {
                    MainForm.Instance.ShowMessageBoxExtra( ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error );
                    return false;
                }
            }

            try
            {
                using ( TextWriter textWriter                   = new StreamWriter( path, false, encoding ) )
                {
                    xmlDocument.Save( textWriter );
                }
            }
            catch ( Exception ex )
            {
                MainForm.Instance.ShowMessageBoxExtra( ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error );
                return false;
            }

            dirty                                               = false;

            return true;
        }

        // Writes out basic values for the ini file.
        // Any error will be fatal and so this routine will want to return false
        // indicating something wen wrong. If this is false the program just closes down
        static bool WriteBasicIniFile()
        {
            // Write out an ini file with the basic fields set
            string productName = Resources.SafeProductName;

            // The default document is an embedded resource named SafeProductName +
            // ".IniFileModel.DefaultIniFile.xml", in the assembly of that name. It is loaded and
            // saved to path unchanged. Any exception shows the message and returns false.
            try
            {
                // Get the defaultini file from a stream within the assembly
                Stream defaultIniStream = System.Reflection.Assembly.Load( productName ).GetManifestResourceStream(
                    productName + ".IniFileModel.DefaultIniFile.xml" );

                // Use this as the ini file
                XmlDocument xmlDoc = new XmlDocument();
                XmlTextReader xmlTextReader = new XmlTextReader( defaultIniStream );
                XmlTextWriter textWriter = new XmlTextWriter( path, encoding );
                xmlDoc.Load( xmlTextReader );
                xmlDoc.Save( textWriter );

                // Close files and the stream
                xmlTextReader.Close();
                textWriter.Close();
                defaultIniStream.Close();
            }
            catch ( Exception ex )
            {
                MainForm.Instance.ShowMessageBoxExtra( ex.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error );
                return false;
            }

            return true;
        }

        //
        // Public Functions
        //

        // Reads out the Ini file to determine the string parameter value that corresponds to the
        // section and the entry within the section. This function returns the string parameter
        // or if no such value is found it returns the original value (default).
        // This value might be returned as a string "" to indicate an empty string and this needs changing back
        // to string.Empty.
        public static string ReadString( string section, string entry, string defaultValue )
        {
            // If the ini has not initialised or some other privileged situation such as a program checksum
            // error then return the default instead
            if ( !initialised )
                return defaultValue;

            // If xmlDocument is empty for some reason, return the deafult.
            if ( xmlDocument == null )
                return defaultValue;

            // Select node by section/entry
            XmlNode entryNode = xmlDocument.DocumentElement.SelectSingleNode(
                GetSectionPath( section ) + "/" + GetEntryPath( entry ) );

            // If the entry node was not blank then return the text inside of the node as either
            // the empty string if we have chosen an empty string ("") or what it contained.
            if ( entryNode != null )
            {
                // WriteString stores an empty value as two double-quote characters rather than an
                // empty element, and that marker is turned back into string.Empty here. An element
                // with no text at all also reads as string.Empty.
                if ( entryNode.InnerText == EMPTY_STRING )
                    return string.Empty;
                else
                    return entryNode.InnerText;
            }

            // No matching entry was found. When a name matches several elements, SelectSingleNode
            // takes the first one in document order.
            return defaultValue;
        }

        // Writes the section and the entry within the section with the existing parameter.
        // The section and entry will be created if they do not exist.
        public static void WriteString( string section, string entry, string newValue )
        {
            // If there is no document then return without changing.
            if ( xmlDocument == null )
                return;

            // This does not check initialised. After a rejected version, the document still takes
            // new values and becomes dirty, but Write will not save them.
            XmlElement docElement                               = xmlDocument.DocumentElement;

            // Select the node for the section
            XmlNode sectionNode                                 = docElement.SelectSingleNode( GetSectionPath( section ) );

            // If the section does not exist, add it to the document element.
            if ( sectionNode == null )
            {
                // Create the section, fill in its NAME tag and append it to document
                XmlElement sectionElement                       = xmlDocument.CreateElement( SECTION );
                XmlAttribute sectionNameAttribute               = xmlDocument.CreateAttribute( NAME );

                sectionNameAttribute.Value                      = section;

                sectionElement.Attributes.Append( sectionNameAttribute );

                // New sections and entries are appended after any existing ones.
                sectionNode                                     = docElement.AppendChild(
                    sectionElement );
            }

            // Add the entry to the end of the section if it does not already exist.
            // The section node is referenced and not the document's element
            XmlNode entryNode                                   = sectionNode.SelectSingleNode(
                GetEntryPath( entry ) );

            // If the entry does not exist, create it.
            if ( entryNode == null )
            {
                // Create the entry, fill in its NAME tag and append it to document
                XmlElement entryElement                         = xmlDocument.CreateElement(
                    ENTRY );
                XmlAttribute entryNameAttribute                 = xmlDocument.CreateAttribute(
                    NAME );

                entryNameAttribute.Value                        = entry;

                entryElement.Attributes.Append( entryNameAttribute );

                // Append the entry to the end of the section's node
                entryNode                                       = sectionNode.AppendChild( entryElement );
            }

            // newValue must not be null. An empty value is stored as the two-quote marker, which
            // ReadString maps back to string.Empty.
            if ( newValue.Length == 0 )
                entryNode.InnerText                             = EMPTY_STRING;
            else
                entryNode.InnerText                             = newValue;

            dirty                                               = true;
        }

        // Reads out the Ini file to determine the int parameter value that corresponds to the
        // section and the entry within the section.
        public static int ReadInt( string section, string entry, int defaultValue )
        {
            try
            {
                // Text that is not a whole number in Int32 range makes Convert throw, and the
                // default is returned. This includes an entry stored empty. For example, "12"
                // reads as 12, while "12.5" or an empty entry gives defaultValue.
                return Convert.ToInt32( ReadString( section, entry, Convert.ToString( defaultValue ) ) );
            }
            catch ( Exception ex )
            {
                return defaultValue;
            }
        }

        // Writes the section and the entry within the section with the existing parameter.
        // The section and entry will be created if they do not exist.
        public static void WriteInt( string section, string entry, int newValue )
        {
            WriteString( section, entry, Convert.ToString( newValue ) );
        }

        // Reads out the Ini file to determine the long parameter value that corresponds to the
        // section and the entry within the section.
        public static long ReadLong( string section, string entry, long defaultValue )
        {
            try
            {
                // Works as ReadInt does, but over the Int64 range.
                return Convert.ToInt64( ReadString( section, entry, Convert.ToString( defaultValue ) ) );
            }
            catch ( Exception ex )
            {
                return defaultValue;
            }
        }

        // Writes the section and the entry within the section with the existing parameter.
        // The section and entry will be created if they do not exist.
        public static void WriteLong( string section, string entry, long newValue )
        {
            WriteString( section, entry, Convert.ToString( newValue ) );
        }

        // Reads out the Ini file to determine the bool parameter value that corresponds to the
        // section and the entry within the section.
        public static bool ReadBool( string section, string entry, bool defaultValue )
        {
            // Only the exact lower-case text "true" reads as true; "True", "yes" or "1" all read
            // as false. A missing or empty entry gives defaultValue.
            string retString                                    = ReadString( section, entry, string.Empty );
            if ( retString == string.Empty )
                return defaultValue;

            if ( retString == TRUE )
                return true;

            return false;
        }

        // Writes the section and the entry within the section with the existing parameter.
        // The section and entry will be created if they do not exist.
        public static void WriteBool( string section, string entry, bool newValue )
        {
            if ( newValue )
                WriteString( section, entry, TRUE );
            else
                WriteString( section, entry, FALSE );
        }

        // Reads out the Ini file to determine the double parameter value that corresponds to the
        // section and the entry within the section. This function returns the double parameter
        // or if no such value is found it returns the default value.
        public static double ReadDouble( string section, string entry, double defaultValue )
        {
            try
            {
                // Text is parsed with the current culture, matching how WriteDouble formats it, so
                // a value reads back as written only under the same culture settings. Unparsable
                // text gives defaultValue.
                return Convert.ToDouble( ReadString( section, entry, Convert.ToString(
                    defaultValue ) ) );
            }
            catch ( Exception ex )
            {
                return defaultValue;
            }
        }

        // Writes the section and the entry within the section with the existing parameter.
        // The section and entry will be created if they do not exist.
        public static void WriteDouble( string section, string entry, double newValue )
        {
            WriteString( section, entry, Convert.ToString( newValue ) );
        }

        // Tests for the section in the ini file
        public static bool TestForSection( string section )
        {
            if ( !initialised )
                return false;

            if ( xmlDocument == null )
                return false;

            if ( xmlDocument.DocumentElement.SelectSingleNode( GetSectionPath( section ) ) == null )
                return false;

            return true;
        }

        // Deletes the section in the Ini file to determine the if or not the section exists.
        public static bool DeleteSection( string section )
        {
            // Returns false only when no document is loaded. It returns true whether or not the
            // section existed.
            if ( ! initialised )
                return false;

            if ( xmlDocument == null )
                return false;

            XmlElement docElement = xmlDocument.DocumentElement;
            XmlNode sectionNode = docElement.SelectSingleNode( GetSectionPath( section ) );

            if ( sectionNode != null )
            {
                docElement.RemoveChild( sectionNode );
                dirty                                                       = true;
            }

            return true;
        }

        // Private functions used to format the section and entry parameters into a sting. As such they
        // declare are declared as read only, these are a simple combination of the value of the xml element of both
        // document or section and the value of the parameter passed in.
        static string GetSectionPath( string section )
        {
            // Names go into the XPath literal unescaped, so a section or entry name must not
            // contain a double quote. For example, section "options" with entry "debug" selects
            // section[@name="options"]/entry[@name="debug"].
            return "section[@name=\"" + section + "\"]";
        }

        static string GetEntryPath( string entry )
        {
            return "entry[@name=\"" + entry + "\"]";
        }
    }
}
