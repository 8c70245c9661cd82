/*
 * The two single length units, meter and foot, as separate values.
 */
namespace IxvoNo.Common
{
    public enum MeasurementUnitType : byte
    {
        Meter,
        Foot
    }
}
