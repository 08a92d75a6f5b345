/*
 * Holds a device's factory record and compares two records field by field.
 */
using System;

namespace SensorData
{    
    public class FactoryData : IComparable
    {
        public string Type;
        public uint ProductionCode { get; set; }
        public string SerialNumber { get; set; }
        public string SoftwareVersion { get; set; }
        public string HardwareVersion { get; set; }
        public DateTime ProductionDate { get; set; }
        public DateTime CalibrationDate { get; set; }
        public string PartNumber { get; set; }
        public uint CodeSignature;

        /// <summary>
        /// Acts as an equality test, not an ordering: it returns 0 only when all nine fields match,
        /// -1 for any difference and 1 for null, so two differing records each compare as -1 to the
        /// other. Strings use ordinal ==, and any argument that is not a FactoryData throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            var f = obj as FactoryData;
            if (f != null)
                if (this.Type == f.Type && this.ProductionCode == f.ProductionCode && this.SerialNumber == f.SerialNumber
                    && this.SoftwareVersion == f.SoftwareVersion && this.HardwareVersion == f.HardwareVersion
                    && this.ProductionDate == f.ProductionDate && this.CalibrationDate == f.CalibrationDate
                    && this.PartNumber == f.PartNumber && this.CodeSignature == f.CodeSignature)
                    return 0;
                else
                    return -1;
            else
                throw new ArgumentException("Object is not a FactoryData");
        }
    }
}
