using System.Runtime.InteropServices;

namespace ModbusLib
{

	/// <summary>
	/// Overlays the fields so float bits are reinterpreted as a uint without numeric conversion.
	/// ushortVal0 is the low half only on little-endian hosts.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct FLOAT_UNION
	{
		[FieldOffset(0)]
		public ushort ushortVal0; //low part (LS 2-bytes)

		[FieldOffset(2)]
		public ushort ushortVal1;	//high part (MS 2-bytes)

		[FieldOffset(0)]
		public uint dwordVal;

		[FieldOffset(0)]
		public float floatVal;

	}
}
