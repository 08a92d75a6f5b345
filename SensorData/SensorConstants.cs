/*
 * Defines the sensor types and families the program knows, and identifies a connected device by
 * the code signature it reports. SensorType keeps one table row per supported type that ties
 * signature, type, family and CPU together. Every lookup scans that table with LINQ Single, so
 * signatures and types must each stay unique in it. The remaining enums name analog channels,
 * analog error kinds and relay states.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SensorData
{

    /// <summary>
    /// The Description text is what GetTypeName passes on for display. KM69 and KM_51 have no row
    /// in the type table, so GetCodeSignature throws for them and no signature resolves to them.
    /// </summary>
    public enum eType
    {
        [Description("Unknown")]
        unknown,
        [Description("FA500 DP")]
        FA500_DP,
        [Description("FA500")]
        FA500,
        [Description("FA510")]
        FA510,
        [Description("FA510p")]
        FA510p,
        [Description("FA505")]
        FA505,
        [Description("FA515")]
        FA515,
        [Description("FA515Ex")]
        FA515Ex,
        [Description("FA540")]
        FA540,
        [Description("FA545")]
        FA545,
        [Description("FA550")]
        FA550,
        [Description("KM PA/A")]
        KM_PA_A,
        [Description("KM PA/B")]
        KM_PA_B,
        [Description("KM AA/A")]
        KM_AA_A,
        [Description("IAC500")]
        IAC500,
        [Description("PTS500")]
        PTS500,
        [Description("FO510")]
        FO510,
        [Description("OI510")]
        OI510,
        [Description("OC550")]
        OC550,
        [Description("FL510")]
        FL510,
        [Description("KM69")]
        KM69,
        [Description("KM 51")]
        KM_51,
    }

    /// <summary>
    /// A family groups several types; FL510 and OI510 are listed under FO.
    /// </summary>
    public enum eFamily
    {
        unknown,
        FA,
        KM,
        IAC,
        PTS,
        FO,
        OC,
    }

    /// <summary>
    /// One row of SensorType's table; Codesignature is the key matched against the value read from
    /// a device.
    /// </summary>
    public class SensorTypeDescription
    {
        public eFamily Family;
        public eType Type;
        public uint Codesignature;
        public eCpuType Cpu;
    }

    public enum eCpuType
    {
        STM32L151,
        STM32F103,
        STM32L431,
        L451,
    }

    public static class SensorType
    {
        /// <summary>
        /// This list holds all neccessary informations nedded for a normal serial comunication
        /// </summary>
        readonly static List<SensorTypeDescription> typeList =
            new List<SensorTypeDescription>
            {
                new SensorTypeDescription { Family= eFamily.FA, Type= eType.FA500,Codesignature=(0x71482155), Cpu=eCpuType.STM32F103 },
                new SensorTypeDescription { Family= eFamily.FA, Type= eType.FA500_DP, Codesignature=(0x78326522), Cpu=eCpuType.STM32L151 },
                new SensorTypeDescription { Family= eFamily.FA, Type= eType.FA505, Codesignature=(0x71482150), Cpu=eCpuType.STM32L151 },
                new SensorTypeDescription { Family= eFamily.FA, Type= eType.FA510,Codesignature=(0x704D5241), Cpu=eCpuType.STM32L151 },
                new SensorTypeDescription { Family= eFamily.FA, Type= eType.FA510p,Codesignature=(0x71482180), Cpu=eCpuType.STM32L151 },
                new SensorTypeDescription { Family= eFamily.FA, Type= eType.FA515,Codesignature=(0x71482145), Cpu=eCpuType.STM32L151 },
                new SensorTypeDescription { Family= eFamily.FA, Type= eType.FA515Ex,Codesignature=(0x71482170), Cpu=eCpuType.STM32L151 },
                new SensorTypeDescription { Family= eFamily.FA, Type= eType.FA540,Codesignature=(0x71482160), Cpu=eCpuType.STM32L151 },
                new SensorTypeDescription { Family= eFamily.FA, Type= eType.FA545,Codesignature=(0x71482165), Cpu=eCpuType.STM32L151 },
                new SensorTypeDescription { Family= eFamily.FA, Type= eType.FA550,Codesignature=(0x71482175), Cpu=eCpuType.STM32F103 },
                new SensorTypeDescription { Family= eFamily.KM, Type= eType.KM_PA_A,Codesignature=(0x71482185), Cpu=eCpuType.STM32F103 },
                new SensorTypeDescription { Family= eFamily.KM, Type= eType.KM_PA_B,Codesignature=(0x71482185)+0xB, Cpu=eCpuType.STM32F103 },
                new SensorTypeDescription { Family= eFamily.KM, Type= eType.KM_AA_A,Codesignature=(0x71482195), Cpu=eCpuType.STM32F103 },
                new SensorTypeDescription { Family= eFamily.FO, Type= eType.FO510,Codesignature=(0x71482200), Cpu=eCpuType.STM32L431 },
                new SensorTypeDescription { Family= eFamily.FO, Type= eType.FL510,Codesignature=(0x71482230), Cpu=eCpuType.STM32L431 },
                new SensorTypeDescription { Family= eFamily.FO, Type= eType.OI510,Codesignature=(0x71482205), Cpu=eCpuType.STM32L431 },
                new SensorTypeDescription { Family= eFamily.OC, Type= eType.OC550,Codesignature=(0x71482220), Cpu=eCpuType.STM32L431 },
                new SensorTypeDescription { Family= eFamily.IAC, Type= eType.IAC500, Codesignature=(0x71482210), Cpu=eCpuType.STM32F103 },
                new SensorTypeDescription { Family= eFamily.PTS, Type= eType.PTS500, Codesignature=(0x71482215), Cpu=eCpuType.STM32F103 },
            };

        /// <summary>
        /// Returns the eTyp structure for the device connected
        /// </summary>
        /// <param name="codesignature">the codesignature read from the device</param>
        /// <returns></returns>
        public static eType GetType(uint codesignature)
        {
            // Catches any failure of Single, whether no row matches or more than one does, and
            // maps it to eType.unknown instead of throwing.
            try
            {
                return typeList.Single(s => s.Codesignature == codesignature).Type;

            }
            catch (System.Exception)
            {

                return eType.unknown;
            }
        }

        /// <summary>
        /// Does not throw for an unlisted signature, because GetType has already mapped it to
        /// unknown before the description is taken.
        /// </summary>
        public static string GetTypeName(uint codesignature) =>
            Utilities.EnumExtension.ToDescription( GetType(codesignature));

        /// <summary>
        /// Unlike GetType, this has no fallback: a signature missing from the table, or listed
        /// twice, makes Single throw InvalidOperationException, so it only works for signatures
        /// that GetType resolves to a known type.
        /// </summary>
        public static eCpuType GetCpuType(uint codeSignature) =>
            typeList.Single(s => s.Codesignature == codeSignature).Cpu;

        /// <summary>
        /// Same precondition as GetCpuType: an unlisted signature throws InvalidOperationException.
        /// </summary>
        public static eFamily GetFamily(uint codeSignature) =>
            typeList.Single(s => s.Codesignature == codeSignature).Family;

        /// <summary>
        /// Reverse lookup by type that throws InvalidOperationException for unknown, KM69 and
        /// KM_51; for example KM_PA_B yields 0x71482185 + 0xB = 0x71482190.
        /// </summary>
        public static uint GetCodeSignature(eType type)
            => typeList.Single(s => s.Type == type).Codesignature;

    }

    /// <summary>
    /// The type of AnalogCalibration.SensorAnalogChannel.
    /// </summary>
    public enum eAnalogChannel
    {
        Ch1,
        Ch2,
    }

    public enum eAnalogError
    {
        ErrorLimits,
        ErrorHighLimit,
        ErrorLowLimit,
    }

    public enum RelaisState
    {
        close,
        open
    }

}
