// Part of the sensor stand-in: the serial line of the device, a Linux pseudo-terminal opened
// through libc (posix_openpt, grantpt, unlockpt, ptsname_r) and put in raw mode (cfmakeraw), so
// that System.IO.Ports.SerialPort opens SlavePath as it would open a COM port.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace SensorStandIn
{
    internal sealed class PseudoTerminal : IDisposable
    {
        private const int O_RDWR = 2;
        private const int O_NOCTTY = 0x100;
        private const short POLLIN = 1;
        private const int EINTR = 4;
        private const int EAGAIN = 11;
        private const int EIO = 5;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int ptsname_r(int fd, byte[] buf, IntPtr buflen);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int optionalActions, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int poll([In, Out] PollFd[] fds, UIntPtr nfds, int timeout);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buf, UIntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buf, UIntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern int close(int fd);

        private int _master;
        private volatile bool _disposed;

        public PseudoTerminal()
        {
            _master = posix_openpt(O_RDWR | O_NOCTTY);
            if (_master < 0)
                throw new IOException("posix_openpt failed: " + Marshal.GetLastWin32Error());
            var name = new byte[256];
            if (grantpt(_master) != 0 || unlockpt(_master) != 0 || ptsname_r(_master, name, (IntPtr)name.Length) != 0)
                throw new IOException("pseudo-terminal setup failed: " + Marshal.GetLastWin32Error());
            SlavePath = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));

            // struct termios is 60 bytes on Linux; the buffer leaves room.
            var termios = new byte[128];
            if (tcgetattr(_master, termios) != 0)
                throw new IOException("tcgetattr failed: " + Marshal.GetLastWin32Error());
            cfmakeraw(termios);
            if (tcsetattr(_master, 0, termios) != 0)
                throw new IOException("tcsetattr failed: " + Marshal.GetLastWin32Error());
        }

        /// <summary>The path that a SerialPort opens, such as /dev/pts/3.</summary>
        public string SlavePath { get; }

        /// <summary>
        /// Waits up to timeoutMs for bytes. Returns their count, 0 when none came (also while no
        /// SerialPort has the slave open), or -1 once disposed. Only the reading thread closes the
        /// descriptor, so its number is never used again after another file got it.
        /// </summary>
        public int Read(byte[] buffer, int timeoutMs)
        {
            if (_disposed)
                return Close();
            var fds = new[] { new PollFd { Fd = _master, Events = POLLIN } };
            int r = poll(fds, (UIntPtr)1, timeoutMs);
            if (_disposed)
                return Close();
            if (r <= 0)
                return 0;
            long n = (long)read(_master, buffer, (UIntPtr)buffer.Length);
            if (n > 0)
                return (int)n;
            int errno = Marshal.GetLastWin32Error();
            if (n < 0 && errno != EIO && errno != EINTR && errno != EAGAIN)
                throw new IOException("read from pseudo-terminal failed: " + errno);
            // EIO: no process has the slave open; wait for one.
            System.Threading.Thread.Sleep(timeoutMs);
            return 0;
        }

        public void Write(byte[] data)
        {
            int done = 0;
            while (done < data.Length)
            {
                byte[] rest = done == 0 ? data : data[done..];
                long n = (long)write(_master, rest, (UIntPtr)rest.Length);
                if (n <= 0)
                    throw new IOException("write to pseudo-terminal failed: " + Marshal.GetLastWin32Error());
                done += (int)n;
            }
        }

        private int Close()
        {
            if (_master >= 0)
                close(_master);
            _master = -1;
            return -1;
        }

        /// <summary>The reading thread closes the pseudo-terminal on its next turn.</summary>
        public void Dispose()
        {
            _disposed = true;
        }
    }
}
