/*
 * Static CommandLine and IniFile are called directly, and each test resets them with Process or
 * Initialise before it relies on them. List-row columns are checked on a bare
 * PortInfoListViewItem. The settings-version checks run a full start through AppUnderTest.
 * MessageBoxExtra is shown on a thread of its own and clicked through ShowAndClick.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using RenvaVio.CommandLineModel;
using RenvaVio.IniFileModel;
using RenvaVio.InfoListViewModel;
using RenvaVio.MessageBoxModel;
using RenvaVio.NorvebexModel;
using RenvaVio.ProgrammerWorkerModel;
using RenvaVio.ResourceModel.Strings;
using Xunit;

namespace RenvaVio.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: command line, settings file, list rows and dialogs.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void CommandLineKeepsSlashOptionsLastOneWinning()
        {
            // Only arguments starting with "/" count, so "scan" is dropped; names match in any
            // case, the value is everything after the first colon ("b:c"), the later "/ENV:b:c"
            // replaces "/env:a", and "/language:" gives an empty value.
            CommandLine.Process(new[] { "/env:a", "scan", "/", "/:x", "/ENV:b:c", "/engineeringMode", "/language:" });
            Assert.Equal("b:c", CommandLine.GetParameter("env"));
            Assert.True(CommandLine.ParameterExists("engineeringmode"));
            Assert.Equal(string.Empty, CommandLine.GetParameter("language"));
            Assert.False(CommandLine.ParameterExists("scan"));

            // Process(null) clears the options of the earlier call.
            CommandLine.Process(null);
            Assert.Null(CommandLine.GetParameter("env"));
        }

        [Fact]
        public void SettingsAreCreatedWrittenAndReadBack()
        {
            File.Delete(AppUnderTest.SettingsFile("rules"));
            CommandLine.Process(new[] { "/env:rules" });
            // With no file, Initialise starts version 1 settings for the environment taken from
            // /env:.
            IniFile.Initialise();
            Assert.Equal(1, IniFile.ReadVersion);
            Assert.Equal("rules", IniFile.Environment);

            IniFile.WriteString("options", "empty", "");
            IniFile.WriteString("options", "half", "12.5");
            IniFile.WriteString("options", "capital", "True");
            IniFile.WriteBool("options", "debug", true);
            Assert.True(IniFile.IsDirty);
            Assert.True(IniFile.Write());
            Assert.False(IniFile.IsDirty);
            // An empty value is written to the file as a quoted "".
            Assert.Contains("<entry name=\"empty\">\"\"</entry>", File.ReadAllText(AppUnderTest.SettingsFile("rules")));

            IniFile.Initialise();
            Assert.Equal(string.Empty, IniFile.ReadString("options", "empty", "x"));
            // "12.5" is not an int, so the default 7 comes back; "True" written as a string reads
            // as false, whereas the value from WriteBool reads back true.
            Assert.Equal(7, IniFile.ReadInt("options", "half", 7));
            Assert.False(IniFile.ReadBool("options", "capital", true));
            Assert.True(IniFile.ReadBool("options", "debug", false));
            Assert.Equal("none", IniFile.ReadString("options", "missing", "none"));

            // A section deleted after a save is gone from the file too.
            Assert.True(IniFile.Write());
            Assert.True(IniFile.DeleteSection("options"));
            Assert.False(IniFile.TestForSection("options"));
            Assert.True(IniFile.Write());
            IniFile.Initialise();
            Assert.False(IniFile.TestForSection("options"));
        }

        [Theory]
        [InlineData("<section name=\"thisFile\"><entry name=\"version\">2</entry></section>", SRIniFile_Strings.ErrorLaterIniVersion)]
        [InlineData("<section name=\"thisFile\"></section>", SRIniFile_Strings.ErrorBadIniVersion)]
        public void SettingsOfAnotherVersionAreRefusedAndLeftAsTheyAre(string sections, string message)
        {
            // The file is written before the start and compared after it, so a refused version
            // must leave it unchanged; version 2 gives the later-version message and a missing
            // version the bad-version one.
            AppUnderTest.WriteSettings("version", sections);
            string before = File.ReadAllText(AppUnderTest.SettingsFile("version"));
            using (AppUnderTest app = new AppUnderTest("/env:version"))
            {
                app.WaitForDialog(message);
                // The "none" default shows that the refused file's sections were not loaded.
                Assert.Equal("none", IniFile.ReadString("thisFile", "version", "none"));
            }
            Assert.Equal(before, File.ReadAllText(AppUnderTest.SettingsFile("version")));
        }

        [Fact]
        public void ListRowColumnsFollowTheDevice()
        {
            // Before a Bluetooth mode is set, BluetoothStatus is empty; once set, items holds
            // port, device name, serial, firmware and Bluetooth text in that order.
            PortInfoListViewItem row = new PortInfoListViewItem();
            Assert.Equal(string.Empty, row.BluetoothStatus);

            row.PortName = "/dev/ttyACM3";
            row.SerialNumber = "A1";
            row.FirmwareVersion = "1.0";
            row.DeviceType = ProgrammerWorker.ProgressParameter.EDeviceType.ED_PROGRAMMED;
            row.BluetoothMode = Norvebex.EBluetoothMode.EBM_DISABLED;
            Assert.Equal(new[] { "/dev/ttyACM3", SRGeneral.NorvebexDevice, "A1", "1.0", SRGeneral.Disabled }, row.items);

            // ED_BLANK changes the device-name column to BlankDevice, and EBM_UNKNOWN changes the
            // Bluetooth column to Unknown.
            row.DeviceType = ProgrammerWorker.ProgressParameter.EDeviceType.ED_BLANK;
            row.BluetoothMode = Norvebex.EBluetoothMode.EBM_UNKNOWN;
            Assert.Equal(SRGeneral.BlankDevice, row.Column2);
            Assert.Equal(SRGeneral.Unknown, row.Column5);
        }

        [Theory]
        [InlineData(MessageBoxButtons.YesNo, "No", DialogResult.No, "Yes No")]
        [InlineData(MessageBoxButtons.OKCancel, "Cancel", DialogResult.Cancel, "OK Cancel")]
        [InlineData(MessageBoxButtons.OK, "OK", DialogResult.OK, "OK")]
        public void MessageBoxReturnsTheButtonClicked(MessageBoxButtons buttons, string click, DialogResult expected, string shown)
        {
            string visible = null;
            DialogResultExtra result = ShowAndClick(() => new MessageBoxExtra("text", "caption", buttons, MessageBoxIcon.Question), box =>
            {
                // The visible buttons are read left to right and joined with spaces, so "Yes No"
                // also checks their order.
                visible = string.Join(" ", AppUnderTest.Controls(box).OfType<Button>().Where(b => b.Visible).OrderBy(b => b.Left).Select(b => b.Text));
                return click;
            });
            Assert.Equal(expected, result.DialogResult);
            Assert.Equal(shown, visible);
            // Without a checkbox given, CheckBoxOptionChecked comes back false.
            Assert.False(result.CheckBoxOptionChecked);
        }

        [Fact]
        public void MessageBoxReturnsTheCheckboxState()
        {
            // With these checkbox arguments, pressing OK alone returns CheckBoxOptionChecked as
            // true.
            DialogResultExtra result = ShowAndClick(() => new MessageBoxExtra("text", "caption", MessageBoxButtons.OK, MessageBoxIcon.None, true, "Do this for all", true),
                                                    box => "OK");
            Assert.True(result.CheckBoxOptionChecked);
        }

        /// <summary>
        /// Shows the box on a UI thread of its own and clicks the button that choose names.
        /// </summary>
        static DialogResultExtra ShowAndClick(System.Func<MessageBoxExtra> make, System.Func<MessageBoxExtra, string> choose)
        {
            DialogResultExtra result = null;
            // Windows Forms dialogs need an STA thread; the timer ticks on that thread's message
            // loop once ShowDialog runs, and stopping it first makes the click happen once.
            Thread thread = new Thread(() =>
            {
                using (MessageBoxExtra box = make())
                using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    timer.Tick += delegate
                    {
                        timer.Stop();
                        string text = choose(box);
                        AppUnderTest.Controls(box).OfType<Button>().First(b => b.Visible && b.Text == text).PerformClick();
                    };
                    timer.Start();
                    result = box.ShowDialog();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join waits at most 20 seconds, so a box that never closes fails the test instead of
            // hanging it; result is set on the dialog thread and read after the join.
            Assert.True(thread.Join(20000));
            return result;
        }
    }
}
