/*
 * Converts a part sizer axis setting between scene form and bank DataObject form. The axes mask is
 * stored as an int. Each limit is stored as a flag and a value pair, and both are written even
 * when the flag is false, so the value round-trips unchanged. An internal value offset is copied
 * as a float. There are no scene references, so both directions always return Success.
 */
using ProductCreator.Runtime.Bank.Data;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures.PartSizer
{
    using aSetting = Shared.Options.PartSizer.AxisSetting;
    
    internal static class AxisSetting
    {
        /// <summary>
        /// Each has-flag and its limit use separate keys, so reading one never depends on the
        /// other.
        /// </summary>
        private static readonly ParameterDescriptor<int> ParameterAxes = new ParameterDescriptor<int>("axes");
        private static readonly ParameterDescriptor<bool> ParameterHasMaxLimit = new ParameterDescriptor<bool>("has_max_limit");
        private static readonly ParameterDescriptor<float> ParameterMaxLimit = new ParameterDescriptor<float>("max_limit");
        private static readonly ParameterDescriptor<bool> ParameterHasMinLimit = new ParameterDescriptor<bool>("has_min_limit");
        private static readonly ParameterDescriptor<float> ParameterMinLimit = new ParameterDescriptor<float>("min_limit");
        private static readonly ParameterDescriptor<float> ParameterInternalValueOffset = new ParameterDescriptor<float>("internal_value_offset");
        
        internal static TranscodeResult TryTranscodeToBank(
            ref ProductToBankTask task,
            aSetting axisSetting,
            out DataObject axisSettingAsDataObject)
        {
            axisSettingAsDataObject = DataObject.Create();

            // The limit values are written whatever their flags say; whether a limit applies is
            // left to the consumer of the setting.
            axisSettingAsDataObject
                .Write(ParameterAxes, (int) axisSetting.axes)
                .Write(ParameterHasMaxLimit, axisSetting.hasMaxLimit)
                .Write(ParameterMaxLimit, axisSetting.maxLimit)
                .Write(ParameterHasMinLimit, axisSetting.hasMinLimit)
                .Write(ParameterMinLimit, axisSetting.minLimit)
                .Write(ParameterInternalValueOffset, axisSetting.internalValueOffset);

            return TranscodeResult.Success;
        }
        
        internal static TranscodeResult TryTranscodeFromBank(
            ref BankToProductTask task,
            DataObject axisSettingAsDataObject,
            out aSetting axisSetting)
        {
            axisSetting = new aSetting();

            // The stored mask is narrowed to byte before the AxesMask cast, so flags above the low
            // eight bits are dropped: a stored 3 comes back as 3.
            axisSetting.axes = (Shared.Enums.AxesMask) ((byte)axisSettingAsDataObject.Read(ParameterAxes));
            axisSetting.hasMaxLimit = axisSettingAsDataObject.Read(ParameterHasMaxLimit);
            axisSetting.maxLimit = axisSettingAsDataObject.Read(ParameterMaxLimit);
            axisSetting.hasMinLimit = axisSettingAsDataObject.Read(ParameterHasMinLimit);
            axisSetting.minLimit = axisSettingAsDataObject.Read(ParameterMinLimit);
            axisSetting.internalValueOffset = axisSettingAsDataObject.Read(ParameterInternalValueOffset);
            
            return TranscodeResult.Success;
        }
    }
}
