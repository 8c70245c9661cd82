/*
 * Unit systems for lengths; Meters and m share the Metric value, Feet and ft the Imperial value.
 */
namespace IxvoNo.Common
{
    public enum MeasurementUnit : byte
    {
        Metric,
        Imperial,
        Meters = Metric,
        m = Metric,
        Feet = Imperial,
        ft = Imperial
    }
}
