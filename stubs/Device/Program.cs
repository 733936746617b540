// Stand-in device for RenvaVio: no Norvebex device is attached here, so this program plays one
// on a pseudo-terminal. It links the pty as the port named on its command line (/dev/ttyACM<n>,
// so it runs as root) and registers that name in Mono's registry (MONO_REGISTRY_PATH) under the
// USB VID/PID of its current mode, as Windows does for a real device:
//   application mode, VID 1781 PID 0F1C: the Norvebex text commands <001(BOOT)>, <003()>, <006()>,
//     <008(date,time)> and <148()>, each answered from the state given on the command line;
//   bootloader mode, VID 03EB PID 6124: the SAM-BA monitor commands T# N# V# w R S G, with SRAM
//     and flash kept in memory. G runs "the applet" by its mailbox command, whatever bytes were
//     written as the applet: 0 init, 2 write the buffer to flash, 6 GPNVM, 254 reset and go.
// It sends one "\n" each time the port is opened, so that Mono's SerialPort.ReadExisting returns.
// It runs until Ctrl-C or SIGTERM, then removes its link and its registry keys.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Mono.Unix;
using Mono.Unix.Native;

namespace RenvaVioDevice
{
    class Program
    {
        const string USAGE = "usage: RenvaVioDevice.exe --port /dev/ttyACM<n> [--mode app|boot] [--serial A1234]\n" +
                             "       [--firmware 2.0.1] [--bluetooth on|off] [--clock ok|err] [--flash-file flash.bin]\n" +
                             "       [--applet ok|hang|hang-first|mute] [--read ok|none] [--reboot ok|err]";

        const string ENUM_USB_KEY = @"SYSTEM\CurrentControlSet\Enum\USB\";
        const string APPLICATION_ID = "VID_1781&PID_0F1C";
        const string BOOTLOADER_ID = "VID_03EB&PID_6124";

        const uint SRAM_ADDR = 0x20000000;
        const uint FLASH_ADDR = 0x00400000;
        const uint MAILBOX_ADDR = 0x20000840;
        const uint BUFFER_ADDR = 0x20001000;
        const uint BUFFER_SIZE = 0x1000;
        const int BOOT_MODE_GPNVM_BIT = 1;

        readonly Dictionary<string, string> options;
        readonly string portName;
        readonly string instance;
        bool bootloader;
        PseudoTerminal terminal;

        readonly byte[] sram = new byte[0x28000];       // SAM4SD16: 160 KB SRAM
        readonly byte[] flash = new byte[0x100000];     // SAM4SD16: 1 MB flash
        int flashEnd;
        uint gpnvm;
        int appletRuns;
        bool mute;
        readonly List<byte> input = new List<byte>();

        static int Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (!args[i].StartsWith("--"))
                {
                    break;
                }
                options[args[i].Substring(2)] = args[i + 1];
            }
            if (!options.ContainsKey("port") || args.Length != options.Count * 2)
            {
                Console.Error.WriteLine(USAGE);
                return 2;
            }
            return new Program(options).Run();
        }

        Program(Dictionary<string, string> options)
        {
            this.options = options;
            portName = options["port"];
            instance = Path.GetFileName(portName);
            bootloader = Option("mode", "app") == "boot";
        }

        string Option(string name, string defaultValue)
        {
            string value;
            return options.TryGetValue(name, out value) ? value : defaultValue;
        }

        int Run()
        {
            PseudoTerminal pty;
            try
            {
                pty = new PseudoTerminal(portName);
            }
            catch (IOException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }

            UnixSignal[] signals = { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };
            using (pty)
            {
                terminal = pty;
                try
                {
                    Register();
                    Console.WriteLine("{0} -> {1}: {2}", portName, pty.SlaveName, Describe());

                    byte[] buffer = new byte[4096];
                    while (!signals[0].IsSet && !signals[1].IsSet)
                    {
                        int n = pty.Read(buffer, 100, delegate { input.Clear(); Send("\n"); });
                        for (int i = 0; i < n; i++)
                        {
                            input.Add(buffer[i]);
                        }
                        if (n > 0)
                        {
                            if (bootloader)
                            {
                                ProcessBootloaderInput();
                            }
                            else
                            {
                                ProcessApplicationInput();
                            }
                        }
                    }
                }
                finally
                {
                    DeleteKey(APPLICATION_ID);
                    DeleteKey(BOOTLOADER_ID);
                    Console.WriteLine("{0} removed", portName);
                }
            }
            return 0;
        }

        string Describe()
        {
            return bootloader ? "SAM-BA bootloader (blank)"
                              : string.Format("application, serial {0}, firmware {1}, Bluetooth {2}",
                                              Option("serial", "A1234"), Option("firmware", "2.0.1"), Option("bluetooth", "on"));
        }

        #region registry
        void Register()
        {
            DeleteKey(bootloader ? APPLICATION_ID : BOOTLOADER_ID);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ENUM_USB_KEY + (bootloader ? BOOTLOADER_ID : APPLICATION_ID) + "\\" + instance + "\\Device Parameters"))
            {
                key.SetValue("PortName", portName);
            }
        }

        void DeleteKey(string id)
        {
            Registry.LocalMachine.DeleteSubKeyTree(ENUM_USB_KEY + id + "\\" + instance, false);
        }

        void ChangeMode(bool toBootloader)
        {
            bootloader = toBootloader;
            input.Clear();
            Register();
            Console.WriteLine("{0} is now: {1}", portName, Describe());
        }
        #endregion

        #region application mode
        static readonly Regex COMMAND = new Regex(@"^<(\d{3})\((.*)\)>$");

        void ProcessApplicationInput()
        {
            int newLine;
            while ((newLine = input.IndexOf((byte)'\n')) >= 0)
            {
                string line = Encoding.ASCII.GetString(input.GetRange(0, newLine).ToArray()).Trim();
                input.RemoveRange(0, newLine + 1);
                if (line.Length == 0)
                {
                    continue;
                }
                Console.WriteLine("received {0}", line);

                Match match = COMMAND.Match(line);
                string code = match.Success ? match.Groups[1].Value : "000";
                string reply = match.Success ? Answer(code, match.Groups[2].Value) : "ERR";
                Send("<" + code + "(" + reply + ")>");

                if (match.Success && code == "001" && reply == "OK")
                {
                    // Rebooted into the boot program: the firmware is gone.
                    Array.Clear(flash, 0, flash.Length);
                    flashEnd = 0;
                    gpnvm = 0;
                    ChangeMode(true);
                    return;
                }
            }
        }

        string Answer(string code, string data)
        {
            switch (code)
            {
                case "001":
                    return data == "BOOT" && Option("reboot", "ok") == "ok" ? "OK" : "ERR";
                case "003":
                    return Option("serial", "A1234");
                case "006":
                    return Option("firmware", "2.0.1");
                case "148":
                    return Option("bluetooth", "on") == "on" ? "1" : "0";
                case "008":
                    DateTime time;
                    if (!DateTime.TryParseExact(data, "yyyy-MM-dd,HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                    {
                        Console.WriteLine("clock: '{0}' is not a date and time", data);
                        return "ERR";
                    }
                    Console.WriteLine("clock set to {0:yyyy-MM-dd HH:mm:ss}", time);
                    return Option("clock", "ok") == "ok" ? "OK" : "ERR";
                default:
                    return "ERR";
            }
        }
        #endregion

        #region bootloader mode
        void ProcessBootloaderInput()
        {
            while (true)
            {
                if (mute)
                {
                    input.Clear();
                    return;
                }
                // Line ends between commands are ignored.
                while (input.Count > 0 && (input[0] == '\n' || input[0] == '\r'))
                {
                    input.RemoveAt(0);
                }
                int hash = input.IndexOf((byte)'#');
                if (hash < 0)
                {
                    return;
                }
                string command = Encoding.ASCII.GetString(input.GetRange(0, hash).ToArray());
                if (command.Length == 0)
                {
                    input.RemoveAt(0);
                    continue;
                }
                string[] arguments = command.Substring(1).Split(',');
                uint address = arguments[0].Length > 0 ? Convert.ToUInt32(arguments[0], 16) : 0;
                int length = arguments.Length > 1 ? Convert.ToInt32(arguments[1], 16) : 0;

                if (command[0] == 'S')
                {
                    // The program sends "S<addr>,<len>#\n", then the bytes.
                    int start = hash + 1;
                    if (input.Count > start && input[start] == '\n')
                    {
                        start++;
                    }
                    if (input.Count < start + length)
                    {
                        return;
                    }
                    WriteMemory(address, input.GetRange(start, length).ToArray());
                    input.RemoveRange(0, start + length);
                    continue;
                }
                input.RemoveRange(0, hash + 1);

                switch (command[0])
                {
                    case 'T':
                        Send("\n\r>");
                        break;
                    case 'N':
                        Send("\n\r");
                        break;
                    case 'V':
                        Send("v2.18 stand-in\n\r");
                        break;
                    case 'w':
                        // This stub answers w with four raw bytes even after T#; a real SAM-BA
                        // monitor in terminal mode answers with the word as hex text.
                        Send(ReadMemory(address, 4));
                        break;
                    case 'R':
                        if (Option("read", "ok") == "ok")
                        {
                            Send(ReadMemory(address, length));
                        }
                        break;
                    case 'G':
                        // The address given with G is ignored here, whereas a real SAM-BA monitor
                        // branches to the code at that address.
                        RunApplet();
                        break;
                }
                if (!bootloader)
                {
                    return;
                }
            }
        }

        byte[] Memory(uint address, out int offset)
        {
            if (address >= SRAM_ADDR && address - SRAM_ADDR < sram.Length)
            {
                offset = (int)(address - SRAM_ADDR);
                return sram;
            }
            if (address >= FLASH_ADDR && address - FLASH_ADDR < flash.Length)
            {
                offset = (int)(address - FLASH_ADDR);
                return flash;
            }
            offset = 0;
            return null;
        }

        void WriteMemory(uint address, byte[] bytes)
        {
            int offset;
            byte[] memory = Memory(address, out offset);
            if (memory != null)
            {
                Array.Copy(bytes, 0, memory, offset, Math.Min(bytes.Length, memory.Length - offset));
            }
        }

        byte[] ReadMemory(uint address, int length)
        {
            int offset;
            byte[] memory = Memory(address, out offset);
            byte[] bytes = new byte[length];
            if (memory != null)
            {
                Array.Copy(memory, offset, bytes, 0, Math.Min(length, memory.Length - offset));
            }
            return bytes;
        }

        uint Word(uint address)
        {
            return BitConverter.ToUInt32(ReadMemory(address, 4), 0);
        }

        void SetWord(uint address, uint value)
        {
            WriteMemory(address, BitConverter.GetBytes(value));
        }

        void RunApplet()
        {
            // hang: no applet completes; hang-first: the first one (the low-level init) does not;
            // mute: the first one never hands back to the monitor, which answers nothing more.
            string applet = Option("applet", "ok");
            appletRuns++;
            if (applet == "hang" || (applet == "hang-first" && appletRuns == 1))
            {
                return;
            }
            if (applet == "mute")
            {
                mute = true;
                return;
            }

            uint command = Word(MAILBOX_ADDR);
            uint status = 0;
            switch (command)
            {
                case 0:     // init: flash size, RAM buffer address and size
                    SetWord(MAILBOX_ADDR + 8, (uint)flash.Length);
                    SetWord(MAILBOX_ADDR + 12, BUFFER_ADDR);
                    SetWord(MAILBOX_ADDR + 16, BUFFER_SIZE);
                    break;

                case 2:     // write: buffer address, size, flash offset
                    uint bufferAddress = Word(MAILBOX_ADDR + 8);
                    int size = (int)Word(MAILBOX_ADDR + 12);
                    uint flashOffset = Word(MAILBOX_ADDR + 16);
                    WriteMemory(FLASH_ADDR + flashOffset, ReadMemory(bufferAddress, size));
                    flashEnd = Math.Max(flashEnd, (int)flashOffset + size);
                    SetWord(MAILBOX_ADDR + 8, (uint)size);
                    break;

                case 6:     // GPNVM: action (1 set, 0 clear), bit
                    uint bit = 1u << (int)Word(MAILBOX_ADDR + 12);
                    gpnvm = Word(MAILBOX_ADDR + 8) == 1 ? gpnvm | bit : gpnvm & ~bit;
                    break;

                case 254:   // reset and go
                    string flashFile = Option("flash-file", "flash.bin");
                    File.WriteAllBytes(flashFile, ReadMemory(FLASH_ADDR, flashEnd));
                    Console.WriteLine("reset: {0} bytes of flash written to {1}", flashEnd, flashFile);
                    break;

                default:
                    status = 1;
                    break;
            }
            SetWord(MAILBOX_ADDR + 4, status);
            SetWord(MAILBOX_ADDR, ~command);

            if (command == 254 && (gpnvm & (1u << BOOT_MODE_GPNVM_BIT)) != 0)
            {
                ChangeMode(false);
            }
        }
        #endregion

        void Send(string text)
        {
            Send(Encoding.ASCII.GetBytes(text));
        }

        void Send(byte[] bytes)
        {
            terminal.Write(bytes);
        }
    }
}
