/*
 * Runs device operations for a serial-connected board on a BackgroundWorker thread: finding a
 * board, rebooting it, flashing firmware to a blank board, and setting its clock. The caller
 * passes a StartParameter to RunWorkerAsync. OnDoWork creates an Atmel object for the run,
 * dispatches on the operating mode, and stores the outcome in the shared completed object, which
 * OnProgressChanged and OnRunWorkerCompleted forward to MainForm.Instance. Flashing runs three
 * applets in a fixed order over one open port: low-level init, then the FLASH applet that writes
 * the binary chunk by chunk and sets a GPNVM bit, then reset-and-go. Each applet step follows the
 * same pattern: write the mailbox, call Go, then poll until the applet reports completion.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.IO;
using System.ComponentModel;
using System.Threading;
using RenvaVio.NorvebexModel;
using RenvaVio.AtmelModel;
using RenvaVio.IniFileModel;

namespace RenvaVio.ProgrammerWorkerModel
{
    public class ProgrammerWorker : BackgroundWorker
    {
        /// <summary>
        /// Created at the start of each run's operation and disposed, with the reference cleared,
        /// in OnDoWork's finally block. Operation methods may therefore use it only while OnDoWork
        /// is running.
        /// </summary>
        private Atmel device;
        /// <summary>
        /// Replaced at the start of every OnDoWork. OnProgressChanged reads its OperatingMode and
        /// OnRunWorkerCompleted hands it to MainForm, so it must exist before any progress is
        /// reported.
        /// </summary>
        private CompletedParameter completed;


        /// <summary>
        /// Selects which operation OnDoWork runs. EOM_IDLE matches no case in the switch, so an
        /// idle run creates and disposes the device and finishes with ERC_OK. EOM_MIN and EOM_MAX
        /// are aliases of the first and last values, not extra modes.
        /// </summary>
        public enum EOperatingModeType
        {
            EOM_IDLE,
            EOM_SEARCH,
            EOM_REBOOT,
            EOM_PROGRAM,
            EOM_SET_TIME,

            EOM_MIN = EOM_IDLE,
            EOM_MAX = EOM_SET_TIME,
        }

        /// <summary>
        /// Outcome stored in CompletedParameter.result. The applet-specific codes show which step
        /// of an applet sequence failed: loading its bytes, writing it, writing its mailbox,
        /// starting it with Go, or waiting for completion.
        /// </summary>
        public enum EResultCodeType
        {
            ERC_OK,
            ERC_CANCELLED,
            ERC_BAD_PORT,
            ERC_LOAD_APPLET_FAIL,
            ERC_WRITE_APPLET_FAIL,
            ERC_WRITE_MAILBOX_FAIL,
            ERC_GO_FAIL,
            ERC_COMPLETED_FAIL,
            ERC_BAD_FILE,
            ERC_FAILED,

            ERC_MIN = ERC_OK,
            ERC_MAX = ERC_FAILED,
        }

        /// <summary>
        /// Argument the caller passes to RunWorkerAsync. OnDoWork reads it from e.Argument and does
        /// nothing further if it is null or of another type. PortName is not read by a search, and
        /// DeviceType matters only for EOM_PROGRAM, which rejects anything other than ED_BLANK.
        /// </summary>
        public class StartParameter
        {
            private EOperatingModeType operatingMode = EOperatingModeType.EOM_IDLE;

            private string portName = string.Empty;

            private ProgressParameter.EDeviceType deviceType;
            
            public StartParameter()
            {

            }
            public StartParameter(EOperatingModeType operatingModeIn)
            {
                operatingMode = operatingModeIn;
            }

            public EOperatingModeType OperatingMode
            {
                get { return operatingMode; }
                set { operatingMode = value; }
            }
            public string PortName
            {
                get { return portName; }
                set { portName = value; }
            }
            public ProgressParameter.EDeviceType DeviceType
            {
                get { return deviceType; }
                set { deviceType = value; }
            }

        }

        /// <summary>
        /// Carried as UserState with each progress report. Operations set only the fields that fit
        /// their mode and leave the rest null or default; the firmware upload sends one with no
        /// fields set. OperatingMode is filled in by OnProgressChanged from the current run, not by
        /// the operations.
        /// </summary>
        public class ProgressParameter
        {
            private EOperatingModeType operatingMode = EOperatingModeType.EOM_IDLE;

            public string portName;
            public Norvebex.EBluetoothMode bluetoothStatus = Norvebex.EBluetoothMode.EBM_UNKNOWN;
            /// <summary>
            /// ED_BLANK marks a port found by the boot scan, and ED_PROGRAMMED marks one found
            /// among the ports listed by Norvebex.
            /// </summary>
            public enum EDeviceType
            {
                ED_BLANK,
                ED_PROGRAMMED,

                ED_MIN = ED_BLANK,
                ED_MAX = ED_PROGRAMMED,
            }

            public EDeviceType deviceType;
            public string firmwareVersion;
            public string serialNumber;

            public ProgressParameter()
            {

            }

            public EOperatingModeType OperatingMode
            {
                get { return operatingMode; }
                set { operatingMode = value; }
            }
        }

        /// <summary>
        /// Final state of one run. result defaults to ERC_OK, which is what a run with a missing
        /// start parameter reports. cancelled is set only when cancellation was requested by the
        /// time the operation returned.
        /// </summary>
        public class CompletedParameter
        {
            private EOperatingModeType operatingMode = EOperatingModeType.EOM_IDLE;

            public bool cancelled;
            public EResultCodeType result;

            public CompletedParameter()
            {

            }

            public EOperatingModeType OperatingMode
            {
                get { return operatingMode; }
                set { operatingMode = value; }
            }
        }

        /// <summary>
        /// Both flags must be set, otherwise BackgroundWorker throws InvalidOperationException from
        /// ReportProgress and CancelAsync.
        /// </summary>
        public ProgrammerWorker() : base()
        {
            this.WorkerSupportsCancellation = true;
            this.WorkerReportsProgress = true;
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            EResultCodeType result = EResultCodeType.ERC_OK;

            completed = new CompletedParameter();

            // Raises any DoWork handlers before the start parameter is read and the operation
            // runs.
            base.OnDoWork(e);

            StartParameter startParameter = e.Argument as StartParameter;

            // With no usable argument the run ends here: completed keeps mode EOM_IDLE and result
            // ERC_OK, no device is created, and the completion handler still receives it.
            if (startParameter == null)
            {
                return;
            }

            completed.OperatingMode = startParameter.OperatingMode;

            try
            {
                // A fresh device object for each run; every operation method below reaches the
                // board through this field.
                device = new Atmel();
                switch (startParameter.OperatingMode)
                {
                    case EOperatingModeType.EOM_SEARCH:
                        result = OperationDeviceSearch();
                        break;

                    case EOperatingModeType.EOM_REBOOT:
                        result = OperationRebootDevice(startParameter.PortName);
                        break;

                    case EOperatingModeType.EOM_PROGRAM:
                        result = OperationProgramDevice(startParameter.PortName, startParameter.DeviceType);
                        break;

                    case EOperatingModeType.EOM_SET_TIME:
                        result = OperationSyncTime(startParameter.PortName);
                        break;
                }
            }
            catch(Exception)
            {
                // Exceptions are swallowed here, so RunWorkerCompletedEventArgs.Error stays null
                // and the failure is visible only through completed.result.
                result = EResultCodeType.ERC_FAILED;
            }
            finally
            {
                // Disposing and nulling in finally releases the device on every path, whether the
                // operation returned or threw.
                if (device != null)
                {
                    device.Dispose();
                    device = null;
                }
            }

            // If an operation throws, the result is ERC_FAILED.
            completed.result = result;

            // Cancellation is checked only after the operation returns. A search stops early on
            // it, but reboot, programming and time sync run to completion. Setting e.Cancel makes
            // the completed event report Cancelled, while result keeps the operation's own code,
            // e.g. ERC_CANCELLED from a search or ERC_OK from a finished reboot.
            if (CancellationPending)
            {
                e.Cancel = true;
                completed.cancelled = true;
            }
        }

        /// <summary>
        /// Runs on the thread that started the worker. Every ReportProgress call in this class
        /// passes a ProgressParameter, which the cast relies on.
        /// </summary>
        protected override void OnProgressChanged(ProgressChangedEventArgs e)
        {
            base.OnProgressChanged(e);

            ProgressParameter p = e.UserState as ProgressParameter;
            // Stamps the current run's mode onto each report so MainForm can tell which operation
            // the percentage belongs to.
            p.OperatingMode = completed.OperatingMode;
            MainForm.Instance.ProgrammerProgressChanged(e.ProgressPercentage, p);
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            base.OnRunWorkerCompleted(e);
            // Passes the same completed object that OnDoWork filled in, so its cancelled flag
            // agrees with the event args' Cancelled.
            MainForm.Instance.ProgrammerCompleted(completed);
        }

        /// <summary>
        /// Reports at most one port. It reports the first port from the boot scan as a blank
        /// device, or, only if the scan found none, the first Norvebex port as a programmed device
        /// with its firmware version, serial number and Bluetooth status.
        /// </summary>
        private EResultCodeType OperationDeviceSearch()
        {
            List<string> boot = new List<string>();
            List<string> programmed = new List<string>();
            string firmwareVersion = null;
            string serialNumber = null;
            Norvebex.EBluetoothMode bluetoothStatus = Norvebex.EBluetoothMode.EBM_UNKNOWN;

            boot = device.Boot_Scan();
            // Trimming to one entry means only the first port found is ever reported, e.g. a scan
            // returning three ports leaves boot holding just the first.
            if (boot.Count > 1)
            {
                boot.RemoveRange(1, boot.Count - 1);
            }

            // Programmed ports are looked up only when no device answered the boot scan, so the
            // two lists never both hold a port.
            if (boot.Count == 0)
            {
                programmed = Norvebex.GetNorvebexComPortNames();
                if (programmed.Count > 1)
                {
                    programmed.RemoveRange(1, programmed.Count - 1);
                }
            }

            // total is 0 or 1. When it is 0 neither loop runs, so the divisions below never divide
            // by zero; when it is 1, the single report carries 100 percent.
            int total = boot.Count + programmed.Count;

            for (int i = 0; i < boot.Count; i++)
            {
                // Cancellation is checked before each report, returning ERC_CANCELLED without
                // reporting that port.
                if (CancellationPending)
                {
                    return EResultCodeType.ERC_CANCELLED;
                }

                int progressPercentage = 100 * (i + 1) / total;
                ProgressParameter progressParameter = new ProgressParameter();
                progressParameter.portName = boot[i];
                // firmwareVersion is still null here; a blank device has no version to show.
                progressParameter.firmwareVersion = firmwareVersion;
                progressParameter.deviceType = ProgressParameter.EDeviceType.ED_BLANK;
                ReportProgress(progressPercentage, progressParameter);

                // Pauses one second after each blank-device report before the search returns.
                Thread.Sleep(1000);
            }

            for (int i = 0; i < programmed.Count; i++)
            {
                if (CancellationPending)
                {
                    return EResultCodeType.ERC_CANCELLED;
                }

                // These queries use programmed[0]. The list holds at most one port, so this is the
                // same port as programmed[i].
                firmwareVersion = Norvebex.GetFirmwareVersion(programmed[0]);
                serialNumber = Norvebex.GetSerialNumber(programmed[0]);
                bluetoothStatus = Norvebex.GetBluetoothStatus(programmed[0]);

                // Continues the percentage after the blank ports, e.g. boot.Count 0, total 1 and i
                // 0 give 100 * 1 / 1 = 100.
                int progressPercentage = 100 * (boot.Count + i + 1) / total;
                ProgressParameter progressParameter = new ProgressParameter();
                progressParameter.portName = programmed[i];
                progressParameter.firmwareVersion = firmwareVersion;
                progressParameter.serialNumber = serialNumber;
                progressParameter.bluetoothStatus = bluetoothStatus;
                progressParameter.deviceType = ProgressParameter.EDeviceType.ED_PROGRAMMED;
                ReportProgress(progressPercentage, progressParameter);
            }

            return EResultCodeType.ERC_OK;
        }

        /// <summary>
        /// Asks Norvebex to reboot the board, then only reports progress for about five seconds
        /// without contacting it. A refused reboot returns ERC_FAILED with no progress.
        /// </summary>
        private EResultCodeType OperationRebootDevice(string portName)
        {
            if (Norvebex.Reboot(portName))
            {
                // Ten steps at 0, 500, ... 4500 ms report 0, 10, ... 90 percent, e.g. i = 2500
                // gives 2500 * 100 / 5000 = 50. The loop never reports 100 and is not stopped by
                // cancellation.
                for (int i = 0; i < 5000; i += 500)
                {
                    int progressPercentage = Math.Min(i * 100 / 5000, 100);

                    ProgressParameter progressParameter = new ProgressParameter();
                    progressParameter.portName = portName;
                    progressParameter.deviceType = ProgressParameter.EDeviceType.ED_BLANK;
                    ReportProgress(progressPercentage, progressParameter);

                    Thread.Sleep(500);
                }
            }
            else
            {
                return EResultCodeType.ERC_FAILED;
            }
            return EResultCodeType.ERC_OK;
        }

        /// <summary>
        /// Sends the low-level init applet to a board in boot mode and runs it once. The steps must
        /// stay in this order: the applet is written before its mailbox, and the mailbox before Go,
        /// since Go starts the applet with whatever the mailbox holds.
        /// </summary>
        private EResultCodeType LowLevelInitDevice(SerialPort serialPort)
        {
            Atmel.EResultType result;
            
            byte[] appletLowLevelInitBytes = device.LoadApplet(Atmel.EAppletType.EA_LOW_LEVEL_INIT);
            if (appletLowLevelInitBytes == null)
            {
                return EResultCodeType.ERC_LOAD_APPLET_FAIL;
            }

            result = device.WriteApplet(serialPort, appletLowLevelInitBytes);
            if (result != Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_WRITE_APPLET_FAIL;
            }

            // Every init parameter is sent as zero; only the command field selects EAC_INIT.
            Atmel.LowLevelInitMailBox mailBox = new Atmel.LowLevelInitMailBox(device);
            mailBox.parameters.header.command = (uint)Atmel.EAppletCommandType.EAC_INIT;
            mailBox.parameters.header.status = 0;
            mailBox.parameters.body.comType = 0;
            mailBox.parameters.body.crystalFreq = 0;
            mailBox.parameters.body.extClk = 0;
            mailBox.parameters.body.mode = 0;
            mailBox.parameters.body.traceLevel = 0;
            result = mailBox.Write(serialPort);
            if (result != Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_WRITE_MAILBOX_FAIL;
            }

            result = device.Go(serialPort);
            if (result != Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_GO_FAIL;
            }

            // Each poll waits up to 500 ms. ER_STILL_RUNNING keeps polling with no overall limit,
            // ER_COMPLETED ends the wait, and any other result returns ERC_COMPLETED_FAIL.
            while (true)
            {
                result = device.Test_For_Go_Completed(serialPort, 500);
                if (result == Atmel.EResultType.ER_COMPLETED)
                {
                    break;
                }

                if (result != Atmel.EResultType.ER_STILL_RUNNING)
                {
                    return EResultCodeType.ERC_COMPLETED_FAIL;
                }
            }

            return EResultCodeType.ERC_OK;
        }

        /// <summary>
        /// Flashes firmware onto a blank board. Non-blank boards are rejected before the port is
        /// opened, and a port that fails to open returns ERC_BAD_PORT at once; both cases skip the
        /// two-second wait at the end.
        /// </summary>
        private EResultCodeType OperationProgramDevice(string portName, ProgressParameter.EDeviceType deviceType)
        {
            EResultCodeType returnValue = EResultCodeType.ERC_OK;
            SerialPort serialPort = null;

            if (deviceType != ProgressParameter.EDeviceType.ED_BLANK)
            {
                return EResultCodeType.ERC_FAILED;
            }

            try
            {
                device.Boot_Open(portName, out serialPort);

                if (serialPort == null)
                {
                    return EResultCodeType.ERC_BAD_PORT;
                }

                // MUST call LowLevelInit.  In Atmel Dataflash Boot Program, initialization of the clock
                // and the SPI to talk to the DataFlash is done via an applet which must be written and run.
                returnValue = LowLevelInitDevice(serialPort);
                // Each stage runs only if the previous one returned ERC_OK, so returnValue holds
                // either the first failing stage's code or ERC_OK.
                if (returnValue == EResultCodeType.ERC_OK)
                {
                    returnValue = UploadFirmware(serialPort);
                    if (returnValue == EResultCodeType.ERC_OK)
                    {
                        // "Run" is to write and run the applet which transfers the application binary from the DataFlash to RAM and runs it.
                        returnValue = ResetAndGo(serialPort);
                    }
                }

                // An exception from a stage or from Boot_Close is swallowed below, and returnValue
                // then holds the last code assigned before it.
                device.Boot_Close(serialPort);
            }
            catch
            {
                // If the ResetAndGo() succeeded, a side effect is that the port will not open, causing an exception.
                // In this case, we have already closed the port so we just ignore the exception and move on, otherwise
                // we will leave the port open if the Boot_Close() is allowed to throw the exception.
            }

            // Wait 2000ms, because the new application will not be available for connecting until this is done.
            DateTime waitUntil = DateTime.Now;
            waitUntil = waitUntil.AddMilliseconds(2000);
            while (DateTime.Now < waitUntil)
            {
                Thread.Sleep(10);
            }

            return returnValue;
        }

        /// <summary>
        /// Runs the FLASH applet's init and reads back the RAM buffer the applet offers. It then
        /// streams the binary named in the ini file through that buffer: each chunk is written to
        /// the buffer, and an EAC_WRITE command tells the applet to program it at the next flash
        /// offset. After the last chunk it sets the boot-mode GPNVM bit.
        /// </summary>
        private EResultCodeType UploadFirmware(SerialPort serialPort)
        {
            // Build the FLASH applet
            Atmel.EResultType result;

            byte[] appletFlash = device.LoadApplet(Atmel.EAppletType.EA_FLASH);
            if (appletFlash == null)
            {
                return EResultCodeType.ERC_LOAD_APPLET_FAIL;
            }

            result = device.WriteApplet(serialPort, appletFlash);
            if (result != Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_WRITE_APPLET_FAIL;
            }

            // Write the FLASH programming applet's mail box
            Atmel.FlashMailBox mailBox = new Atmel.FlashMailBox(device);
            mailBox.parameters.header.command = (uint)Atmel.EAppletCommandType.EAC_INIT;
            mailBox.parameters.header.status = 0;
            mailBox.parameters.initCommandIn.bank = 0;
            mailBox.parameters.initCommandIn.comType = 0;
            mailBox.parameters.initCommandIn.traceLevel = 0;
            result = mailBox.Write(serialPort);
            if (result != Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_WRITE_MAILBOX_FAIL;
            }

            result = device.Go(serialPort);
            if (result != Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_GO_FAIL;
            }

            while (true)
            {
                result = device.Test_For_Go_Completed(serialPort, 500);
                if (result == Atmel.EResultType.ER_COMPLETED)
                {
                    break;
                }

                if (result != Atmel.EResultType.ER_STILL_RUNNING)
                {
                    return EResultCodeType.ERC_COMPLETED_FAIL;
                }
            }

            // Read back the init command result
            if (mailBox.Read(serialPort) != Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_FAILED;
            }

            // bufferAddress and bufferSize come from the init command's output in the read-back
            // mailbox. They fix where each chunk is placed and the largest chunk size.
            uint flashMemoryOffset = 0;
            uint bufferAddress = mailBox.parameters.initCommandOut.bufferAddress;
            uint bufferSize = mailBox.parameters.initCommandOut.bufferSize;

            // Falls back to MainForm.DefaultBinaryPath when the ini file has no entry.
            string binaryPath = IniFile.ReadString(IniFile.MAIN_FORM, IniFile.BINARY_PATH, MainForm.DefaultBinaryPath);
            long fileLength = 0;
            long fileTotalBytesRead = 0;
            int lastProgress = -1;
            try
            {
                System.IO.FileInfo fi = new FileInfo(binaryPath);
                // A missing or unreadable file ends the upload with ERC_BAD_FILE before anything
                // is written to flash.
                fileLength = fi.Length;
            }
            catch (Exception)
            {
                return EResultCodeType.ERC_BAD_FILE;
            }

            // Read the binary data from file in chunks, program it, and update the progress.
            try
            {
                using (System.IO.FileStream fs = new FileStream(binaryPath, FileMode.Open))
                {
                    using (System.IO.BinaryReader br = new BinaryReader(fs))
                    {
                        while (true)
                        {
                            // Read a chunk
                            byte[] chunk = br.ReadBytes((int)bufferSize);
                            // ReadBytes returns fewer than bufferSize bytes for the last chunk and
                            // an empty array once the file is exhausted; the empty read is what
                            // ends the loop.
                            fileTotalBytesRead += chunk.Length;

                            // Tell the UI about our progress
                            int progress = (int)Math.Min((fileTotalBytesRead * 100) / fileLength, 100);
                            // Progress is the running byte count over the file length, reported
                            // only when the whole percent changes. E.g. a 10000-byte file with a
                            // 4096-byte buffer reports 40, 81 and 100, and the final empty read
                            // computes 100 again without reporting it. An empty file divides by
                            // zero here, and the outer catch returns ERC_FAILED.
                            if (progress != lastProgress)
                            {
                                ProgressParameter p = new ProgressParameter();
                                ReportProgress(progress, p);
                            }
                            lastProgress = progress;

                            // Check for end-of-file
                            if (chunk.Length == 0)
                            {
                                break;
                            }

                            // Write the chunk into the applet
                            device.Boot_Write_Data(serialPort, bufferAddress, chunk);

                            // FLASH applet's mailBox
                            mailBox.parameters.header.command = (uint)Atmel.EAppletCommandType.EAC_WRITE;
                            mailBox.parameters.header.status = 0;
                            mailBox.parameters.writeCommandIn.bufferAddr = bufferAddress;
                            mailBox.parameters.writeCommandIn.bufferSize = (uint)chunk.Length;
                            // memoryOffset advances by each chunk's length, so chunks land back to
                            // back in flash, e.g. at 0, 4096 and 8192 for the example above.
                            mailBox.parameters.writeCommandIn.memoryOffset = flashMemoryOffset;
                            result = mailBox.Write(serialPort);
                            if (result != Atmel.EResultType.ER_SUCCESS)
                            {
                                return EResultCodeType.ERC_WRITE_MAILBOX_FAIL;
                            }

                            // Write goes so the applet sees new mailbox values
                            result = device.Go(serialPort);
                            if (result != Atmel.EResultType.ER_SUCCESS)
                            {
                                return EResultCodeType.ERC_GO_FAIL;
                            }

                            // Check for operation completion
                            while (true)
                            {
                                result = device.Test_For_Go_Completed(serialPort, 500);
                                if (result == Atmel.EResultType.ER_COMPLETED)
                                {
                                    break;
                                }

                                if (result != Atmel.EResultType.ER_STILL_RUNNING)
                                {
                                    return EResultCodeType.ERC_COMPLETED_FAIL;
                                }
                            }

                            // Advanced only after the applet confirms the write, since every error
                            // path returns before reaching here.
                            flashMemoryOffset += (uint)chunk.Length;
                        }

                        // Perform the GPNVM programming
                        mailBox.parameters.header.command = (uint)Atmel.EAppletCommandType.EAC_GPNVM;
                        mailBox.parameters.header.status = 0;
                        // Sets the GPNVM boot-mode bit after all data is programmed; ResetAndGo
                        // sends the same command again through its own applet.
                        mailBox.parameters.gpnvmCommandIn.action = (uint)Atmel.EGpnvmModeType.EGM_SET;
                        mailBox.parameters.gpnvmCommandIn.bitsOfNVM = (uint)Atmel.EGpnvmBitIndexType.EGBI_1_BOOT_MODE;
                        result = mailBox.Write(serialPort);
                        if (result != Atmel.EResultType.ER_SUCCESS)
                        {
                            return EResultCodeType.ERC_WRITE_MAILBOX_FAIL;
                        }

                        result = device.Go(serialPort);
                        if (result != Atmel.EResultType.ER_SUCCESS)
                        {
                            return EResultCodeType.ERC_GO_FAIL;
                        }

                        // Check for operation completion
                        while (true)
                        {
                            result = device.Test_For_Go_Completed(serialPort, 500);
                            if (result == Atmel.EResultType.ER_COMPLETED)
                            {
                                break;
                            }

                            if (result != Atmel.EResultType.ER_STILL_RUNNING)
                            {
                                return EResultCodeType.ERC_COMPLETED_FAIL;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any I/O or port exception during streaming becomes ERC_FAILED; the using blocks
                // still close the file.
                return EResultCodeType.ERC_FAILED;
            }

            return EResultCodeType.ERC_OK;
        }

        /// <summary>
        /// Loads and runs the reset-and-go applet with the same zeroed init mailbox used for
        /// flashing. It then sends EAC_GPNVM and EAC_RESET_AND_GO in that order, each started by
        /// its own Go.
        /// </summary>
        private EResultCodeType ResetAndGo(SerialPort serialPort)
        {
            Atmel.EResultType result = Atmel.EResultType.ER_SUCCESS;

            // Write the reset-and-go applet
            byte[] appletRunBytes = device.LoadApplet(Atmel.EAppletType.EA_RESET_AND_GO);
            if (appletRunBytes == null)
            {
                return EResultCodeType.ERC_LOAD_APPLET_FAIL;
            }

            result = device.WriteApplet(serialPort, appletRunBytes);
            if (result != Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_WRITE_APPLET_FAIL;
            }

            // Write the applet's mail box
            Atmel.FlashMailBox mailBox = new Atmel.FlashMailBox(device);
            mailBox.parameters.header.command = (uint)Atmel.EAppletCommandType.EAC_INIT;
            mailBox.parameters.header.status = 0;
            mailBox.parameters.initCommandIn.bank = 0;
            mailBox.parameters.initCommandIn.comType = 0;
            mailBox.parameters.initCommandIn.traceLevel = 0;
            result = mailBox.Write(serialPort);
            if (result != Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_WRITE_MAILBOX_FAIL;
            }

            result = device.Go(serialPort);
            if (result != Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_GO_FAIL;
            }

            // Check for operation completion
            while (true)
            {
                result = device.Test_For_Go_Completed(serialPort, 500);
                if (result == Atmel.EResultType.ER_COMPLETED)
                {
                    break;
                }

                if (result != Atmel.EResultType.ER_STILL_RUNNING)
                {
                    return EResultCodeType.ERC_COMPLETED_FAIL;
                }
            }

            // Perform the GPNVM programming and wait for the device to confirm it,
            // because it may take a while.
            mailBox.parameters.header.command = (uint)Atmel.EAppletCommandType.EAC_GPNVM;
            mailBox.parameters.header.status = 0;
            mailBox.parameters.gpnvmCommandIn.action = (uint)Atmel.EGpnvmModeType.EGM_SET;
            mailBox.parameters.gpnvmCommandIn.bitsOfNVM = (uint)Atmel.EGpnvmBitIndexType.EGBI_1_BOOT_MODE;
            result = mailBox.Write(serialPort);
            if (result != Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_WRITE_MAILBOX_FAIL;
            }

            result = device.Go(serialPort);
            if (result != Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_GO_FAIL;
            }

            // Check for operation completion
            while (true)
            {
                result = device.Test_For_Go_Completed(serialPort, 500);
                if (result == Atmel.EResultType.ER_COMPLETED)
                {
                    break;
                }

                if (result != Atmel.EResultType.ER_STILL_RUNNING)
                {
                    return EResultCodeType.ERC_COMPLETED_FAIL;
                }
            }

            // Write the command to run the application.
            mailBox.parameters.header.command = (uint)Atmel.EAppletCommandType.EAC_RESET_AND_GO;
            // Only the command changes; the GPNVM fields from the previous command are still set
            // in parameters when this mailbox is written.
            mailBox.parameters.header.status = 0;
            result = mailBox.Write(serialPort);
            if (result != Atmel.EResultType.ER_SUCCESS)
            {
                return EResultCodeType.ERC_WRITE_MAILBOX_FAIL;
            }

            // Don't check the result, because the response will always fail
            // even though the command has done its job.
            device.Go(serialPort);

            // ERC_OK here means only that the run command was written and started; whether the
            // application came up is not checked.
            return EResultCodeType.ERC_OK;
        }

        /// <summary>
        /// Returns ERC_FAILED only when Norvebex.SyncTime reports failure. On success it shows about
        /// one second of progress.
        /// </summary>
        private EResultCodeType OperationSyncTime(string portName)
        {
            EResultCodeType returnValue;

            // Progress is shown only after SyncTime has already returned: ten steps of 100 ms
            // report 0 through 90 percent, e.g. i = 300 gives 300 * 100 / 1000 = 30.
            if (Norvebex.SyncTime(portName))
            {
                for (int i = 0; i < 1000; i += 100)
                {
                    int progressPercentage = Math.Min(i * 100 / 1000, 100);

                    ProgressParameter progressParameter = new ProgressParameter();
                    progressParameter.portName = portName;
                    progressParameter.deviceType = ProgressParameter.EDeviceType.ED_BLANK;
                    ReportProgress(progressPercentage, progressParameter);

                    Thread.Sleep(100);
                }
                returnValue = EResultCodeType.ERC_OK;
            }
            else
            {
                returnValue = EResultCodeType.ERC_FAILED;
            }
            return returnValue;
        }
    }
}
