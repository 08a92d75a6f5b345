// Stand-in for the master of the NModbus package: builds the requests of function codes 1, 3, 5,
// 6, 15, 16 and custom messages, sends them through a transport (RTU or TCP), retries after a
// timeout or a damaged reply, and turns an exception reply into a SlaveException.
using System;
using System.IO;

namespace NModbus
{
    internal class ModbusMaster : IModbusMaster
    {
        private readonly ModbusTransport _transport;

        public ModbusMaster(ModbusTransport transport)
        {
            _transport = transport;
        }

        public IModbusTransport Transport
        {
            get { return _transport; }
        }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            byte[] reply = Execute(slaveAddress, Pdu(3, startAddress, numberOfPoints), 2 + 2 * numberOfPoints);
            var data = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
                data[i] = (ushort)((reply[2 + 2 * i] << 8) | reply[3 + 2 * i]);
            return data;
        }

        public bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            byte[] reply = Execute(slaveAddress, Pdu(1, startAddress, numberOfPoints), 2 + (numberOfPoints + 7) / 8);
            var data = new bool[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
                data[i] = (reply[2 + i / 8] & (1 << (i % 8))) != 0;
            return data;
        }

        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
        {
            Execute(slaveAddress, Pdu(6, registerAddress, value), 5);
        }

        public void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value)
        {
            Execute(slaveAddress, Pdu(5, coilAddress, (ushort)(value ? 0xFF00 : 0x0000)), 5);
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            byte[] pdu = Pdu(16, startAddress, (ushort)data.Length, data.Length * 2);
            for (int i = 0; i < data.Length; i++)
            {
                pdu[6 + 2 * i] = (byte)(data[i] >> 8);
                pdu[7 + 2 * i] = (byte)data[i];
            }
            Execute(slaveAddress, pdu, 5);
        }

        public void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data)
        {
            byte[] pdu = Pdu(15, startAddress, (ushort)data.Length, (data.Length + 7) / 8);
            for (int i = 0; i < data.Length; i++)
                if (data[i])
                    pdu[6 + i / 8] |= (byte)(1 << (i % 8));
            Execute(slaveAddress, pdu, 5);
        }

        public TResponse ExecuteCustomMessage<TResponse>(IModbusMessage request) where TResponse : IModbusMessage, new()
        {
            byte[] pdu = request.ProtocolDataUnit;
            byte[] reply = Execute(request.SlaveAddress, pdu, -1);
            var frame = new byte[reply.Length + 1];
            frame[0] = request.SlaveAddress;
            Array.Copy(reply, 0, frame, 1, reply.Length);
            var response = new TResponse();
            response.Initialize(frame);
            return response;
        }

        public void Dispose()
        {
            _transport.Dispose();
        }

        /// <summary>Function code, address and count (or value), then room for byteCount data bytes after a count byte.</summary>
        private static byte[] Pdu(byte functionCode, ushort address, ushort value, int byteCount = -1)
        {
            var pdu = new byte[byteCount < 0 ? 5 : 6 + byteCount];
            pdu[0] = functionCode;
            pdu[1] = (byte)(address >> 8);
            pdu[2] = (byte)address;
            pdu[3] = (byte)(value >> 8);
            pdu[4] = (byte)value;
            if (byteCount >= 0)
                pdu[5] = (byte)byteCount;
            return pdu;
        }

        /// <summary>
        /// Sends the request and returns the reply's protocol data unit. replyLength is the length of a
        /// normal reply, or -1 when it is not known (custom messages).
        /// </summary>
        private byte[] Execute(byte slaveAddress, byte[] pdu, int replyLength)
        {
            for (int attempt = 0; ; attempt++)
            {
                byte[] reply;
                try
                {
                    reply = _transport.Exchange(slaveAddress, pdu, replyLength);
                }
                catch (Exception e) when ((e is TimeoutException || e is InvalidDataException) && attempt < _transport.Retries)
                {
                    continue;
                }

                if (reply[0] == (pdu[0] | 0x80))
                    throw new SlaveException(slaveAddress, pdu[0], reply[1]);
                if (reply[0] != pdu[0] || (replyLength >= 0 && reply.Length != replyLength))
                    throw new IOException($"Unexpected reply to function 0x{pdu[0]:X2}.");
                return reply;
            }
        }
    }

    /// <summary>Frames a request, sends it and reads one reply.</summary>
    internal abstract class ModbusTransport : IModbusTransport
    {
        public abstract int ReadTimeout { get; set; }
        public abstract int WriteTimeout { get; set; }
        public int Retries { get; set; }

        /// <summary>
        /// Returns the reply's protocol data unit. Throws TimeoutException when no reply comes in
        /// time and InvalidDataException for a damaged frame.
        /// </summary>
        public abstract byte[] Exchange(byte slaveAddress, byte[] pdu, int replyLength);

        public abstract void Dispose();
    }
}
