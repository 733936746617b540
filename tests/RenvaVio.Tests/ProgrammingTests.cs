/*
 * Each test writes a settings file for its own environment naming a firmware file, or none, then
 * programs a StandInDevice, in boot mode or with an option that makes one step fail. Success is
 * shown by the restart dialog, the app closing, a restarted instance being found and killed, and
 * the device's FlashFile equalling the firmware byte for byte. Failures are checked through
 * LastResult and by "reset:" being absent from the device output. Two tests start the worker
 * directly on a port, and the last checks the mailbox byte layouts with no device at all.
 */
using System;
using System.IO;
using RenvaVio.AtmelModel;
using RenvaVio.ProgrammerWorkerModel;
using RenvaVio.ResourceModel.Strings;
using Xunit;

namespace RenvaVio.Tests
{
    /// <summary>
    /// Programming through SAM-BA, with the stand-in device; the flash that it receives is
    /// compared with the firmware file.
    /// </summary>
    public class ProgrammingTests
    {
        /// <summary>
        /// Random is seeded with the length, so one length always yields the same bytes in
        /// "firmware-&lt;length&gt;.bin"; a length of 0 writes an empty file.
        /// </summary>
        static string Firmware(int length)
        {
            string path = Path.Combine(Path.GetTempPath(), "firmware-" + length + ".bin");
            byte[] bytes = new byte[length];
            new Random(length).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        static AppUnderTest StartWithFirmware(string environment, string firmware)
        {
            // A null firmware leaves out the mainForm section, so no binaryPath is stored for the
            // program job.
            AppUnderTest.WriteSettings(environment, "<section name=\"thisFile\"><entry name=\"version\">1</entry></section>" +
                (firmware == null ? "" : "<section name=\"mainForm\"><entry name=\"binaryPath\">" + firmware + "</entry></section>"));
            return AppUnderTest.StartAndFind("/env:" + environment);
        }

        static void AssertProgrammedAndRestarted(AppUnderTest app, StandInDevice device, string firmware)
        {
            // The restart dialog may take up to 90 for a full write; after it the app must close
            // and a new instance must have started, and the device must be back in application
            // mode before its flash is compared.
            app.WaitForDialog(SRGeneral_Strings.AppRestartText, 90);
            app.Wait(() => app.Closed, false);
            Assert.True(AppUnderTest.KillRestartedInstance(), "RenvaVio did not start again with /scan");
            device.WaitFor("is now: application");
            Assert.Equal(File.ReadAllBytes(firmware), File.ReadAllBytes(device.FlashFile));
        }

        [Fact]
        public void ProgramWritesTheFirmwareInChunksAndRestarts()
        {
            // Larger than the stand-in's 4 KB buffer, so that several chunks go.
            string firmware = Firmware(10000);
            // Boot mode lets programming start at once, with no reboot first.
            using (StandInDevice device = new StandInDevice("--mode", "boot"))
            using (AppUnderTest app = StartWithFirmware("program", firmware))
            {
                app.Click(t => t.programButton);
                AssertProgrammedAndRestarted(app, device, firmware);
            }
        }

        [Fact]
        public void EraseAndProgramRebootsSearchesAndPrograms()
        {
            string firmware = Firmware(3000);
            using (StandInDevice device = new StandInDevice())
            using (AppUnderTest app = StartWithFirmware("eraseprogram", firmware))
            {
                // Erase-and-program first sends the boot command, then ends in the same restart
                // and flash check as programming alone.
                app.Click(t => t.eraseProgramButton);
                device.WaitFor("received <001(BOOT)>");
                AssertProgrammedAndRestarted(app, device, firmware);
            }
        }

        [Fact]
        public void ProgramOnAProgrammedDeviceRebootsItFirst()
        {
            using (StandInDevice device = new StandInDevice())
            using (AppUnderTest app = StartWithFirmware("programprogrammed", Firmware(100)))
            {
                app.Click(t => t.programButton);
                // A programmed device is first rebooted into the boot program and listed again as
                // blank; no "reset:" has reached it by then.
                device.WaitFor("received <001(BOOT)>");
                app.Wait(() => app.List.Items.Count > 0 && app.SelectedRow().DeviceType == ProgrammerWorker.ProgressParameter.EDeviceType.ED_BLANK, true, 30);
                Assert.DoesNotContain("reset:", device.Output);
            }
        }

        [Fact]
        public void ProgramWithoutAFirmwareFileFailsAndLeavesTheDevice()
        {
            using (StandInDevice device = new StandInDevice("--mode", "boot"))
            using (AppUnderTest app = StartWithFirmware("nofirmware", null))
            {
                app.Click(t => t.programButton);
                // Without a firmware file the job ends in ERC_BAD_FILE, sends no reset, and no
                // flash file is written on the device.
                app.WaitForDialog(SRGeneral_Strings.RestartAppText, 60);
                Assert.Equal(ProgrammerWorker.EResultCodeType.ERC_BAD_FILE, app.LastResult());
                Assert.DoesNotContain("reset:", device.Output);
                Assert.False(File.Exists(device.FlashFile));
            }
        }

        [Theory]
        [InlineData(100, "--applet", "hang-first", ProgrammerWorker.EResultCodeType.ERC_COMPLETED_FAIL)] // the low-level init
        [InlineData(100, "--read", "none", ProgrammerWorker.EResultCodeType.ERC_FAILED)] // the flash applet's init reply
        [InlineData(0, "--applet", "ok", ProgrammerWorker.EResultCodeType.ERC_FAILED)] // an empty firmware file
        public void AFailedStepStopsProgrammingAndIsReported(int length, string option, string value, ProgrammerWorker.EResultCodeType expected)
        {
            // The option pair from InlineData is added after "--mode boot": a hanging first applet
            // gives ERC_COMPLETED_FAIL, no reply to the flash applet's init gives ERC_FAILED, and
            // a 0-byte file with a working applet also gives ERC_FAILED.
            using (StandInDevice device = new StandInDevice("--mode", "boot", option, value))
            using (AppUnderTest app = StartWithFirmware("failedstep", Firmware(length)))
            {
                app.Click(t => t.programButton);
                app.WaitForDialog(SRGeneral_Strings.RestartAppText, 60);
                Assert.Equal(expected, app.LastResult());
                Assert.DoesNotContain("reset:", device.Output);
            }
        }

        static ProgrammerWorker.EResultCodeType ProgramThroughTheWorker(AppUnderTest app, string port)
        {
            // The worker is started through Invoke with ED_BLANK given for the port's device; its
            // result is read once the restart-app dialog appears.
            app.Invoke(() =>
            {
                ProgrammerWorker.StartParameter start = new ProgrammerWorker.StartParameter(ProgrammerWorker.EOperatingModeType.EOM_PROGRAM);
                start.PortName = port;
                start.DeviceType = ProgrammerWorker.ProgressParameter.EDeviceType.ED_BLANK;
                app.Worker.RunWorkerAsync(start);
                return true;
            });
            app.WaitForDialog(SRGeneral_Strings.RestartAppText, 60);
            return app.LastResult();
        }

        [Fact]
        public void APortThatIsNotSamBaIsRefused()
        {
            // A StandInDevice started without "--mode boot" is in application mode, so programming
            // its port gives ERC_BAD_PORT.
            using (StandInDevice device = new StandInDevice())
            using (AppUnderTest app = new AppUnderTest("/env:badport"))
            {
                Assert.Equal(ProgrammerWorker.EResultCodeType.ERC_BAD_PORT, ProgramThroughTheWorker(app, device.Port));
            }
        }

        [Theory]
        [InlineData("hang")] // the applet never completes
        [InlineData("mute")] // the applet never returns to the boot program, which stops answering
        public void AnAppletThatNeverCompletesFails(string applet)
        {
            using (StandInDevice device = new StandInDevice("--mode", "boot", "--applet", applet))
            using (AppUnderTest app = new AppUnderTest("/env:hang"))
            {
                Assert.Equal(ProgrammerWorker.EResultCodeType.ERC_COMPLETED_FAIL, ProgramThroughTheWorker(app, device.Port));
            }
        }

        [Fact]
        public void MailboxesHaveTheAppletsLayout()
        {
            // Mailboxes are serialised as 32-bit words read back with BitConverter: the low-level
            // init box is 28 bytes with command at 0, status at 4, comType at 8 and extClk at 24;
            // the flash box is 24 bytes with command at 0 and the write buffer address, size and
            // memory offset at 8, 12 and 16.
            Atmel atmel = new Atmel();

            Atmel.LowLevelInitMailBox lowLevelInit = new Atmel.LowLevelInitMailBox(atmel);
            lowLevelInit.parameters.header.command = 0x11;
            lowLevelInit.parameters.header.status = 0x22;
            lowLevelInit.parameters.body.comType = 0x33;
            lowLevelInit.parameters.body.extClk = 0x44;
            byte[] bytes = lowLevelInit.ToBytes();
            Assert.Equal(28, bytes.Length);
            Assert.Equal(new uint[] { 0x11, 0x22, 0x33, 0x44 },
                         new[] { BitConverter.ToUInt32(bytes, 0), BitConverter.ToUInt32(bytes, 4), BitConverter.ToUInt32(bytes, 8), BitConverter.ToUInt32(bytes, 24) });

            Atmel.FlashMailBox flash = new Atmel.FlashMailBox(atmel);
            flash.parameters.header.command = 2;
            flash.parameters.writeCommandIn.bufferAddr = 0x20001000;
            flash.parameters.writeCommandIn.bufferSize = 0x1000;
            flash.parameters.writeCommandIn.memoryOffset = 0x2000;
            bytes = flash.ToBytes();
            Assert.Equal(24, bytes.Length);
            Assert.Equal(new uint[] { 2, 0x20001000, 0x1000, 0x2000 },
                         new[] { BitConverter.ToUInt32(bytes, 0), BitConverter.ToUInt32(bytes, 8), BitConverter.ToUInt32(bytes, 12), BitConverter.ToUInt32(bytes, 16) });
            // The init reply overlays the same bytes: memory size, buffer address, buffer size.
            Assert.Equal(0x20001000u, flash.parameters.initCommandOut.memorySize);
            // Here bufferSize of the init reply sits at byte 16, where memoryOffset 0x2000 was
            // written, as memorySize at 8 holds 0x20001000.
            Assert.Equal(0x2000u, flash.parameters.initCommandOut.bufferSize);
        }
    }
}
