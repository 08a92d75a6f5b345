// Stand-in for the sensor device (an FA5xx or any other Modbus sensor of the product): a plain
// register memory of 65536 holding registers and 65536 coils, seeded from a JSON register map.
// Writes are stored; nothing else of the device is emulated. It answers every unit id, serves
// Modbus TCP on 127.0.0.1, Modbus RTU on a pseudo-terminal (see PseudoTerminal.cs), and the UDP
// device search and location request of Network.DeviceDetection on 127.0.0.1:8800.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace SensorStandIn
{
    public sealed class StandInSensor : IDisposable
    {
        public const int UdpPort = 8800;
        /// <summary>Register that tells the word order in use (CsModbus.MOD_ADR_MODBUS_MBWORDSWAPACT).</summary>
        public const ushort WordOrderRegister = 2499;
        /// <summary>Register of the configured word order (CsModbus.MOD_ADR_MODBUS_WORDORDER).</summary>
        public const ushort WordOrderSettingRegister = 2004;
        /// <summary>First of the 8 registers of the measurement location (CsModbus.MOD_ADR_LOCATION).</summary>
        public const ushort LocationRegister = 2024;
        public const ushort ABCD = 0xABCD;
        public const ushort CDAB = 0xCDAB;

        private readonly List<Thread> _threads = new List<Thread>();
        private readonly List<IDisposable> _resources = new List<IDisposable>();
        private volatile bool _stopping;
        private int _connections;

        /// <summary>Loads the given register map, or the shipped FA510 map when the path is null.</summary>
        public StandInSensor(string registerMapPath = null)
        {
            if (registerMapPath == null)
            {
                using (var s = typeof(StandInSensor).Assembly.GetManifestResourceStream("FA510.json"))
                using (var r = new StreamReader(s))
                    LoadRegisterMap(r.ReadToEnd());
            }
            else
            {
                LoadRegisterMap(File.ReadAllText(registerMapPath));
            }
        }

        /// <summary>Holding registers; lock SyncRoot to read or write several as one.</summary>
        public ushort[] Registers { get; } = new ushort[65536];
        public bool[] Coils { get; } = new bool[65536];
        public object SyncRoot { get; } = new object();

        /// <summary>While true, requests are taken in and not answered (a device that does not reply).</summary>
        public bool Silent { get; set; }

        /// <summary>Sent in the UDP search reply (bytes 4..9 and 14).</summary>
        public byte[] MacAddress { get; set; } = { 0x00, 0x50, 0xC2, 0x12, 0x34, 0x56 };
        public byte DeviceType { get; set; } = 205; // Network.eDeviceType.FA5xx

        public int TcpPort { get; private set; }
        public string PtyPath { get; private set; }

        /// <summary>True when register 2499 holds ABCD; any other value means CDAB, as CsModbus reads it.</summary>
        public bool HighWordFirst
        {
            get { return Registers[WordOrderRegister] == ABCD; }
        }

        /// <summary>Serves Modbus TCP on 127.0.0.1; port 0 picks a free port. Returns the port.</summary>
        public int StartTcp(int port = 0)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _resources.Add(new Disposer(listener.Stop));
            TcpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            StartThread("tcp accept", () =>
            {
                while (!_stopping)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch (SocketException) { return; }
                    catch (ObjectDisposedException) { return; }
                    lock (_resources) _resources.Add(client);
                    StartThread("tcp client", () => ServeTcp(client));
                }
            });
            return TcpPort;
        }

        /// <summary>Serves Modbus RTU on a new pseudo-terminal. Returns the path a SerialPort opens.</summary>
        public string StartRtu()
        {
            var pty = new PseudoTerminal();
            _resources.Add(pty);
            PtyPath = pty.SlavePath;
            StartThread("rtu", () => ServeRtu(pty));
            return PtyPath;
        }

        /// <summary>Answers the UDP device search and location request on 127.0.0.1:8800.</summary>
        public void StartUdp()
        {
            var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, UdpPort));
            _resources.Add(udp);
            StartThread("udp", () => ServeUdp(udp));
        }

        public void Stop()
        {
            _stopping = true;
            lock (_resources)
            {
                foreach (var r in _resources)
                    r.Dispose();
                _resources.Clear();
            }
            Thread[] threads;
            lock (_threads) threads = _threads.ToArray();
            foreach (var t in threads)
                t.Join(2000);
        }

        public void Dispose()
        {
            Stop();
        }

        #region Register memory

        /// <summary>Two registers in the word order of register 2499.</summary>
        public uint ReadU32(ushort address)
        {
            lock (SyncRoot)
            {
                uint first = Registers[address], second = Registers[(ushort)(address + 1)];
                return HighWordFirst ? (first << 16) | second : (second << 16) | first;
            }
        }

        public float ReadFloat(ushort address)
        {
            return BitConverter.UInt32BitsToSingle(ReadU32(address));
        }

        /// <summary>Two characters per register, high byte first, up to the first zero byte.</summary>
        public string ReadString(ushort address, int registers)
        {
            var bytes = new List<byte>();
            lock (SyncRoot)
                for (int i = 0; i < registers * 2; i++)
                {
                    byte b = (byte)(Registers[(ushort)(address + i / 2)] >> (i % 2 == 0 ? 8 : 0));
                    if (b == 0)
                        break;
                    bytes.Add(b);
                }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        public void WriteU32(ushort address, uint value)
        {
            lock (SyncRoot)
            {
                Registers[address] = (ushort)(HighWordFirst ? value >> 16 : value);
                Registers[(ushort)(address + 1)] = (ushort)(HighWordFirst ? value : value >> 16);
            }
        }

        public void WriteFloat(ushort address, float value)
        {
            WriteU32(address, BitConverter.SingleToUInt32Bits(value));
        }

        /// <summary>Fills the given number of registers, padding with zero bytes.</summary>
        public void WriteString(ushort address, string value, int registers)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            lock (SyncRoot)
                for (int i = 0; i < registers; i++)
                {
                    int hi = 2 * i < bytes.Length ? bytes[2 * i] : 0;
                    int lo = 2 * i + 1 < bytes.Length ? bytes[2 * i + 1] : 0;
                    Registers[(ushort)(address + i)] = (ushort)((hi << 8) | lo);
                }
        }

        /// <summary>Sets the word order registers (2499 and 2004) to ABCD or CDAB.</summary>
        public void SetWordOrder(ushort wordOrder)
        {
            Registers[WordOrderRegister] = wordOrder;
            Registers[WordOrderSettingRegister] = wordOrder;
        }

        private void LoadRegisterMap(string json)
        {
            using (var doc = JsonDocument.Parse(json))
            {
                JsonElement root = doc.RootElement;
                SetWordOrder(root.GetProperty("wordOrder").GetString() == "ABCD" ? ABCD : CDAB);
                foreach (JsonElement e in root.GetProperty("registers").EnumerateArray())
                {
                    ushort address = e.GetProperty("address").GetUInt16();
                    if (e.TryGetProperty("u16", out JsonElement v))
                        Registers[address] = v.GetUInt16();
                    else if (e.TryGetProperty("u32", out v))
                        WriteU32(address, v.GetUInt32());
                    else if (e.TryGetProperty("float", out v))
                        WriteFloat(address, v.GetSingle());
                    else if (e.TryGetProperty("string", out v))
                        WriteString(address, v.GetString(), e.GetProperty("registers").GetInt32());
                    else if (e.TryGetProperty("date", out v))
                        WriteU32(address, (uint)(DateTime.Parse(v.GetString(), System.Globalization.CultureInfo.InvariantCulture) - new DateTime(1970, 1, 1)).TotalSeconds);
                    else if (e.TryGetProperty("version", out v))
                    {
                        string[] parts = v.GetString().Split('.');
                        WriteU32(address, (uint.Parse(parts[0]) << 16) | uint.Parse(parts[1]));
                    }
                    else
                        throw new InvalidDataException($"Register map entry at {address} has no value.");
                }
                if (root.TryGetProperty("coils", out JsonElement coils))
                    foreach (JsonElement c in coils.EnumerateArray())
                        Coils[c.GetUInt16()] = true;
            }
        }

        #endregion

        #region Modbus

        /// <summary>
        /// Answers one protocol data unit (function code first). Function codes 1, 3, 5, 6, 15 and
        /// 16 work on the register memory; 0x64 (connection mode) is stored like 16 at its start
        /// address and acknowledged; any other code gets exception 1 (illegal function).
        /// </summary>
        public byte[] Process(byte[] pdu)
        {
            byte fc = pdu[0];
            try
            {
                int address = (pdu[1] << 8) | pdu[2];
                int value = (pdu[3] << 8) | pdu[4];
                switch (fc)
                {
                    case 1:
                    {
                        if (value < 1 || value > 2000) return Exception(fc, 3);
                        if (address + value > 65536) return Exception(fc, 2);
                        var reply = new byte[2 + (value + 7) / 8];
                        reply[0] = fc;
                        reply[1] = (byte)(reply.Length - 2);
                        lock (SyncRoot)
                            for (int i = 0; i < value; i++)
                                if (Coils[address + i])
                                    reply[2 + i / 8] |= (byte)(1 << (i % 8));
                        return reply;
                    }
                    case 3:
                    {
                        if (value < 1 || value > 125) return Exception(fc, 3);
                        if (address + value > 65536) return Exception(fc, 2);
                        var reply = new byte[2 + 2 * value];
                        reply[0] = fc;
                        reply[1] = (byte)(2 * value);
                        lock (SyncRoot)
                            for (int i = 0; i < value; i++)
                            {
                                reply[2 + 2 * i] = (byte)(Registers[address + i] >> 8);
                                reply[3 + 2 * i] = (byte)Registers[address + i];
                            }
                        return reply;
                    }
                    case 5:
                        if (value != 0xFF00 && value != 0) return Exception(fc, 3);
                        Coils[address] = value == 0xFF00;
                        return Copy(pdu, 5);
                    case 6:
                        Registers[address] = (ushort)value;
                        return Copy(pdu, 5);
                    case 15:
                        if (value < 1 || pdu.Length < 6 + (value + 7) / 8) return Exception(fc, 3);
                        if (address + value > 65536) return Exception(fc, 2);
                        lock (SyncRoot)
                            for (int i = 0; i < value; i++)
                                Coils[address + i] = (pdu[6 + i / 8] & (1 << (i % 8))) != 0;
                        return Copy(pdu, 5);
                    case 16:
                    case 0x64:
                        if (value < 1 || pdu.Length < 6 + 2 * value) return Exception(fc, 3);
                        if (address + value > 65536) return Exception(fc, 2);
                        lock (SyncRoot)
                            for (int i = 0; i < value; i++)
                                Registers[address + i] = (ushort)((pdu[6 + 2 * i] << 8) | pdu[7 + 2 * i]);
                        return Copy(pdu, 5);
                    default:
                        return Exception(fc, 1);
                }
            }
            catch (IndexOutOfRangeException)
            {
                return Exception(fc, 3);
            }
        }

        private static byte[] Exception(byte fc, byte code)
        {
            return new byte[] { (byte)(fc | 0x80), code };
        }

        private static byte[] Copy(byte[] pdu, int count)
        {
            var reply = new byte[count];
            Array.Copy(pdu, reply, count);
            return reply;
        }

        private void ServeTcp(TcpClient client)
        {
            Interlocked.Increment(ref _connections);
            try
            {
                NetworkStream stream = client.GetStream();
                while (!_stopping)
                {
                    byte[] header = ReadExactly(stream, 7);
                    if (header == null)
                        return;
                    int length = (header[4] << 8) | header[5];
                    byte[] pdu = ReadExactly(stream, length - 1);
                    if (pdu == null || pdu.Length == 0)
                        return;
                    if (Silent)
                        continue;
                    byte[] reply = Process(pdu);
                    var frame = new byte[7 + reply.Length];
                    Array.Copy(header, frame, 4);
                    frame[4] = (byte)((reply.Length + 1) >> 8);
                    frame[5] = (byte)(reply.Length + 1);
                    frame[6] = header[6];
                    Array.Copy(reply, 0, frame, 7, reply.Length);
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
            finally
            {
                Interlocked.Decrement(ref _connections);
                client.Dispose();
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int done = 0; done < count;)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n == 0)
                    return null;
                done += n;
            }
            return buffer;
        }

        /// <summary>
        /// RTU frames are told apart by their length (known for every function code served) or, for
        /// others, by a pause. A frame with a wrong CRC is dropped, as a device does.
        /// </summary>
        private void ServeRtu(PseudoTerminal pty)
        {
            var frame = new List<byte>();
            var buffer = new byte[512];
            while (!_stopping)
            {
                int n = pty.Read(buffer, frame.Count == 0 ? 200 : 20);
                if (n < 0)
                    return;
                if (n == 0)
                {
                    // A pause ends a frame of unknown length; what is left is dropped.
                    if (frame.Count > 0)
                        Answer(pty, frame);
                    frame.Clear();
                    continue;
                }
                for (int i = 0; i < n; i++)
                    frame.Add(buffer[i]);
                int expected = ExpectedRtuLength(frame);
                if (expected > 0 && frame.Count >= expected)
                {
                    Answer(pty, frame.GetRange(0, expected));
                    frame.RemoveRange(0, expected);
                }
            }
        }

        private static int ExpectedRtuLength(List<byte> frame)
        {
            if (frame.Count < 2)
                return 0;
            switch (frame[1])
            {
                case 1: case 3: case 5: case 6:
                    return 8;
                case 15: case 16: case 0x64:
                    return frame.Count < 7 ? 0 : 9 + frame[6];
                default:
                    return 0;
            }
        }

        private void Answer(PseudoTerminal pty, List<byte> frame)
        {
            if (frame.Count < 4 || Silent)
                return;
            byte[] bytes = frame.ToArray();
            if (Crc16(bytes, bytes.Length - 2) != (bytes[bytes.Length - 2] | (bytes[bytes.Length - 1] << 8)))
                return;
            var pdu = new byte[bytes.Length - 3];
            Array.Copy(bytes, 1, pdu, 0, pdu.Length);
            byte[] reply = Process(pdu);
            var answer = new byte[reply.Length + 3];
            answer[0] = bytes[0];
            Array.Copy(reply, 0, answer, 1, reply.Length);
            ushort crc = Crc16(answer, answer.Length - 2);
            answer[answer.Length - 2] = (byte)crc;
            answer[answer.Length - 1] = (byte)(crc >> 8);
            pty.Write(answer);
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

        #endregion

        #region UDP device search

        private void ServeUdp(UdpClient udp)
        {
            while (!_stopping)
            {
                IPEndPoint sender = null;
                byte[] request;
                try { request = udp.Receive(ref sender); }
                catch (SocketException) { if (_stopping) return; continue; }
                catch (ObjectDisposedException) { return; }

                byte[] reply = null;
                if (request.Length >= 6 && request[0] == 0xA1 && request[1] == 0x15)
                    reply = SearchReply();
                else if (request.Length >= 5 && request[0] == 'L' && request[1] == 'O' && request[2] == 'C' && request[4] == 0xFF)
                    reply = Encoding.ASCII.GetBytes(ReadString(LocationRegister, 8));
                if (reply != null && !Silent)
                    udp.Send(reply, reply.Length, sender);
            }
        }

        /// <summary>
        /// 23 bytes: the request's first 3 bytes, MAC at 4..9, IPv4 address at 10..13, device type at
        /// 14, active Modbus TCP connections at 16, Modbus TCP port (big-endian) at 21..22.
        /// </summary>
        private byte[] SearchReply()
        {
            var reply = new byte[23];
            reply[0] = 0xA1;
            reply[1] = 0x15;
            reply[2] = 0x02;
            Array.Copy(MacAddress, 0, reply, 4, 6);
            Array.Copy(IPAddress.Loopback.GetAddressBytes(), 0, reply, 10, 4);
            reply[14] = DeviceType;
            reply[16] = (byte)_connections;
            reply[21] = (byte)(TcpPort >> 8);
            reply[22] = (byte)TcpPort;
            return reply;
        }

        #endregion

        private void StartThread(string name, ThreadStart start)
        {
            var t = new Thread(start) { IsBackground = true, Name = "SensorStandIn " + name };
            lock (_threads) _threads.Add(t);
            t.Start();
        }

        private sealed class Disposer : IDisposable
        {
            private readonly Action _action;
            public Disposer(Action action) { _action = action; }
            public void Dispose() { _action(); }
        }
    }
}
