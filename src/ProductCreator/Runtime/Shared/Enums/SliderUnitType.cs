/*
 * Slider unit kinds stored as bytes; each plural member is an alias with its singular's value, so
 * Degree == Degrees.
 */
using System;

namespace ProductCreator.Runtime.Shared.Enums
{
    [Serializable]
    public enum SliderUnitType : byte
    {
        Degree = 10,
        Percent = 20,
        MetricUnit = 30,
        Number = 40,
        None = 0,
        Degrees = Degree,
        Percents = Percent,
        Units = MetricUnit,
        Numbers = Number,
    }
}
