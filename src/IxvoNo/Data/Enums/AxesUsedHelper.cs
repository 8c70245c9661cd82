/*
 * Converts between AxisUsed and AxesMask in both directions with a plain cast, so the two enums
 * must keep matching numeric values.
 */
namespace IxvoNo.Data.Enums {
    public static class AxisUsedHelper {

        public static ProductCreator.Runtime.Shared.Enums.AxesMask ToAxesMask(this AxisUsed axisUsed) => (ProductCreator.Runtime.Shared.Enums.AxesMask)axisUsed;

        public static AxisUsed ToAxisUsed(this ProductCreator.Runtime.Shared.Enums.AxesMask axesMask) => (AxisUsed)axesMask;

    }
}
