/*
 * A user's start of the program with no device is simulated: each test picks its own settings
 * environment with /env:, clicks toolbar buttons and checks the form, status bar, dialogs and the
 * settings file on disk. Values stored by one start, the window position and the chosen firmware
 * path, are checked by starting again or by reading IniFile directly.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RenvaVio.IniFileModel;
using RenvaVio.ResourceModel.Strings;
using Xunit;

namespace RenvaVio.Tests
{
    /// <summary>
    /// The program as a user starts it, with no device attached.
    /// </summary>
    public class ProgramTests
    {
        [Fact]
        public void StartsWithTitleToolbarEmptyListAndDefaultSettings()
        {
            // With the settings file deleted, the start has to create it, and the version-1
            // thisFile section is checked in it at the end.
            File.Delete(AppUnderTest.SettingsFile("default"));
            using (AppUnderTest app = new AppUnderTest())
            {
                Assert.Equal("RenvaVio", app.Invoke(() => app.Form.Text));
                // Ten toolbar controls are expected; with an empty list only search is usable,
                // while download and erase are not.
                Assert.Equal(10, app.Invoke(() => app.ToolStrip.Controls.Count));
                Assert.True(app.Responsive(t => t.searchButton));
                Assert.False(app.Responsive(t => t.binaryDownloadButton));
                Assert.False(app.Responsive(t => t.eraseButton));
                Assert.Empty(app.Rows());
                Assert.Equal("Ready", app.Invoke(() => app.StatusBar.LabelText));
                Assert.Contains("<section name=\"thisFile\"><entry name=\"version\">1</entry>", File.ReadAllText(AppUnderTest.SettingsFile("default")));
            }
        }

        [Fact]
        public void ExitAsksAndStoresTheWindowPositionForTheNextStart()
        {
            using (AppUnderTest app = new AppUnderTest("/env:exit"))
            {
                // Answers holds the button texts for the coming dialogs in order; "No" on the
                // closing question leaves the form visible.
                app.Answers.Enqueue("No");
                app.Click(t => t.exitButton);
                app.WaitForDialog(SRGeneral_Strings.ClosingApplicationText);
                Assert.True(app.Invoke(() => app.Form.Visible));

                // After the form is moved and Yes answered, the closed app's settings file holds
                // "120, 80", and the next start in the same environment restores that location.
                app.Invoke(() => app.Form.Location = new Point(120, 80));
                app.Answers.Enqueue("Yes");
                app.Click(t => t.exitButton);
                app.Wait(() => app.Closed, false);
            }
            Assert.Contains("<entry name=\"windowPosition\">120, 80</entry>", File.ReadAllText(AppUnderTest.SettingsFile("exit")));

            using (AppUnderTest app = new AppUnderTest("/env:exit"))
            {
                Assert.Equal(new Point(120, 80), app.Invoke(() => app.Form.Location));
            }
        }

        [Fact]
        public void AboutShowsProductAndVersion()
        {
            using (AppUnderTest app = new AppUnderTest("/env:about"))
            {
                app.Click(t => t.aboutButton);
                app.WaitForDialog("Version 214.077.00.03");
                Assert.Contains("RenvaVio", app.Dialogs.Last());
            }
        }

        [Fact]
        public void SearchWithNoDeviceSaysSoAndReturnsToReady()
        {
            using (AppUnderTest app = new AppUnderTest("/env:nodevice"))
            {
                app.Click(t => t.searchButton);
                app.WaitForDialog(SRGeneral_Strings.NoDevicesText);
                app.WaitIdle();
                Assert.Empty(app.Rows());
            }
        }

        [Fact]
        public void ChosenFirmwareFileIsStoredAndPreselectedNextTime()
        {
            string firmware = Path.Combine(Path.GetTempPath(), "chosen-firmware.bin");
            File.WriteAllBytes(firmware, new byte[] { 1, 2, 3 });
            string offered = null;
            using (AppUnderTest app = new AppUnderTest("/env:binary"))
            {
                // The callback records the text offered in the file-name box, the one DropDown
                // combo box, then types the full path and presses Open, with the mnemonic "&"
                // stripped from the button text.
                app.FileDialog = dialog =>
                {
                    ComboBox fileName = AppUnderTest.Controls(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                    offered = fileName.Text;
                    fileName.Text = firmware;
                    AppUnderTest.Controls(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
                };
                app.Click(t => t.binaryFileButton);
                // The chosen path is stored under mainForm/binaryPath as given.
                app.Wait(() => IniFile.ReadString("mainForm", "binaryPath", "") == firmware);

                app.Click(t => t.binaryFileButton);
                // On the second open only the file name, not the whole path, is offered in the
                // box.
                app.Wait(() => offered == "chosen-firmware.bin");
            }
        }
    }
}
