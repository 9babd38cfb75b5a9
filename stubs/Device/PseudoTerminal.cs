// Part of the stand-in device (stands in for the USB serial port of a NordBord/ForceFrame):
// the master side of a pseudo-terminal from libc; the program under test opens the slave path.
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Prirarel.RalriVex.DeviceStandIn
{
    internal sealed class PseudoTerminal : IDisposable
    {
        private const int O_RDWR = 0x2;
        private const int O_NOCTTY = 0x100;
        private const int O_NONBLOCK = 0x800;
        private const short POLLIN = 0x1;
        private const short POLLHUP = 0x10;

        private readonly int master;

        public PseudoTerminal()
        {
            master = posix_openpt(O_RDWR | O_NOCTTY | O_NONBLOCK);
            var name = new byte[128];

            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0 || ptsname_r(master, name, (IntPtr)name.Length) != 0)
            {
                throw new InvalidOperationException($"No pseudo-terminal (errno {Marshal.GetLastPInvokeError()})");
            }

            SlaveName = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));
        }

        /// <summary>
        /// The port the program should open, e.g. /dev/pts/3.
        /// </summary>
        public string SlaveName { get; }

        /// <summary>
        /// Waits up to timeoutMs for bytes from the program; none while its side is closed.
        /// </summary>
        public int Read(byte[] buffer, int timeoutMs)
        {
            var poll = new PollFd { Fd = master, Events = POLLIN };

            if (Poll(ref poll, (UIntPtr)1, timeoutMs) <= 0 || (poll.Revents & POLLIN) == 0)
            {
                if ((poll.Revents & POLLHUP) != 0)
                {
                    Thread.Sleep(timeoutMs); // the slave is not open (yet)
                }

                return 0;
            }

            return Math.Max(0, (int)read(master, buffer, (IntPtr)buffer.Length));
        }

        /// <summary>
        /// Writes one packet; dropped when the program does not read (its buffer is full).
        /// </summary>
        public void Write(byte[] packet)
        {
            write(master, packet, (IntPtr)packet.Length);
        }

        public void Dispose()
        {
            close(master);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int posix_openpt(int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int grantpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int unlockpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int ptsname_r(int fd, byte[] buffer, IntPtr length);

        [DllImport("libc", EntryPoint = "poll", SetLastError = true)]
        private static extern int Poll(ref PollFd fd, UIntPtr count, int timeoutMs);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc")]
        private static extern int close(int fd);
    }
}
