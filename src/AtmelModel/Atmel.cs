/*
 * Drives a chip's serial boot monitor from a host serial port by sending short ASCII commands and
 * then raw bytes or raw replies. Boot_Scan and Boot_Open find and open a port that answers the
 * monitor handshake. The caller owns that port, passes it to every other call, and releases it
 * with Boot_Close. A typical session uses LoadApplet and WriteApplet to place an embedded applet
 * image in RAM, fills a mailbox struct and writes it to the mailbox address, then calls Go
 * followed by repeated Test_For_Go_Completed. Go and Test_For_Go_Completed share the saved command
 * word and start time, so Go must run first.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RenvaVio.NorvebexModel;
using RenvaVio.ResourceModel;
using System.IO.Ports;
using System.Threading;

namespace RenvaVio.AtmelModel
{
    /// <summary>
    /// Holds no port of its own: each boot method works on the SerialPort it is given. The only
    /// state kept between calls is the Go bookkeeping (lastGoCommand, lastGoTime).
    /// </summary>
    class Atmel : IDisposable
    {
        #region Atmel applet names 
        /// <summary>
        /// LoadApplet appends these file names to AppletInternalFolder to form the embedded
        /// resource name.
        /// </summary>
        private const String APPLET_FLASH = "applet-flash-sam4sd16.bin";
        private const String APPLET_LOW_LEVEL_INIT = "applet-lowlevelinit-sam4sd16.bin";
        private const String APPLET_NAND_FLASH = "applet-nandflash-sam4sd16.bin";
        private const String APPLET_RESET_AND_GO = "applet-resetandgo-sam4sd16.bin";
        #endregion

        #region Atmel mailbox Bootstrap Port Commands

        /// <summary>
        /// Selects which applet file LoadApplet fetches. Any value outside these four makes
        /// LoadApplet return null.
        /// </summary>
        public enum EAppletType
        {
            EA_LOW_LEVEL_INIT = 0,
            EA_FLASH,
            EA_NAND_FLASH,
            EA_RESET_AND_GO
        } ;

        public enum EAppletLinkType
        {
            EAL_USB = 0,
            EAL_DBGU,
            EAL_JTAG
        } ;

        public enum ETraceLevelType
        {
            ETL_NO_TRACE = 0,	/*!< No trace. */
            ETL_FATAL,		/*!< Fatal error trace level. */
            ETL_ERROR,		/*!< Error trace level. */
            ETL_WARNING,		/*!< Warning trace level. */
            ETL_INFO,		/*!< Info trace level. */
            ETL_DEBUG,		/*!< Debug trace level. */
        };

        public enum EAppletCommandType
        {
            EAC_INIT = 0x00,			/*!< Initialize command. */
            EAC_FULL_ERASE = 0x01,		/*!< Full erase command. */
            EAC_WRITE = 0x02,			/*!< Write command. */
            EAC_READ = 0x03,			/*!< Read command. */
            EAC_LOCK = 0x04,			/*!< Lock Command. */
            EAC_UNLOCK = 0x05,		/*!< Unlock Command. */
            EAC_GPNVM = 0x06,			/*!< GPNVM Command. */
            EAC_SECURITY = 0x07, 		/*!< Security Command. */
            EAC_BUFFER_ERASE = 0x08, 		/*!< Buffer erase after programming */
            EAC_BINARY_PAGE = 0x09,    	/*!< Binary page change in DF */

            EAC_LIST_BAD_BLOCKS = 0x10,      	/*!< List the current bad blocks */
            EAC_TAG_BLOCK = 0x11,       		/*!< Specify a bad block to be ignored or checked */
            EAC_READ_UNIQUE_ID = 0x12,                 /*!< Read unique ID */
            EAC_ERASE_BLOCKS = 0x13,      	/*!< Erase block */
            EAC_BATCH_ERASE = 0x14,           /*!< Batch erase of the NandFlash */

            EAC_RESET_AND_GO = 0xFE,	/*!< Reset and Go command. */
        };

        public enum EInitModeType
        {
            EIM_EK = 0,		/*!< Use EVB ext16MHz and external settable pll */
            EIM_USER_DEFINED_CRYSTAL, 	/*!< Use target external oscillator and settable pll */
            EIM_BYPASS		 	/*!< Use external clock as it is */
        };

        public enum EGpnvmModeType
        {
            EGM_CLEAR = 0,  /*!< To clear gpnvm */
            EGM_SET         /*!< To set gpnvm */
        };

        public enum EGpnvmBitIndexType
        {
            EGBI_0_SECURITY = 0,
            EGBI_1_BOOT_MODE,
            EGBI_2_FLASH_SEL
        };

        /// <summary>
        /// Codes 0 to 9 and the 0xF000-based codes share one enum. In this class ER_FAIL comes only
        /// from Boot_Write_Data, ER_READ_FAIL from the two read methods, and ER_COMPLETED,
        /// ER_STILL_RUNNING and ER_TIMEOUT only from Test_For_Go_Completed.
        /// </summary>
        public enum EResultType
        {
            ER_SUCCESS = 0,						/*!< Success return code */
            ER_DEV_UNKNOWN = 1,					/*!< Unknown device */
            ER_WRITE_FAIL = 2,					/*!< Error occurred while writting device */
            ER_READ_FAIL = 3,						/*!< Error occurred while reading device */
            ER_PROTECT_FAIL = 4,					/*!< Error occurred while protecting device */
            ER_UNPROTECT_FAIL = 5,					/*!< Error occurred while unprotecting device */
            ER_ERASE_FAIL = 6,					/*!< Error occurred while erasing device */
            ER_NO_DEV = 7,						/*!< No suitable device found */
            ER_ALIGN_ERROR = 8,					/*!< Reading or writing outside a NVM region */
            ER_BAD_BLOCK = 9,						/*!< Bad block */
            ER_FAIL = 15,                        // generic failure
            ER_NO_DLL = 80,
            ER_COMPLETED = 81,
            ER_STILL_RUNNING = 82,
            ER_TIMEOUT = 83,
            ER_BAD_HANDLE = (0xf000 + 1),			/*!< Bad parameter, function would crash */
            ER_ADDRESS_NOT_ALIGNED = (0xf000 + 2),	/*!< Memory access not aligned */
            ER_LINK_BROKEN = (0xF000 + 5)		/*!< Link has been lost */
        } ;

        /// <summary>
        /// Bit flags that can be combined. EPT_ALL is 1 + 2 + 4 = 7, so it has all three port bits
        /// set.
        /// </summary>
        [Flags]
        public enum EPortType
        {
            EPT_NONE = 0,
            EPT_CDC = 0x1,
            EPT_SERIAL = 0x2,
            EPT_JLINK = 0x4,
            EPT_ALL = (EPT_CDC + EPT_SERIAL + EPT_JLINK)
        } ;

        /// <summary>
        /// Base for the mailbox layouts. Each subclass declares its own Parameters struct,
        /// parameters field and ToBytes, which hide the ones here. A call through a MailBox-typed
        /// reference therefore serializes only this 8-byte header.
        /// </summary>
        public class MailBox
        {
            /// <summary>
            /// Lets the subclasses' Write and Read reach Boot_Write_Data and Boot_Read_Data without
            /// taking a separate Atmel argument.
            /// </summary>
            protected Atmel atmel;

            public MailBox(Atmel atmelIn)
            {
                atmel = atmelIn;
            }
            /// <summary>
            /// Explicit offsets fix the byte image: the command word at 0 and the status word at 4,
            /// for 8 bytes in all. That matches the command and status addresses 4 bytes apart in
            /// the constants below.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)]
            public struct Header
            {
                [FieldOffset(0)]
                public UInt32 command;
                [FieldOffset(4)]
                public UInt32 status;
            }

            [StructLayout(LayoutKind.Explicit)]
            public struct Parameters
            {
                [FieldOffset(0)]
                public Header header;
            }
            public Parameters parameters;

            /// <summary>
            /// Pins a boxed copy of the parameters struct and copies its native bytes out. Later
            /// changes to parameters do not affect an array already returned. The handle is freed
            /// in finally, even if the copy throws.
            /// </summary>
            public byte[] ToBytes()
            {
                byte[] rawBytes = new byte[Marshal.SizeOf(typeof(Parameters))];
                GCHandle pinnedPacket = GCHandle.Alloc(parameters, GCHandleType.Pinned);
                try
                {
                    // Copy to buffer
                    Marshal.Copy(pinnedPacket.AddrOfPinnedObject(), rawBytes, 0, rawBytes.Length);
                    return rawBytes;
                }
                finally
                {
                    pinnedPacket.Free();
                }
            }
        }


        /// <summary>
        /// Mailbox image for the low-level-init applet: the shared 8-byte header followed by a
        /// 20-byte body, 28 bytes in all.
        /// </summary>
        public class LowLevelInitMailBox : MailBox
        {
            /// <summary>
            /// Five 32-bit words at offsets 0 to 16 of the body, which land at mailbox offsets 8 to
            /// 24 once placed after the header.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)]
            public struct Body
            {
                [FieldOffset(0)]
                public UInt32 comType;
                [FieldOffset(4)]
                public UInt32 traceLevel;
                [FieldOffset(8)]
                public UInt32 mode;
                [FieldOffset(12)]
                public UInt32 crystalFreq;
                [FieldOffset(16)]
                public UInt32 extClk;
            }
            [StructLayout(LayoutKind.Explicit)]
            public struct Parameters
            {
                [FieldOffset(0)]
                public MailBox.Header header;
                [FieldOffset(8)]
                public Body body;
            }

            /// <summary>
            /// Hides MailBox.parameters, so inside this class ToBytes and Write use this 28-byte
            /// layout rather than the base header.
            /// </summary>
            public Parameters parameters;

            public LowLevelInitMailBox(Atmel atmelIn)
                : base(atmelIn)
            {
            }

            /// <summary>
            /// Returns Marshal.SizeOf(Parameters) bytes, that is 8 + 20 = 28, in host byte order.
            /// </summary>
            public byte[] ToBytes()
            {
                byte[] rawBytes = new byte[Marshal.SizeOf(typeof(Parameters))];
                GCHandle pinnedPacket = GCHandle.Alloc(parameters, GCHandleType.Pinned);
                try
                {
                    // Copy to buffer
                    Marshal.Copy(pinnedPacket.AddrOfPinnedObject(), rawBytes, 0, rawBytes.Length);
                    return rawBytes;
                }
                finally
                {
                    pinnedPacket.Free();
                }
            }

            /// <summary>
            /// Sends the whole 28-byte image to the mailbox address, so on the wire it reads
            /// "S20000840,0000001C#\n", then the bytes, then "\n". The result is Boot_Write_Data's:
            /// ER_SUCCESS, or ER_FAIL if the port threw.
            /// </summary>
            public EResultType Write(SerialPort serialPort)
            {
                uint address = Atmel.APPLET_MAILBOX_ADDR;
                byte[] rawBytes = ToBytes();
                return atmel.Boot_Write_Data(serialPort, address, rawBytes);
            }

        }

        /// <summary>
        /// Mailbox image for the flash applet. Every command's input and output struct overlays the
        /// same bytes after the header.
        /// </summary>
        public class FlashMailBox : MailBox
        {
            [StructLayout(LayoutKind.Explicit)]
            public struct InitCommandIn
            {
                [FieldOffset(0)]
                public UInt32 comType;
                [FieldOffset(4)]
                public UInt32 traceLevel;
                [FieldOffset(8)]
                public UInt32 bank;
            }
            // Init command
            [StructLayout(LayoutKind.Explicit)]
            public struct InitCommandOut
            {
                /// <summary>
                /// The two 16-bit fields share the fourth word (offsets 12 and 14), which makes
                /// this struct 16 bytes. It is the largest of the overlaid structs.
                /// </summary>
                [FieldOffset(0)]
                public UInt32 memorySize;
                [FieldOffset(4)]
                public UInt32 bufferAddress;
                [FieldOffset(8)]
                public UInt32 bufferSize;
                [FieldOffset(12)]
                public UInt16 lockRegionSize;
                [FieldOffset(14)]
                public UInt16 numbersLockBits;
            }
            [StructLayout(LayoutKind.Explicit)]
            public struct WriteCommandIn
            {
                [FieldOffset(0)]
                public UInt32 bufferAddr;
                [FieldOffset(4)]
                public UInt32 bufferSize;
                [FieldOffset(8)]
                public UInt32 memoryOffset;
            }

            // Write command
            [StructLayout(LayoutKind.Explicit)]
            public struct WriteCommandOut
            {
                [FieldOffset(0)]
                public UInt32 bytesWritten;
            }
            [StructLayout(LayoutKind.Explicit)]
            public struct ReadCommandIn
            {
                [FieldOffset(0)]
                public UInt32 bufferAddr;
                [FieldOffset(4)]
                public UInt32 bufferSize;
                [FieldOffset(8)]
                public UInt32 memoryOffset;
            }

            // Read command
            [StructLayout(LayoutKind.Explicit)]
            public struct ReadCommandOut
            {
                [FieldOffset(0)]
                public UInt32 bytesRead;
            }

            // Lock command
            [StructLayout(LayoutKind.Explicit)]
            public struct LockCommandIn
            {
                [FieldOffset(0)]
                public UInt32 sector;
            }

            // Unlock command
            [StructLayout(LayoutKind.Explicit)]
            public struct UnlockCommandIn
            {
                [FieldOffset(0)]
                public UInt32 sector;
            }
            // GPNVM command
            [StructLayout(LayoutKind.Explicit)]
            public struct GpnvmCommandIn
            {
                [FieldOffset(0)]
                public UInt32 action;
                [FieldOffset(4)]
                public UInt32 bitsOfNVM;
            }

            // Read unique ID command
            [StructLayout(LayoutKind.Explicit)]
            public struct ReadUniqueCommandIn
            {
                [FieldOffset(0)]
                public UInt32 bufferAddr;
            }

            /// <summary>
            /// A union: every command struct starts at offset 8. Setting one struct's fields
            /// rewrites the same bytes seen through the others, so only the struct for the current
            /// command is meaningful. The size is 8 + 16 = 24 bytes, set by InitCommandOut.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)]
            public struct Parameters
            {
                [FieldOffset(0)]
                public Atmel.MailBox.Header header;
                // Init command
                [FieldOffset(8)]
                public InitCommandIn initCommandIn;
                [FieldOffset(8)]
                public InitCommandOut initCommandOut;

                // Write command
                [FieldOffset(8)]
                public WriteCommandIn writeCommandIn;
                [FieldOffset(8)]
                public WriteCommandOut writeCommandOut;

                // Read command
                [FieldOffset(8)]
                public ReadCommandIn readCommandIn;
                [FieldOffset(8)]
                public ReadCommandOut readCommandOut;

                // Lock command
                [FieldOffset(8)]
                public LockCommandIn lockCommandIn;

                // Unlock command
                [FieldOffset(8)]
                public UnlockCommandIn unlockCommandIn;

                // GPNVM command
                [FieldOffset(8)]
                public GpnvmCommandIn gpnvmCommandIn;

                // Read unique ID command
                [FieldOffset(8)]
                public ReadUniqueCommandIn readUniqueCommandIn;
            }
            /// <summary>
            /// Hides MailBox.parameters. The Read method below overwrites it with whatever the chip
            /// returns.
            /// </summary>
            public Parameters parameters;

            public FlashMailBox(Atmel atmelIn)
                : base(atmelIn)
            {
            }

            /// <summary>
            /// Produces 24 bytes: the header plus the largest overlaid struct, in host byte order.
            /// </summary>
            public byte[] ToBytes()
            {
                byte[] rawBytes = new byte[Marshal.SizeOf(typeof(Parameters))];
                GCHandle pinnedPacket = GCHandle.Alloc(parameters, GCHandleType.Pinned);
                try
                {
                    // Copy to buffer
                    Marshal.Copy(pinnedPacket.AddrOfPinnedObject(), rawBytes, 0, rawBytes.Length);
                    return rawBytes;
                }
                finally
                {
                    pinnedPacket.Free();
                }
            }

            /// <summary>
            /// Writes all 24 bytes, including any union bytes the current command does not use. On
            /// the wire it reads "S20000840,00000018#\n".
            /// </summary>
            public EResultType Write(SerialPort serialPort)
            {
                uint address = Atmel.APPLET_MAILBOX_ADDR;
                byte[] rawBytes = ToBytes();
                return atmel.Boot_Write_Data(serialPort, address, rawBytes);
            }

            /// <summary>
            /// Reads the mailbox back from the chip over the current bytes, then unpacks them into
            /// parameters. If fewer bytes arrive within the poll window, rawBytes keeps the
            /// outgoing values, the fields come back unchanged and the read's ER_READ_FAIL is
            /// returned.
            /// </summary>
            public EResultType Read(SerialPort serialPort)
            {
                IntPtr p;
                // Equals the 24-byte length of rawBytes from ToBytes, so the copy below reads
                // exactly the bytes that were requested.
                int size = Marshal.SizeOf(parameters);

                int address = (int)Atmel.APPLET_MAILBOX_ADDR;
                // Serializing the current values first gives a buffer of the right length. If the
                // read fails, the unpack step below restores the same field values.
                byte[] rawBytes = ToBytes();
                EResultType result = atmel.Boot_Read_Data(serialPort, address, ref rawBytes);
                // The unpack runs whether or not the read succeeded. The global block is freed in
                // finally even if the copy or the conversion throws.
                p = Marshal.AllocHGlobal(size);
                try
                {
                    // Copy from buffer
                    Marshal.Copy(rawBytes, 0, p, size);
                    parameters = (FlashMailBox.Parameters)Marshal.PtrToStructure(p, parameters.GetType());
                }
                finally
                {
                    Marshal.FreeHGlobal(p);
                }
                return result;
            }
        }

        /// <summary>
        /// Mailbox layouts for the NAND applet. Unlike FlashMailBox, each nested struct here places
        /// its fields from offset 8 itself, leaving the first 8 bytes of each struct for the
        /// header.
        /// </summary>
        public class NandFlashMailBox : MailBox
        {
            /// <summary>
            /// This struct declares only nested types and no instance fields, so the parameters
            /// field of this type carries no command data.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)]
            public struct Parameters
            {
                [StructLayout(LayoutKind.Explicit)]
                public struct Header
                {
                    [FieldOffset(0)]
                    public UInt32 command;
                    [FieldOffset(4)]
                    public UInt32 status;
                }

                // Init command
                [StructLayout(LayoutKind.Explicit)]
                public struct InitCommandIn
                {
                    [FieldOffset(8)]
                    public UInt32 comType;
                    [FieldOffset(12)]
                    public UInt32 traceLevel;
                }
                [StructLayout(LayoutKind.Explicit)]
                public struct InitCommandOut
                {
                    [FieldOffset(8)]
                    public UInt32 memorySize;
                    [FieldOffset(12)]
                    public UInt32 bufferAddress;
                    [FieldOffset(16)]
                    public UInt32 bufferSize;
                }
                [StructLayout(LayoutKind.Explicit)]
                public struct WriteCommandIn
                {
                    [FieldOffset(8)]
                    public UInt32 bufferAddr;
                    [FieldOffset(12)]
                    public UInt32 bufferSize;
                    [FieldOffset(16)]
                    public UInt32 memoryOffset;
                }

                // Write command
                [StructLayout(LayoutKind.Explicit)]
                public struct WriteCommandOut
                {
                    [FieldOffset(8)]
                    public UInt32 bytesWritten;
                }
                [StructLayout(LayoutKind.Explicit)]
                public struct ReadCommandIn
                {
                    [FieldOffset(8)]
                    public UInt32 bufferAddr;
                    [FieldOffset(12)]
                    public UInt32 bufferSize;
                    [FieldOffset(16)]
                    public UInt32 memoryOffset;
                }

                // Read command
                [StructLayout(LayoutKind.Explicit)]
                public struct ReadCommandOut
                {
                    [FieldOffset(8)]
                    public UInt32 bytesRead;
                }

                // List bad block
                [StructLayout(LayoutKind.Explicit)]
                public struct ListBadBlocksCommandOut
                {
                    [FieldOffset(8)]
                    public UInt32 nbBadBlocks;	        /*!< Number of bad block found in the NandFlash */
                    [FieldOffset(12)]
                    public UInt32 bufferAddress;	  	/*!< List of bad block found in the NandFlash */
                } ;

                // Tag block
                [StructLayout(LayoutKind.Explicit)]
                public struct TagBlockCommandIn
                {
                    [FieldOffset(8)]
                    public UInt32 blockId;
                    [FieldOffset(12)]
                    public UInt32 tag;
                } ;


                // BatchErase command
                [StructLayout(LayoutKind.Explicit)]
                public struct BatchEraseCommandIn
                {
                    [FieldOffset(8)]
                    public UInt32 eraseType;
                    [FieldOffset(12)]
                    public UInt32 batch;
                } ;
                [StructLayout(LayoutKind.Explicit)]
                public struct BatchEraseCommandOut
                {
                    [FieldOffset(8)]
                    public UInt32 nextBatch;
                } ;

                //EBlockErase command
                [StructLayout(LayoutKind.Explicit)]
                public struct BlockEraseCommandIn
                {
                    [FieldOffset(8)]
                    public UInt32 memoryOffsetStart;
                    [FieldOffset(12)]
                    public UInt32 memoryOffsetEnd;
                }
                [StructLayout(LayoutKind.Explicit)]
                public struct FullEraseCommandIn
                {
                    [FieldOffset(8)]
                    public UInt32 eraseType;
                } ;
            } ;

            public NandFlashMailBox(Atmel atmelIn)
                : base(atmelIn)
            {
            }

            /// <summary>
            /// Serializes the parameters field of this class in the same way as the other mailbox
            /// classes, sized by Marshal.SizeOf of this Parameters type.
            /// </summary>
            public byte[] ToBytes()
            {
                byte[] rawBytes = new byte[Marshal.SizeOf(typeof(Parameters))];
                GCHandle pinnedPacket = GCHandle.Alloc(parameters, GCHandleType.Pinned);
                try
                {
                    // Copy to buffer
                    Marshal.Copy(pinnedPacket.AddrOfPinnedObject(), rawBytes, 0, rawBytes.Length);
                    return rawBytes;
                }
                finally
                {
                    pinnedPacket.Free();
                }
            }

            public Parameters parameters;
        }
        #endregion
        #region Atmel dll constants
        /// <summary>
        /// WriteApplet loads the applet image here, and Go and Boot_Go jump here.
        /// </summary>
        public const uint APPLET_ADDR = 0x20000800;
        /// <summary>
        /// The mailbox sits 0x40 bytes past APPLET_ADDR. An applet image longer than 64 bytes
        /// covers it, so the mailbox must be written after WriteApplet, or the applet write
        /// replaces it.
        /// </summary>
        private const uint APPLET_MAILBOX_ADDR = 0x20000840;
        /// <summary>
        /// Command and status addresses are the header's command word (offset 0) and status word
        /// (offset 4) read as single words.
        /// </summary>
        private const uint APPLET_MAILBOX_COMMAND_ADDR = 0x20000840;
        private const uint APPLET_MAILBOX_STATUS_ADDR = 0x20000844;
        public const uint FLASH_ADDRESS = 0x00400000;
        public const uint RSTC_CR_ADDR = 0x400E1400;
        public const uint RESET_CODE = 0xA500000D;
        #endregion

        /// <summary>
        /// Set by Dispose(true), after which further Dispose calls return at once. No serial port
        /// is released here, because callers own their ports and close them through Boot_Close.
        /// </summary>
        private bool disposed;
        private IntPtr dllHandle = IntPtr.Zero;
        private IntPtr dllDllHandle = IntPtr.Zero;

        public Atmel()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (disposing)
            {
                disposed = true;
            }
        }

        /// <summary>
        /// Prefix joined to an applet file name to form the embedded resource name used by
        /// LoadApplet.
        /// </summary>
        public static String AppletInternalFolder
        {
            get
            {
                return "Atmel._2_18.applets.";
            }
        }
        /// <summary>
        /// Search for the ports with Atmel Sam-ba boot.
        /// </summary>
        public List<String> Boot_Scan()
        {
            // Only returns the list the Norvebex helper produces. No port is opened or probed
            // here.
            return Norvebex.GetAtmelComPortNames();
        }
        /// <summary>
        /// Open the specified port and set up the object.
        /// </summary>
        /// <param name="portName">for witch the Atmel object is created.</param>
        public void Boot_Open(
            String portName,
            out SerialPort serialPort
            )
        {
            // On every failure path the out value ends as null, so a caller can test it for null
            // instead of catching exceptions.
            serialPort = null;
            try
            {
                serialPort = new SerialPort(portName);
                // The 500 ms timeouts also bound each ReadTo in the handshake. A silent port makes
                // ReadTo throw TimeoutException, which the catch below turns into a null result.
                serialPort.WriteTimeout = 500;
                serialPort.ReadTimeout = 500;
                serialPort.BaudRate = 115200;

                serialPort.Open();
                // See if this is Sam-ba boot
                serialPort.ReadExisting();
                // Pending input is discarded before the handshake so that stale bytes cannot
                // satisfy the first ReadTo. "T#" must then be answered by text ending in a '>'
                // prompt.
                serialPort.Write("T#");
                string s = serialPort.ReadTo(">");
                if (s != null && s.Length > 0)
                {
                    // After "N#" the reply up to the first carriage return must be exactly "\n"
                    // (ReadTo drops the delimiter). Only then is the port left open and returned
                    // to the caller.
                    serialPort.Write("N#");
                    s = serialPort.ReadTo("\r");
                    if (s != null && s.Equals("\n"))
                        return;	// successfull
                }
                // A reply without a prompt, or any other answer to "N#", lands here: the port is
                // closed, disposed and reported as null.
                serialPort.Close();
                serialPort.Dispose();
                serialPort = null;
            }
            catch
            {
                // Dispose also closes an open port, so this path needs no separate Close.
                if (serialPort != null)
                {
                    serialPort.Dispose();
                    serialPort = null;
                }
            }
        }
        /// <summary>
        /// Closes the port.
        /// </summary>
        public void Boot_Close(SerialPort serialPort)
        {
            try
            {
                // A null port is a no-op. Any exception from Close or Dispose is swallowed. The
                // port is disposed whether or not it was open.
                if (serialPort == null)
                    return;
                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                }
                serialPort.Dispose();
                serialPort = null;
            }
            catch (System.Exception)
            {
            }
        }
        public EResultType Boot_Read_Int(
            SerialPort serialPort,
            UInt32 address,
            out int value
            )
        {
            // Formats the address as 8 uppercase hex digits, so 0x20000840 gives "w20000840,4#".
            // The reply is read as 4 raw bytes.
            string commandText = String.Format("w{0:X8},4#", address);
            serialPort.Write(commandText);
            // Polls ten times with a 10 ms sleep, about 100 ms in all. The four bytes become an
            // Int32 in host byte order.
            for (int c = 0; c < 10; c++)
            {
                if (serialPort.BytesToRead >= 4)
                {
                    byte[] buffer = new byte[4];
                    serialPort.Read(buffer, 0, buffer.Length);
                    value = BitConverter.ToInt32(buffer, 0);
                    return EResultType.ER_SUCCESS;
                }
                System.Threading.Thread.Sleep(10);
            }
            // On timeout the out value is 0. Go relies on this when its own read fails.
            value = 0;
            return EResultType.ER_READ_FAIL;
        }
        public EResultType Boot_Write_Data(
            SerialPort serialPort,
            UInt32 address,
            byte[] buffer
            )
        {
            EResultType returnValue = EResultType.ER_SUCCESS;
            try
            {
                // The header carries the address and the byte count in 8-digit hex, then a
                // newline. The raw bytes and a closing "\n" follow. A 24-byte buffer at 0x20000840
                // gives "S20000840,00000018#\n".
                string commandText = String.Format("S{0:X8},{1:X8}#\n", address, buffer.Length);
                serialPort.Write(commandText);
                serialPort.Write(buffer, 0, buffer.Length);
                serialPort.Write("\n"); // End of transfer
            }
            catch
            {
                // Any exception is caught here, including a null buffer (buffer.Length is read
                // inside the try) or a write timeout. It turns into ER_FAIL with nothing rethrown.
                returnValue = EResultType.ER_FAIL;
            }
            return returnValue;
        }

        /// <summary>
        /// Sends an R command for buffer.Length bytes and waits up to about 100 ms (10 polls of 10
        /// ms) for all of them to be buffered. If they never arrive, the buffer is left as passed
        /// in and the result is ER_READ_FAIL.
        /// </summary>
        public EResultType Boot_Read_Data(
            SerialPort serialPort,
        int address,
        ref byte[] buffer
        )
        {
            EResultType returnValue = EResultType.ER_READ_FAIL;
            // There is no try here, so a null buffer or a port write error throws to the caller
            // instead of becoming a result code. A 24-byte read at 0x20000840 sends
            // "R20000840,00000018#".
            string commandText = String.Format("R{0:X8},{1:X8}#", address, buffer.Length);
            serialPort.Write(commandText);
            for (int c = 0; c < 10; c++)
            {
                if (serialPort.BytesToRead >= buffer.Length)
                {
                    serialPort.Read(buffer, 0, buffer.Length);
                    returnValue = EResultType.ER_SUCCESS;
                    break;
                }
                System.Threading.Thread.Sleep(10);
            }
            return returnValue;
        }

        /// <summary>
        /// Sends the jump command and reads no reply, so ER_SUCCESS only means the command was
        /// written.
        /// </summary>
        public EResultType Boot_Go(
            SerialPort serialPort,
            UInt32 address
            )
        {
            string commandText = String.Format("G{0:X8}#", address);
            serialPort.Write(commandText);
            return EResultType.ER_SUCCESS;
        }

        /// <summary>
        /// The switch picks the file name for each of the four known applet types. The default
        /// branch exits before any resource access.
        /// </summary>
        public byte[] LoadApplet(EAppletType applet)
        {
            string filename;
            switch (applet)
            {
                default:
                    return null;
                case EAppletType.EA_LOW_LEVEL_INIT:
                    filename = APPLET_LOW_LEVEL_INIT;
                    break;

                case EAppletType.EA_FLASH:
                    filename = APPLET_FLASH;
                    break;

                case EAppletType.EA_NAND_FLASH:
                    filename = APPLET_NAND_FLASH;
                    break;

                case EAppletType.EA_RESET_AND_GO:
                    filename = APPLET_RESET_AND_GO;
                    break;
            }
            // Applets are embedded resources under the AppletInternalFolder prefix. An unknown
            // applet type returns null before any lookup.
            return Resources.GetResourceAsBytes(AppletInternalFolder + filename);
        }

        public EResultType WriteApplet(SerialPort serialPort, byte[] applet)
        {
            // Writes the whole image at APPLET_ADDR in one S command, with the same result codes
            // as Boot_Write_Data.
            return Boot_Write_Data(serialPort, APPLET_ADDR, applet);
        }
        #region Go Atmel


        /// <summary>
        /// Waits a fixed 50 ms and returns whatever has been buffered. A slow or silent port gives
        /// a partial or empty string, not an error.
        /// </summary>
        public string GetSamBaVersion(SerialPort serialPort)
        {
            serialPort.Write("V#");
            Thread.Sleep(50);
            return serialPort.ReadExisting();
        }
        /// <summary>
        /// The mailbox command word as read just before the jump. Test_For_Go_Completed compares
        /// against it.
        /// </summary>
        int lastGoCommand;
        #region Invoke Go when ready.
        /// <summary>
        /// Starts at MinValue. If Test_For_Go_Completed runs before any Go, its timeout test is
        /// already past, so any reply other than a completion match gives ER_TIMEOUT.
        /// </summary>
        DateTime lastGoTime = DateTime.MinValue;
        /// <summary>
        /// The mailbox must already hold the command to run, because its command word is captured
        /// here before the jump. If that read fails, lastGoCommand is 0, and completion is then
        /// only seen when the word reads 0xFFFFFFFF.
        /// </summary>
        public EResultType Go(SerialPort serialPort)
        {
            // Save the current command so we can check later to see if the downloadedd S19 or S37 is complete.
            Boot_Read_Int(serialPort, APPLET_MAILBOX_COMMAND_ADDR, out lastGoCommand);
            // The start time is taken before the jump is sent, so the timeout window includes the
            // G command itself.
            lastGoTime = DateTime.Now;
            return Boot_Go(serialPort, APPLET_ADDR);
        }

        /// <summary>
        /// Polls once for completion after a fixed 700 ms pause, so each call takes at least that
        /// long. A failed read of the command word gives ER_STILL_RUNNING until timeoutMS has
        /// passed since Go, then ER_TIMEOUT, so a dropped link ends by timeout. Completion is
        /// detected when the command word equals the bitwise complement of the value Go() saved.
        /// For example, a saved 0x00000002 matches a read of 0xFFFFFFFD.
        /// </summary>
        public EResultType Test_For_Go_Completed(SerialPort serialPort, int timeoutMS)
        {
            // The fixed pause makes each poll at least 700 ms long, so several calls are needed
            // for short timeouts to be observed precisely.
            Thread.Sleep(700);
            int command;

            if (Boot_Read_Int(serialPort, APPLET_MAILBOX_COMMAND_ADDR, out command) != EResultType.ER_SUCCESS)
            {
                // Read failures use the same timeout rule as a mismatch: ER_STILL_RUNNING inside
                // the window, ER_TIMEOUT after it.
                return DateTime.Now > lastGoTime.AddMilliseconds(timeoutMS) ? EResultType.ER_TIMEOUT : EResultType.ER_STILL_RUNNING;
            }
            // Good result have the command inverted
            if (~command == lastGoCommand)
            {
                // Go has completed. 
                return EResultType.ER_COMPLETED;
            }
            else if (DateTime.Now > lastGoTime.AddMilliseconds(timeoutMS))
            {
                return EResultType.ER_TIMEOUT;
            }
            // Still running
            return EResultType.ER_STILL_RUNNING;
        }
        #endregion
        #endregion
    }
}
