/*
 * Bit flags for the X, Y and Z axes; combine them with bitwise OR.
 */
using System;

namespace ProductCreator.Runtime.Shared.Enums
{
    [Flags]
    public enum AxesMask : byte
    {
        None,
        X = 1 << 0,
        Y = 1 << 1,
        Z = 1 << 2,
    }
}
