/*
 * Finds a device's COM ports through the Windows registry and talks to it over a serial line with
 * short text commands. GetComPortNames matches device keys by vendor and product ID, reads their
 * port names and keeps only those the system lists right now; the two wrappers supply fixed ID
 * pairs. Each command method takes one port name, opens the port afresh, sends one command, reads
 * the reply up to '>' and closes it, so calls share no state. Every failure, a 500 ms timeout
 * included, is caught and returned as false, null or EBM_UNKNOWN.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Security;

using Microsoft.Win32;

namespace RenvaVio.NorvebexModel
{
    public class Norvebex
    {
        /// <summary>
        /// EBM_MIN and EBM_MAX are aliases that bound the range -1 to 1, so they equal EBM_UNKNOWN
        /// and EBM_ENABLED.
        /// </summary>
        public enum EBluetoothMode
        {
            EBM_MIN = -1,
            EBM_UNKNOWN = EBM_MIN,
            EBM_DISABLED = 0,
            EBM_ENABLED = 1,
            EBM_MAX = EBM_ENABLED
        }

        const UInt16 VID_NORVEBEX = 0x1781;
        const UInt16 PID_NORVEBEX = 0x0F1C;

        const UInt16 VID_ATMEL_SAM4S = 0x03eb;
        const UInt16 PID_ATMEL_SAM4S = 0x6124;

        const string REBOOT_CMD = "<001(BOOT)>";
        const string SERIAL_NUMBER_CMD = "<003()>";
        const string VERSION_CMD = "<006()>";
        const string TIME_DATE_CMD = "<008(";
        const string BLUETOOTH_CMD = "<148()>";

        /// <summary>
        /// Replies are checked by substring: success needs "(OK)" anywhere in the text read, and an
        /// error is any reply containing "(ERR".
        /// </summary>
        const string OK_REPLY = "(OK)";
        const string ERROR_REPLY = "(ERR";

        const char START_DATA_CHAR = '(';
        const char END_DATA_CHAR = ')';
        const char END_BLOCK_CHAR = '>';

        const string TIME_DATE_CMD_FORMAT = "{0:0000}-{1:00}-{2:00},{3:00}:{4:00}:{5:00}";

        public static List<string> GetNorvebexComPortNames()
        {
            return GetComPortNames(VID_NORVEBEX, PID_NORVEBEX);
        }

        public static List<string> GetAtmelComPortNames()
        {
            return GetComPortNames(VID_ATMEL_SAM4S, PID_ATMEL_SAM4S);
        }

        /// <summary>
        /// Returns a list that may be empty but is never null; a port named by several matching
        /// instances appears once per instance.
        /// </summary>
        public static List<string> GetComPortNames(UInt16 vid, UInt16 pid)
        {
            // Formats both IDs as four uppercase hex digits, so 0x0F1C becomes "0F1C". The '.'
            // matches any one character between the two IDs, and '^' without '$' lets longer key
            // names match too.
            Regex usbDeviceKey = new Regex(string.Format("^VID_{0:X4}.PID_{1:X4}", vid, pid), RegexOptions.IgnoreCase);
            List<string> portNameList = new List<string>();
            List<string> validPortNameList = new List<string>();

            try
            {
                // A missing Enum key makes enumKey null, so the first GetSubKeyNames throws. That
                // error, like denied access, lands in the outer catches, and names gathered before
                // the exception are kept.
                using (RegistryKey enumKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum"))
                foreach (string enumeratorName in enumKey.GetSubKeyNames())
                {
                    using (RegistryKey enumeratorKey = enumKey.OpenSubKey(enumeratorName))
                    {
                        foreach (string deviceName in enumeratorKey.GetSubKeyNames())
                        {
                            if (usbDeviceKey.Match(deviceName).Success)
                            {
                                using (RegistryKey deviceKey = enumeratorKey.OpenSubKey(deviceName))
                                {
                                    foreach (string instanceName in deviceKey.GetSubKeyNames())
                                    {
                                        // Per-instance try: an instance with no "Device
                                        // Parameters" key throws on parametersKey and is
                                        // skipped without ending the scan of its siblings.
                                        try
                                        {
                                            using (RegistryKey instanceKey = deviceKey.OpenSubKey(instanceName))
                                            {
                                                using (RegistryKey parametersKey = instanceKey.OpenSubKey("Device Parameters"))
                                                {
                                                    // A PortName value missing from the key adds null to
                                                    // the list, which the filter below drops.
                                                    portNameList.Add((string)parametersKey.GetValue("PortName"));
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (SecurityException)
            {
            }
            catch (Exception)
            {
            }

            // Return only valid COM-port names
            try
            {
                // Keeps only the names that SerialPort.GetPortNames reports at this moment. A
                // failure here returns an empty list rather than the unfiltered names.
                List<string> availablePortNameList = new List<string>(SerialPort.GetPortNames());
                foreach (string s in portNameList)
                {
                    if (availablePortNameList.Contains(s))
                    {
                        validPortNameList.Add(s);
                    }
                }
            }
            catch (Exception)
            {
                validPortNameList.Clear();
            }

            return validPortNameList;
        }

        /// <summary>
        /// Asks the device to reboot and returns true only when its reply contains "(OK)".
        /// </summary>
        public static bool Reboot(string portName)
        {
            bool status = false;

            try
            {
                using (SerialPort port = new SerialPort(portName))
                {
                    port.WriteTimeout = 500;
                    port.ReadTimeout = 500;
                    port.Open();
                    // Discards bytes already buffered, so the reply read below holds only the
                    // answer to this command.
                    port.ReadExisting();

                    // WriteLine appends the port's NewLine after the command. ReadTo then waits up
                    // to 500 ms for '>' and returns the text before it, so the '>' itself is never
                    // part of the reply.
                    port.WriteLine(REBOOT_CMD);
                    if (port.ReadTo(END_BLOCK_CHAR.ToString()).Contains(OK_REPLY))
                    {
                        status = true;
                    }

                    try
                    {
                        // Closing is guarded separately, so a failure while closing cannot turn a
                        // received OK into false; the using block disposes the port either way.
                        port.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
                status = false;
            }

            return status;
        }

        /// <summary>
        /// Sets the device clock to this computer's current local time and returns true only on an
        /// OK reply.
        /// </summary>
        public static bool SyncTime(string portName)
        {
            bool status = false;

            try
            {
                using (SerialPort port = new SerialPort(portName))
                {
                    port.WriteTimeout = 500;
                    port.ReadTimeout = 500;
                    port.Open();
                    port.ReadExisting();

                    // Compose a command
                    string cmd = TIME_DATE_CMD;
                    DateTime dt = DateTime.Now;
                    // Builds the command from local time, not UTC; at 9:05:07 on 5 March 2024 the
                    // command reads "<008(2024-03-05,09:05:07)>" with the date fields zero-padded,
                    // e.g. year 2024, month 03, day 05.
                    cmd += String.Format(TIME_DATE_CMD_FORMAT, dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
                    cmd += END_DATA_CHAR.ToString();
                    cmd += END_BLOCK_CHAR.ToString();

                    port.WriteLine(cmd);
                    // If nothing ending in '>' arrives within 500 ms, ReadTo throws
                    // TimeoutException and the outer catch reports false.
                    if (port.ReadTo(END_BLOCK_CHAR.ToString()).Contains(OK_REPLY))
                    {
                        status = true;
                    }

                    try
                    {
                        port.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
                status = false;
            }

            return status;
        }

        public static string GetSerialNumber(string portName)
        {
            string serialNumber = null;

            try
            {
                using (SerialPort port = new SerialPort(portName))
                {
                    port.WriteTimeout = 500;
                    port.ReadTimeout = 500;
                    port.Open();
                    port.ReadExisting();

                    port.WriteLine(SERIAL_NUMBER_CMD);
                    string reply = port.ReadTo(END_BLOCK_CHAR.ToString());
                    // An error reply yields null. Otherwise the serial number is the text between
                    // the first '(' and the last ')': a reply "<003(AB12)" gives "AB12", and
                    // "<003()" gives an empty string.
                    if (!reply.Contains(ERROR_REPLY))
                    {
                        int start = reply.IndexOf(START_DATA_CHAR);
                        int end = reply.LastIndexOf(END_DATA_CHAR);
                        if ((start >= 0) && (end >= 0) && (start < end))
                        {
                            serialNumber = reply.Substring(start + 1, end - start - 1);
                        }
                    }

                    try
                    {
                        port.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }

            // Null means the port could not be used, no answer came in time, the reply was an
            // error or it held no parenthesised data.
            return serialNumber;
        }

        /// <summary>
        /// Queries the Bluetooth mode; any failure gives EBM_UNKNOWN instead of an exception.
        /// </summary>
        public static EBluetoothMode GetBluetoothStatus(string portName)
        {
            EBluetoothMode bluetoothMode = EBluetoothMode.EBM_UNKNOWN;

            try
            {
                using (SerialPort port = new SerialPort(portName))
                {
                    port.WriteTimeout = 500;
                    port.ReadTimeout = 500;
                    port.Open();
                    port.ReadExisting();

                    port.WriteLine(BLUETOOTH_CMD);
                    string reply = port.ReadTo(END_BLOCK_CHAR.ToString());
                    if (!reply.Contains(ERROR_REPLY))
                    {
                        int start = reply.IndexOf(START_DATA_CHAR);
                        int end = reply.LastIndexOf(END_DATA_CHAR);
                        if ((start >= 0) && (end >= 0) && (start < end))
                        {
                            string mode = reply.Substring(start + 1, end - start - 1);
                            // Only the payload's first character decides: '0' means disabled, '1'
                            // enabled, and anything else stays EBM_UNKNOWN. An empty payload "()"
                            // throws on mode[0], and the catch below then also returns
                            // EBM_UNKNOWN.
                            switch (mode[0])
                            {
                                case '0':
                                    bluetoothMode = EBluetoothMode.EBM_DISABLED;
                                    break;

                                case '1':
                                    bluetoothMode = EBluetoothMode.EBM_ENABLED;
                                    break;
                            }
                        }
                    }

                    try
                    {
                        port.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }

            return bluetoothMode;
        }

        public static string GetFirmwareVersion(string portName)
        {
            string firmwareVersion = null;

            try
            {
                using (SerialPort port = new SerialPort(portName))
                {
                    port.WriteTimeout = 500;
                    port.ReadTimeout = 500;
                    port.Open();
                    port.ReadExisting();

                    port.WriteLine(VERSION_CMD);
                    string reply = port.ReadTo(END_BLOCK_CHAR.ToString());
                    // Parsed like the serial number: the text between the first '(' and the last
                    // ')', or null on an error, a timeout or a reply lacking either parenthesis.
                    if (!reply.Contains(ERROR_REPLY))
                    {
                        int start = reply.IndexOf(START_DATA_CHAR);
                        int end = reply.LastIndexOf(END_DATA_CHAR);
                        if ((start >= 0) && (end >= 0) && (start < end))
                        {
                            firmwareVersion = reply.Substring(start + 1, end - start - 1);
                        }
                    }

                    try
                    {
                        port.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }

            return firmwareVersion;
        }
    }
}
