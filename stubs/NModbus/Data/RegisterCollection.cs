// Stand-in for NModbus.Data.RegisterCollection of the NModbus package: registers built from bytes.
using System.Collections.ObjectModel;

namespace NModbus.Data
{
    /// <summary>
    /// Registers from bytes taken in pairs, high byte first; an odd last byte goes to the high half
    /// of a last register.
    /// </summary>
    public class RegisterCollection : Collection<ushort>
    {
        public RegisterCollection(byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i += 2)
                Add((ushort)((bytes[i] << 8) | (i + 1 < bytes.Length ? bytes[i + 1] : 0)));
        }

        /// <summary>The registers as bytes, high byte first.</summary>
        public byte[] NetworkBytes
        {
            get
            {
                var b = new byte[Count * 2];
                for (int i = 0; i < Count; i++)
                {
                    b[2 * i] = (byte)(this[i] >> 8);
                    b[2 * i + 1] = (byte)this[i];
                }
                return b;
            }
        }
    }
}
