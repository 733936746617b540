/*
 * Starts the program: sets up visual styles, passes the arguments to the command-line model,
 * initialises the ini-file model, then runs MainForm.Instance.
 */
using System;
using System.Windows.Forms;

namespace RenvaVio
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // Must run before any window is created, or WinForms throws.
            Application.SetCompatibleTextRenderingDefault(false);

            RenvaVio.CommandLineModel.CommandLine.Process(args);

            RenvaVio.IniFileModel.IniFile.Initialise();
            Application.Run(RenvaVio.MainForm.Instance);
        }
    }
}
