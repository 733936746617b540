/*
 * Each app test first starts a StandInDevice whose command-line options set its serial number,
 * firmware, Bluetooth state, mode and refusals, then starts the app in the "devices" settings
 * environment through AppUnderTest.StartAndFind. The test drives the toolbar with Click and checks
 * rows, button states, dialogs and the device's Output. Both live in nested using blocks, so the
 * app is disposed before the device. The last three tests skip the app and call Norvebex's static
 * queries against a ScriptedPeer, whose function maps each command string to a reply, or to null
 * for none.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using RenvaVio.NorvebexModel;
using RenvaVio.ProgrammerWorkerModel;
using RenvaVio.ResourceModel.Strings;
using Xunit;

namespace RenvaVio.Tests
{
    /// <summary>
    /// The jobs on a programmed device, with the stand-in device in application mode.
    /// </summary>
    public class DeviceTests
    {
        [Fact]
        public void ScanListsTheProgrammedDevice()
        {
            using (StandInDevice device = new StandInDevice("--serial", "A1234", "--firmware", "2.0.1", "--bluetooth", "on"))
            using (AppUnderTest app = AppUnderTest.StartAndFind("/env:devices"))
            {
                // Rows() is compared as '|'-joined strings, so the one expected row is port,
                // device name, the --serial value A1234, the --firmware value 2.0.1, and the
                // Enabled text that "--bluetooth on" gives.
                Assert.Equal(new[] { device.Port + "|" + SRGeneral.NorvebexDevice + "|A1234|2.0.1|" + SRGeneral.Enabled }, app.Rows());
                Assert.True(app.Responsive(t => t.eraseButton));
                Assert.True(app.Responsive(t => t.programButton));
            }
        }

        [Fact]
        public void SetClockSendsTheLocalTime()
        {
            using (StandInDevice device = new StandInDevice())
            using (AppUnderTest app = AppUnderTest.StartAndFind("/env:devices"))
            {
                app.Click(t => t.syncTimeButton);
                // The OK dialog is awaited before WaitIdle, and only then is the device's Output
                // read for the clock line.
                app.WaitForDialog(SRGeneral_Strings.SyncTimeOkText);
                app.WaitIdle();
                // The time after "clock set to " must lie 0 to 10 seconds before now; a time in
                // the future or more than 10 s old fails the range check.
                DateTime received = DateTime.Parse(Regex.Match(device.Output, @"clock set to (.*)").Groups[1].Value);
                Assert.InRange((DateTime.Now - received).TotalSeconds, 0, 10);
            }
        }

        [Fact]
        public void SetClockRefusedShowsTheFailure()
        {
            // With "--clock err" the clock command is refused, so the failure text is awaited
            // instead of SyncTimeOkText.
            using (StandInDevice device = new StandInDevice("--clock", "err"))
            using (AppUnderTest app = AppUnderTest.StartAndFind("/env:devices"))
            {
                app.Click(t => t.syncTimeButton);
                app.WaitForDialog(SRGeneral_Strings.SyncTimeFailText);
            }
        }

        [Fact]
        public void BluetoothDialogNamesTheSerialNumberAndMode()
        {
            using (StandInDevice device = new StandInDevice("--serial", "B777", "--bluetooth", "off"))
            using (AppUnderTest app = AppUnderTest.StartAndFind("/env:devices"))
            {
                app.Click(t => t.bluetoothButton);
                // The dialog is found by the serial-number text built from "B777"; the same last
                // dialog must also state the Bluetooth state, which "--bluetooth off" turns into
                // the Disabled text.
                app.WaitForDialog(SRGeneral_Strings.NorvebexSerialNumber("B777"));
                Assert.Contains(SRGeneral.BluetoothIsCurrently, app.Dialogs.Last());
                Assert.Contains(SRGeneral.Disabled, app.Dialogs.Last());
                // Passes once the dialog has gone and only one open form is left.
                app.Wait(() => System.Windows.Forms.Application.OpenForms.Count == 1);
            }
        }

        [Fact]
        public void EraseRebootsIntoTheBootloaderAndListsItBlank()
        {
            using (StandInDevice device = new StandInDevice())
            using (AppUnderTest app = AppUnderTest.StartAndFind("/env:devices"))
            {
                app.Click(t => t.eraseButton);
                // Erase is seen on the device as the received "<001(BOOT)>" command; the list is
                // then awaited until the selected row is ED_BLANK.
                device.WaitFor("received <001(BOOT)>");
                app.Wait(() => app.List.Items.Count > 0 && app.SelectedRow().DeviceType == ProgrammerWorker.ProgressParameter.EDeviceType.ED_BLANK, true, 30);
                app.WaitIdle();
                Assert.Equal(SRGeneral.BlankDevice, app.SelectedRow().DeviceName);
                // On the blank row only programming stays usable; erase, clock and Bluetooth are
                // off.
                Assert.False(app.Responsive(t => t.eraseButton));
                Assert.False(app.Responsive(t => t.syncTimeButton));
                Assert.False(app.Responsive(t => t.bluetoothButton));
                Assert.True(app.Responsive(t => t.programButton));
            }
        }

        [Fact]
        public void EraseRefusedByTheDeviceFailsAndLeavesItProgrammed()
        {
            using (StandInDevice device = new StandInDevice("--reboot", "err"))
            using (AppUnderTest app = AppUnderTest.StartAndFind("/env:devices"))
            {
                ProgrammerWorker.EResultCodeType? eraseResult = null;
                // The handler is added through Invoke, and the ?? keeps only the first
                // completion's result, so a later completion of the worker cannot overwrite the
                // erase result.
                app.Invoke(() => { app.Worker.RunWorkerCompleted += (s, e) => eraseResult = eraseResult ?? app.LastResult(); return true; });
                app.Click(t => t.eraseButton);
                app.Wait(() => eraseResult != null, false);
                Assert.Equal(ProgrammerWorker.EResultCodeType.ERC_FAILED, eraseResult);
                // After the failure the list fills again and its selected row still names the
                // programmed device.
                app.Wait(() => app.List.Items.Count > 0);
                app.WaitIdle();
                Assert.Equal(SRGeneral.NorvebexDevice, app.SelectedRow().DeviceName);
            }
        }

        [Fact]
        public void EngineeringModeOffersEraseOnABlankDevice()
        {
            // A device started with "--mode boot" lists as blank; with /engineeringMode, erase
            // stays usable on it, where a normal start turns it off.
            using (StandInDevice device = new StandInDevice("--mode", "boot"))
            using (AppUnderTest app = AppUnderTest.StartAndFind("/env:devices", "/engineeringMode"))
            {
                Assert.Equal(SRGeneral.BlankDevice, app.SelectedRow().DeviceName);
                Assert.True(app.Responsive(t => t.eraseButton));
            }
        }

        /// <summary>
        /// Norvebex's reply parsing, against a peer that answers each command as given.
        /// </summary>
        [Fact]
        public void RepliesAreParsedBetweenTheBrackets()
        {
            // The peer answers "<003()>" with "<003(A1234)>" and every other command with
            // "<006()>", so the serial comes back as A1234 and the firmware query, given empty
            // brackets, as "".
            using (ScriptedPeer peer = new ScriptedPeer(command => command == "<003()>" ? "<003(A1234)>" : "<006()>"))
            {
                Assert.Equal("A1234", Norvebex.GetSerialNumber(peer.Port));
                Assert.Equal("", Norvebex.GetFirmwareVersion(peer.Port));
            }
            // A reply with no brackets around its value gives null rather than the bare text.
            using (ScriptedPeer peer = new ScriptedPeer(command => "<003A1234>"))
            {
                Assert.Null(Norvebex.GetSerialNumber(peer.Port));
            }
            // An "(ERR)" reply gives null for text queries, EBM_UNKNOWN for Bluetooth and false
            // for the clock and reboot commands.
            using (ScriptedPeer peer = new ScriptedPeer(command => "<006(ERR)>"))
            {
                Assert.Null(Norvebex.GetFirmwareVersion(peer.Port));
                Assert.Equal(Norvebex.EBluetoothMode.EBM_UNKNOWN, Norvebex.GetBluetoothStatus(peer.Port));
                Assert.False(Norvebex.SyncTime(peer.Port));
                Assert.False(Norvebex.Reboot(peer.Port));
            }
        }

        [Fact]
        public void BluetoothStatusReadsOnlyZeroOrOne()
        {
            // The lambda reads state on each command, so changing it between calls changes the
            // next reply: "0" is disabled, "1" enabled, and "" unknown.
            string state = "0";
            using (ScriptedPeer peer = new ScriptedPeer(command => "<148(" + state + ")>"))
            {
                Assert.Equal(Norvebex.EBluetoothMode.EBM_DISABLED, Norvebex.GetBluetoothStatus(peer.Port));
                state = "1";
                Assert.Equal(Norvebex.EBluetoothMode.EBM_ENABLED, Norvebex.GetBluetoothStatus(peer.Port));
                state = "";
                Assert.Equal(Norvebex.EBluetoothMode.EBM_UNKNOWN, Norvebex.GetBluetoothStatus(peer.Port));
            }
        }

        [Fact]
        public void SilentOrMissingDeviceGivesNoAnswer()
        {
            // A peer that never answers makes the serial query null and Reboot false, and the port
            // name given next, which has no peer at all, also gives null.
            using (ScriptedPeer peer = new ScriptedPeer(command => null))
            {
                Assert.Null(Norvebex.GetSerialNumber(peer.Port));
                Assert.False(Norvebex.Reboot(peer.Port));
            }
            Assert.Null(Norvebex.GetSerialNumber("/dev/ttyACM99"));
        }
    }
}
