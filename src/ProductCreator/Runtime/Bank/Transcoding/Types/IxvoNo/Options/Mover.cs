/*
 * Converts Mover option components between their scene form and their bank form, in both
 * directions. ProductToBank takes scene components from the task's shared queue and resolves two
 * GameObject IDs: the mover's own and the one that carries the moved transform. It then writes a
 * bank component holding nine named parameters into the task result. BankToProduct picks bank
 * components with the Mover type code, resolves both IDs back to GameObjects, adds a Mover
 * component and fills it from the same parameters. Components that aren't movers, or whose lookups
 * fail, are put back in the queue and not handled.
 */
using System.Diagnostics.CodeAnalysis;
using ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options;
using ProductCreator.Runtime.Shared;
using UnityEngine;
using ProductMover = ProductCreator.Runtime.Shared.Options.Mover;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options
{
    public class Mover
    {
        private const Data.Component.TypeCode MyTypeCode = Data.Component.TypeCode.Mover;
        
        /// <summary>
        /// Both directions use these same descriptor objects, so a change to a name or value type
        /// here applies to writing and reading at once.
        /// </summary>
        private static readonly Data.ParameterDescriptor<SerializableGuid> ParameterOptionId = new("option_id");
        private static readonly Data.ParameterDescriptor<string> ParameterLocalizationKey = new("localization_key");
        private static readonly Data.ParameterDescriptor<int> ParameterSliderUnitType = new("slider_unit_type");
        private static readonly Data.ParameterDescriptor<float> ParameterDefaultValue = new("default_value");
        private static readonly Data.ParameterDescriptor<int> ParameterTransformToMoveGameObjectId = new("transform_to_move_game_object_id");
        private static readonly Data.ParameterDescriptor<Vector3> ParameterLocalPositionMin = new("local_position_min");
        private static readonly Data.ParameterDescriptor<Vector3> ParameterLocalPositionMax = new("local_position_max");
        private static readonly Data.ParameterDescriptor<float> ParameterValueMin = new("value_min");
        private static readonly Data.ParameterDescriptor<float> ParameterValueMax = new("value_max");

        /// <summary>
        /// Returns the aggregate of one result per dequeued component: NoneOfMyBusiness, a lookup
        /// failure, or Success.
        /// </summary>
        [ProductToBank]
        internal static TranscodeResult ProductToBank(ref ProductToBankTask task)
        {
            var resultAggregator = new TranscodeResultAggregator();

            // The count is taken before the loop, so each component present at the start is
            // dequeued exactly once, and put-back ones are not seen again in this call. For a
            // queue [A, Mover, B], A is re-enqueued, the Mover is converted and B is re-enqueued,
            // which leaves [A, B].
            for (int i = 0, count = task.remainingComponents.Count; i < count; i++)
            {
                var component = task.remainingComponents.Dequeue();

                // Non-mover components go back to the end of the queue so that other transcoders
                // can still take them.
                if (!(component is ProductMover productMover)) 
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
                    continue;
                }

                // The mover's own GameObject ID becomes the owner of the bank component. If the
                // lookup fails, the component is returned to the queue and the lookup's result is
                // recorded.
                var transcodeResult = task.idGenerators.gameObjects.TryGetByUnityObject(productMover.gameObject, out var moverGameObjectId);
                if (transcodeResult.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }
                
                // The moved Transform is stored as the ID of its GameObject, and BankToProduct
                // takes that GameObject's transform back. Both lookups finish before Create, so a
                // failure adds nothing to task.result.
                transcodeResult = task.idGenerators.gameObjects.TryGetByUnityObject(productMover.transformToMove.gameObject, out var transformToMoveGameObjectId);
                if (transcodeResult.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }
                
                var bankMoverComponent = Data.Component.Create(moverGameObjectId, Data.Component.TypeCode.Mover);
                var moverData = bankMoverComponent.data;
                
                // Each Write returns the data value that the next Write continues from. The slider
                // unit type is stored as an int.
                moverData = moverData.Write(ParameterOptionId, productMover.optionId);
                moverData = moverData.Write(ParameterLocalizationKey, productMover.localizationKey);
                moverData = moverData.Write(ParameterSliderUnitType, (int)productMover.sliderUnitType);
                moverData = moverData.Write(ParameterDefaultValue, productMover.defaultValue);
                moverData = moverData.Write(ParameterTransformToMoveGameObjectId, transformToMoveGameObjectId);
                moverData = moverData.Write(ParameterLocalPositionMin, productMover.localPositionMin);
                moverData = moverData.Write(ParameterLocalPositionMax, productMover.localPositionMax);
                moverData = moverData.Write(ParameterValueMin, productMover.valueMin);
                moverData = moverData.Write(ParameterValueMax, productMover.valueMax);

                // The component reaches the result only after every parameter has been written.
                task.result.components.Add(bankMoverComponent);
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

                // Bank components are matched by type code alone, because there is no scene type
                // to test against yet.
                if (component.componentTypeCode != Data.Component.TypeCode.Mover)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
                    continue;
                }
                
                var transcodeResult = task.idGenerators.gameObjects.TryGetById(component.gameObjectId, out var moverGameObject);
                if (transcodeResult.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }
                
                // The moved transform's GameObject ID comes from the component's own data, not
                // from its owner field.
                transcodeResult = task.idGenerators.gameObjects.TryGetById(component.data.Read(ParameterTransformToMoveGameObjectId), out var transformToMoveGameObject);
                if (transcodeResult.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    resultAggregator.AddResult(transcodeResult);
                    continue;
                }
                
                // The Mover is added only after both lookups succeed, so a component that fails
                // leaves its GameObject untouched.
                var productMover = moverGameObject.AddComponent<ProductMover>();

                productMover.optionId = component.data.Read(ParameterOptionId);
                productMover.localizationKey = component.data.Read(ParameterLocalizationKey);
                // The stored int is narrowed to a byte before the enum cast. Stored 2 gives 2, but
                // 258 would also give 2.
                productMover.sliderUnitType = (Shared.Enums.SliderUnitType)(byte)component.data.Read(ParameterSliderUnitType);
                productMover.defaultValue = component.data.Read(ParameterDefaultValue);
                // The moved Transform is rebuilt from the GameObject that the stored ID resolves
                // to.
                productMover.transformToMove = transformToMoveGameObject.transform;
                productMover.localPositionMin = component.data.Read(ParameterLocalPositionMin);
                productMover.localPositionMax = component.data.Read(ParameterLocalPositionMax);
                productMover.valueMin = component.data.Read(ParameterValueMin);
                productMover.valueMax = component.data.Read(ParameterValueMax);

                resultAggregator.AddResult(TranscodeResult.Success);
            }

            return resultAggregator.GetAggregatedResult();
        }
    }
}
