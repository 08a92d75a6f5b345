// Stand-in for the Modbus TCP transport of the NModbus package: MBAP framing (transaction id,
// protocol 0, length, unit id) over a connected TcpClient.
using System;
using System.IO;
using System.Net.Sockets;

namespace NModbus
{
    internal class ModbusTcpTransport : ModbusTransport
    {
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private ushort _transactionId;

        public ModbusTcpTransport(TcpClient client)
        {
            _client = client;
            _stream = client.GetStream();
            ReadTimeout = 1000;
            WriteTimeout = 1000;
        }

        public override int ReadTimeout
        {
            get { return _stream.ReadTimeout; }
            set { _stream.ReadTimeout = value; }
        }

        public override int WriteTimeout
        {
            get { return _stream.WriteTimeout; }
            set { _stream.WriteTimeout = value; }
        }

        public override byte[] Exchange(byte slaveAddress, byte[] pdu, int replyLength)
        {
            ushort id = ++_transactionId;
            var frame = new byte[7 + pdu.Length];
            frame[0] = (byte)(id >> 8);
            frame[1] = (byte)id;
            frame[4] = (byte)((pdu.Length + 1) >> 8);
            frame[5] = (byte)(pdu.Length + 1);
            frame[6] = slaveAddress;
            Array.Copy(pdu, 0, frame, 7, pdu.Length);
            Guard(() => _stream.Write(frame, 0, frame.Length));

            while (true)
            {
                byte[] header = ReadExactly(7);
                int length = (header[4] << 8) | header[5];
                if (length < 2)
                    throw new InvalidDataException("MBAP length too short.");
                byte[] reply = ReadExactly(length - 1);
                // A late reply to an earlier, timed out request is skipped.
                if (((header[0] << 8) | header[1]) == id)
                    return reply;
            }
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            for (int done = 0; done < count;)
            {
                int n = Guard(() => _stream.Read(buffer, done, count - done));
                if (n == 0)
                    throw new IOException("The connection was closed by the slave.");
                done += n;
            }
            return buffer;
        }

        private static void Guard(Action action)
        {
            Guard(() => { action(); return 0; });
        }

        /// <summary>A socket timeout reaches the caller as TimeoutException.</summary>
        private static T Guard<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (IOException e) when (e.InnerException is SocketException se && se.SocketErrorCode == SocketError.TimedOut)
            {
                throw new TimeoutException("No reply from the slave in time.", e);
            }
        }

        public override void Dispose()
        {
            _stream.Dispose();
            _client.Dispose();
        }
    }
}
