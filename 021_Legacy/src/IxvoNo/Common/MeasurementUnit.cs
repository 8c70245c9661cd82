namespace IxvoNo.Common
{
    public enum MeasurementUnit : byte
    {
        Metric,
        Imperial
    }
}
