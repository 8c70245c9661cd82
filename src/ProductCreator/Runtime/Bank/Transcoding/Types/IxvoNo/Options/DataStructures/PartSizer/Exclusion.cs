/*
 * Converts a part sizer exclusion between scene form and bank DataObject form. The excluded
 * transform is stored as the id of its game object, and the apply filter as an axes mask cast to
 * int. On the way back the id is resolved to a game object, whose transform is restored. A failed
 * id lookup in either direction returns that result and leaves the output at defaults.
 */
using ProductCreator.Runtime.Bank.Data;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures.PartSizer
{
    using exclusion = Shared.Options.PartSizer.Exclusion;
    
    internal static class Exclusion
    {
        private static readonly ParameterDescriptor<int> ParameterTransformGameObjectId =
            new ParameterDescriptor<int>("transform_game_object_id");
        private static readonly ParameterDescriptor<int> ParameterApplyFilter =
            new ParameterDescriptor<int>("apply_filter");
        
        internal static TranscodeResult TryTranscodeToBank(
            ref ProductToBankTask task,
            exclusion exclusion,
            out DataObject exclusionAsDataObject)
        {
            // Assigned first so the out parameter is set even when the id lookup fails.
            exclusionAsDataObject = DataObject.Create();

            // The id is taken for the transform's game object, since the id generator works on
            // game objects, not on Transform components.
            TranscodeResult result = task.idGenerators.gameObjects.TryGetByUnityObject(
                exclusion.transform.gameObject, out var transformGameObjectId);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }

            exclusionAsDataObject
                .Write(ParameterTransformGameObjectId, transformGameObjectId)
                .Write(ParameterApplyFilter, (int) exclusion.applyFilter);

            return TranscodeResult.Success;
        }
        
        internal static TranscodeResult TryTranscodeFromBank(
            ref BankToProductTask task,
            DataObject exclusionAsDataObject,
            out exclusion exclusion)
        {
            exclusion = new exclusion();
            
            // A failed lookup returns before any field is set, so the exclusion stays at its
            // defaults.
            TranscodeResult result = task.idGenerators.gameObjects.TryGetById(
                exclusionAsDataObject.Read(ParameterTransformGameObjectId), out var transformGameObject);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }
            // Each GameObject has exactly one Transform, so taking it from the resolved game
            // object restores the original reference without a component lookup.
            exclusion.transform = transformGameObject.transform;
            
            // The filter is narrowed to byte before the AxesMask cast, so only its low eight bits
            // survive: a stored 4 comes back as 4.
            exclusion.applyFilter =
                (Shared.Enums.AxesMask) ((byte)exclusionAsDataObject.Read(ParameterApplyFilter));

            return TranscodeResult.Success;
        }
    }
}
