using System.Drawing;
using System.IO;
using System.Reflection;

namespace RenvaVio.ResourceModel
{
    /// <summary>
    /// Access to the resources embedded in this assembly. Every name is relative to the assembly
    /// name, so "IniFileModel.DefaultIniFile.xml" is the resource
    /// "RenvaVio.IniFileModel.DefaultIniFile.xml".
    /// </summary>
    public static class Resources
    {
        public static string SafeProductName
        {
            get { return typeof(Resources).Assembly.GetName().Name; }
        }

        public static string IconFolder
        {
            get { return "ResourceModel.Icons."; }
        }

        /// <summary>
        /// Returns null when there is no such resource.
        /// </summary>
        public static byte[] GetResourceAsBytes(string name)
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream(SafeProductName + "." + name))
            {
                if (stream == null)
                {
                    return null;
                }
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                return bytes;
            }
        }

        /// <summary>
        /// Returns null when there is no such resource.
        /// </summary>
        public static Icon GetIcon(string name)
        {
            byte[] bytes = GetResourceAsBytes(name);
            if (bytes == null)
            {
                return null;
            }
            return new Icon(new MemoryStream(bytes));
        }
    }
}
