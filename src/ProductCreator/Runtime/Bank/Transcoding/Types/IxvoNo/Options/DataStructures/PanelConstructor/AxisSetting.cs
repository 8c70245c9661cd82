/*
 * Converts a panel constructor axis setting between scene form and bank DataObject form. The axes
 * mask is stored as an int, the two sizes as floats and the localization key as a string. There
 * are no scene references to resolve, so both directions always return Success.
 */
using ProductCreator.Runtime.Bank.Data;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures.PanelConstructor
{
    using aSetting = Shared.Options.PanelConstructor.AxisSetting;
    
    internal static class AxisSetting
    {
        /// <summary>
        /// Each key string is what ties a written value to its Read, so these texts must match the
        /// keys present in stored data.
        /// </summary>
        private static readonly ParameterDescriptor<int> ParameterAxes = new ParameterDescriptor<int>("axes");
        private static readonly ParameterDescriptor<float> ParameterDefaultSize = new ParameterDescriptor<float>("default_size");
        private static readonly ParameterDescriptor<float> ParameterMaxSize = new ParameterDescriptor<float>("max_size");
        private static readonly ParameterDescriptor<string> ParameterLocalizationLey = new ParameterDescriptor<string>("localization_ley");
        
        internal static TranscodeResult TryTranscodeToBank(
            ref ProductToBankTask task,
            aSetting axisSetting,
            out DataObject axisSettingAsDataObject)
        {
            axisSettingAsDataObject = DataObject.Create();

            // The axes mask is widened to int for storage; the sizes and key are written
            // unchanged.
            axisSettingAsDataObject
                .Write(ParameterAxes, (int) axisSetting.axes)
                .Write(ParameterDefaultSize, axisSetting.defaultSize)
                .Write(ParameterMaxSize, axisSetting.maxSize)
                .Write(ParameterLocalizationLey, axisSetting.localizationKey);

            return TranscodeResult.Success;
        }
        
        internal static TranscodeResult TryTranscodeFromBank(
            ref BankToProductTask task,
            DataObject axisSettingAsDataObject,
            out aSetting axisSetting)
        {
            axisSetting = new aSetting();

            // The stored mask is narrowed to byte before the AxesMask cast, so flags above the low
            // eight bits are dropped: a stored 5 comes back as 5, while 261 would also come back
            // as 5.
            axisSetting.axes = (Shared.Enums.AxesMask) ((byte)axisSettingAsDataObject.Read(ParameterAxes));
            axisSetting.defaultSize = axisSettingAsDataObject.Read(ParameterDefaultSize);
            axisSetting.maxSize = axisSettingAsDataObject.Read(ParameterMaxSize);
            axisSetting.localizationKey = axisSettingAsDataObject.Read(ParameterLocalizationLey);
            
            return TranscodeResult.Success;
        }
    }
}
