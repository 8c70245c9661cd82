/*
 * Converts Options components, each holding a list of choices, between their scene form and their
 * bank form. Going to the bank, it resolves the owning GameObject's ID and converts each entry of
 * the options list through Option.TryTranscodeToBank. It saves the resulting data objects as one
 * array in the result's shared storage and writes that array's ID, with three other values, into a
 * new bank component. Going back, it loads the array by that ID, converts it into Option entries
 * and assigns them to a freshly added Options component. Components it doesn't own, or can't
 * finish, stay in the task queue.
 */
using ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options;
using ProductCreator.Runtime.Shared;
using ProductOptions = ProductCreator.Runtime.Shared.Options.Options;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options
{
    internal static class Options
    {
        private const Data.Component.TypeCode MyTypeCode = Data.Component.TypeCode.Options;
        
        /// <summary>
        /// Only the options array's storage ID is a parameter. The list itself lives in the shared
        /// data object storage.
        /// </summary>
        private static readonly Data.ParameterDescriptor<SerializableGuid> ParameterOptionId = new("option_id");
        private static readonly Data.ParameterDescriptor<string> ParameterLocalizationKey = new("localization_key");
        private static readonly Data.ParameterDescriptor<string> ParameterDefaultOptionLocalizationKey = new("default_option_localization_key");
        private static readonly Data.ParameterDescriptor<int> ParameterOptionsArrayId = new("options_array_id");

        [ProductToBank]
        internal static TranscodeResult ProductToBank(ref ProductToBankTask task)
        {
            var resultAggregator = new TranscodeResultAggregator();

            // Each component that is present when the loop starts is dequeued exactly once.
            // Put-back ones move to the end of the queue and aren't revisited in this call.
            for (int i = 0, count = task.remainingComponents.Count; i < count; i++)
            {
                var component = task.remainingComponents.Dequeue();

                if (!(component is ProductOptions productOptions)) 
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
                    continue;
                }

                var transcodeResult = task.idGenerators.gameObjects.TryGetByUnityObject(productOptions.gameObject, out var optionsGameObjectId);
                if (transcodeResult.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }
                
                // Every entry of the options list is converted through Option.TryTranscodeToBank.
                // If the helper reports failure, the whole component goes back to the queue and
                // nothing is saved.
                transcodeResult = DataObjectArrayHelper.TryTranscodeArrayToBank(
                    ref task, 
                    productOptions.options, 
                    DataStructures.Option.TryTranscodeToBank, 
                    out var dataObjects);
                
                if (transcodeResult.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }
                
                // The array is saved only after its conversion succeeded, so a failed component
                // leaves no array in storage. The returned ID is what links the component to its
                // list.
                var dataObjectsArrayId = task.result.dataObjectsStorage.SaveArray(dataObjects);
                
                var bankOptionsComponent = Data.Component.Create(optionsGameObjectId, Data.Component.TypeCode.Options);
                var optionsData = bankOptionsComponent.data;
                optionsData = optionsData.Write(ParameterOptionId, productOptions.optionId);
                optionsData = optionsData.Write(ParameterLocalizationKey, productOptions.localizationKey);
                optionsData = optionsData.Write(ParameterDefaultOptionLocalizationKey, productOptions.defaultOptionLocalizationKey);
                // The array ID is written last. BankToProduct reads it back to find the list
                // again.
                optionsData = optionsData.Write(ParameterOptionsArrayId, dataObjectsArrayId);
                
                task.result.components.Add(bankOptionsComponent);
                resultAggregator.AddResult(TranscodeResult.Success);
            }

            return resultAggregator.GetAggregatedResult();
        }
        
        [BankToProduct]
        internal static TranscodeResult BankToProduct(ref BankToProductTask task)
        {
            var resultAggregator = new TranscodeResultAggregator();

            for (int i = 0, count = task.remainingComponents.Count; i < count; i++)
            {
                var component = task.remainingComponents.Dequeue();

                if (component.componentTypeCode != Data.Component.TypeCode.Options)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
                    continue;
                }

                // The array ID is read before the GameObject lookup, but it is used only once that
                // lookup has succeeded.
                var optionsDataObjectArrayId = component.data.Read(ParameterOptionsArrayId);
                
                var transcodeResult = task.idGenerators.gameObjects.TryGetById(component.gameObjectId, out var optionsGameObject);
                if (transcodeResult.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }
                
                // LoadArray runs on every attempt, and the loaded data objects are turned back
                // into Option entries one by one.
                transcodeResult = DataObjectArrayHelper.TryTranscodeArrayFromBank(
                    ref task,
                    task.dataObjectsStorage.LoadArray(optionsDataObjectArrayId), 
                    DataStructures.Option.TryTranscodeFromBank, 
                    out ProductOptions.Option[] options);

                if (transcodeResult.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }
                
                // The Options component is added only after the owner lookup and the array
                // conversion have both succeeded, so a failure leaves the GameObject unchanged.
                var productOptions = optionsGameObject.AddComponent<ProductOptions>();
                
                productOptions.optionId = component.data.Read(ParameterOptionId);
                productOptions.localizationKey = component.data.Read(ParameterLocalizationKey);
                productOptions.defaultOptionLocalizationKey = component.data.Read(ParameterDefaultOptionLocalizationKey);
                // The array built by the helper is assigned as it was returned.
                productOptions.options = options;

                resultAggregator.AddResult(TranscodeResult.Success);
            }
            
            return resultAggregator.GetAggregatedResult();
        }
    }
}
