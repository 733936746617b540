// Part of the stand-in device (see Program.cs): a pseudo-terminal linked under a serial port's
// name, which tells the device each time the far side opens the port.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Mono.Unix.Native;

namespace RenvaVioDevice
{
    public class PseudoTerminal : IDisposable
    {
        readonly int master;
        readonly int notify;
        readonly string linkName;

        /// <summary>
        /// Opens a pseudo-terminal and links its slave as linkName (such as /dev/ttyACM9).
        /// </summary>
        public PseudoTerminal(string linkName)
        {
            this.linkName = linkName;
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            {
                throw new IOException("cannot open a pseudo-terminal: error " + Marshal.GetLastWin32Error());
            }
            SlaveName = Marshal.PtrToStringAnsi(ptsname(master));

            // Each open of the slave is an inotify IN_OPEN event, none of which is lost however
            // quickly the port is closed and opened again.
            notify = inotify_init1(IN_NONBLOCK);
            if (notify < 0 || inotify_add_watch(notify, SlaveName, IN_OPEN) < 0)
            {
                throw new IOException("cannot watch " + SlaveName + ": error " + Marshal.GetLastWin32Error());
            }

            Syscall.unlink(linkName);
            if (Syscall.symlink(SlaveName, linkName) != 0)
            {
                throw new IOException("cannot link " + linkName + " -> " + SlaveName + ": " + Stdlib.GetLastError());
            }
        }

        public string SlaveName { get; private set; }

        /// <summary>
        /// Waits up to timeoutMs for the far side to write; calls opened once for each time the
        /// port was opened since the last call. Returns the number of bytes read into buffer.
        /// </summary>
        public int Read(byte[] buffer, int timeoutMs, Action opened)
        {
            Pollfd[] fds = { new Pollfd { fd = master, events = PollEvents.POLLIN },
                             new Pollfd { fd = notify, events = PollEvents.POLLIN } };
            Syscall.poll(fds, timeoutMs);
            if ((fds[1].revents & PollEvents.POLLIN) != 0)
            {
                byte[] events = new byte[1024];
                int n = (int)read(notify, events, (IntPtr)events.Length);
                // Events on a watched file are 16 bytes each (no name).
                for (int i = 0; i + 16 <= n; i += 16)
                {
                    opened();
                }
            }
            if ((fds[0].revents & PollEvents.POLLIN) != 0)
            {
                return Math.Max((int)read(master, buffer, (IntPtr)buffer.Length), 0);
            }
            if ((fds[0].revents & PollEvents.POLLHUP) != 0)
            {
                // No one has the port open.
                Thread.Sleep(20);
            }
            return 0;
        }

        public void Write(byte[] bytes)
        {
            for (int done = 0; done < bytes.Length;)
            {
                byte[] rest = new byte[bytes.Length - done];
                Array.Copy(bytes, done, rest, 0, rest.Length);
                long n = (long)write(master, rest, (IntPtr)rest.Length);
                if (n <= 0)
                {
                    return;
                }
                done += (int)n;
            }
        }

        public void Dispose()
        {
            Syscall.unlink(linkName);
            Syscall.close(notify);
            Syscall.close(master);
        }

        const int O_RDWR = 2;
        const int O_NOCTTY = 0x100;
        const int IN_NONBLOCK = 0x800;
        const uint IN_OPEN = 0x20;

        [DllImport("libc", SetLastError = true)]
        static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)]
        static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)]
        static extern int unlockpt(int fd);
        [DllImport("libc")]
        static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)]
        static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)]
        static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)]
        static extern int inotify_init1(int flags);
        [DllImport("libc", SetLastError = true)]
        static extern int inotify_add_watch(int fd, string path, uint mask);
    }
}
