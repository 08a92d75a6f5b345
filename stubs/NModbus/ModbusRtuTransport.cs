// Stand-in for the Modbus RTU transport of the NModbus package: unit id, protocol data unit and
// CRC-16 (polynomial 0xA001, low byte first) over an IStreamResource.
using System;
using System.IO;

namespace NModbus
{
    internal class ModbusRtuTransport : ModbusTransport
    {
        /// <summary>Silence that ends a reply whose length is not known (custom messages).</summary>
        private const int FrameGapMs = 50;

        private readonly IStreamResource _resource;

        public ModbusRtuTransport(IStreamResource resource)
        {
            _resource = resource;
        }

        public override int ReadTimeout
        {
            get { return _resource.ReadTimeout; }
            set { _resource.ReadTimeout = value; }
        }

        public override int WriteTimeout
        {
            get { return _resource.WriteTimeout; }
            set { _resource.WriteTimeout = value; }
        }

        public static ushort Crc16(byte[] data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        public override byte[] Exchange(byte slaveAddress, byte[] pdu, int replyLength)
        {
            var frame = new byte[pdu.Length + 3];
            frame[0] = slaveAddress;
            Array.Copy(pdu, 0, frame, 1, pdu.Length);
            ushort crc = Crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);

            _resource.DiscardInBuffer();
            _resource.Write(frame, 0, frame.Length);

            var reply = new MemoryStream();
            Read(reply, 2);
            byte[] start = reply.ToArray();
            if ((start[1] & 0x80) != 0)
                Read(reply, 3);
            else if (replyLength >= 0)
                Read(reply, replyLength + 1);
            else
                ReadUntilSilence(reply);

            byte[] all = reply.ToArray();
            if (all.Length < 4 || Crc16(all, all.Length - 2) != (all[all.Length - 2] | (all[all.Length - 1] << 8)))
                throw new InvalidDataException("CRC error in the reply.");
            if (all[0] != slaveAddress)
                throw new InvalidDataException($"Reply from unit {all[0]} instead of {slaveAddress}.");

            var result = new byte[all.Length - 3];
            Array.Copy(all, 1, result, 0, result.Length);
            return result;
        }

        /// <summary>Reads more bytes into reply until it holds count bytes more than the first two.</summary>
        private void Read(MemoryStream reply, int count)
        {
            long total = (reply.Length == 0 ? 0 : 2) + count;
            var buffer = new byte[256];
            while (reply.Length < total)
            {
                int n = _resource.Read(buffer, 0, (int)Math.Min(buffer.Length, total - reply.Length));
                reply.Write(buffer, 0, n);
            }
        }

        private void ReadUntilSilence(MemoryStream reply)
        {
            int timeout = _resource.ReadTimeout;
            _resource.ReadTimeout = FrameGapMs;
            try
            {
                var buffer = new byte[256];
                while (true)
                    reply.Write(buffer, 0, _resource.Read(buffer, 0, buffer.Length));
            }
            catch (TimeoutException)
            {
            }
            finally
            {
                _resource.ReadTimeout = timeout;
            }
        }

        public override void Dispose()
        {
            _resource.Dispose();
        }
    }
}
