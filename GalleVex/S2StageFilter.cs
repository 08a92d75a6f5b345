/*
 * Value type grouping a filter grade with its boundary and hysteresis; copied on assignment.
 */
using System.Runtime.ExceptionServices;
namespace GalleVex
{
    public struct S2StageFilter
    {
        public ushort FilterGrade;
        public float Boundary; //滤波阈值
        public float Hysteresis; //滤波滞后

    }
}
