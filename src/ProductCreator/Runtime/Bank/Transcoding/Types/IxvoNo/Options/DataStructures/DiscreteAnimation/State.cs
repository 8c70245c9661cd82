/*
 * Converts a discrete animation state between scene form and bank DataObject form. The linked
 * objects list goes through GameObjectsArray, which gives an int array on the way out and takes
 * one on the way back. That array is written inline under a single key, unlike the artboard lists,
 * which are saved as separate storage arrays and referenced by id. The display value and local
 * position are copied as they are.
 */
using ProductCreator.Runtime.Bank.Data;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures.DiscreteAnimation
{
    using state = Shared.Options.DiscreteAnimation.State;

    internal static class State
    {
        private static readonly ParameterDescriptor<float> ParameterDisplayValue =
            new ParameterDescriptor<float>("display_value");
        private static readonly ParameterDescriptor<Vector3> ParameterLocalPosition =
            new ParameterDescriptor<Vector3>("local_position");
        private static readonly ParameterDescriptor<int[]> ParameterLinkedObjectsArray =
            new ParameterDescriptor<int[]>("linked_objects_array");

        internal static TranscodeResult TryTranscodeToBank(
            ref ProductToBankTask task,
            state state,
            out DataObject stateAsDataObject)
        {
            stateAsDataObject = DataObject.Create();

            TranscodeResult result;
            
            // The linked objects are converted first, so a failing conversion returns before
            // anything is written to the DataObject.
            result = GameObjectsArray.TryTranscodeToBank(
                ref task, state.linkedObjects, out var linkedObjectsArray);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }

            stateAsDataObject
                .Write(ParameterDisplayValue, state.displayValue)
                .Write(ParameterLocalPosition, state.localPosition)
                .Write(ParameterLinkedObjectsArray, linkedObjectsArray);

            return TranscodeResult.Success;
        }

        internal static TranscodeResult TryTranscodeFromBank(
            ref BankToProductTask task,
            DataObject stateAsDataObject,
            out state state)
        {
            state = new state();

            TranscodeResult result;

            // The int array is read and handed straight back to GameObjectsArray; its result is
            // returned unchanged if it is not Success.
            result = GameObjectsArray.TryTranscodeFromBank(
                ref task, stateAsDataObject.Read(ParameterLinkedObjectsArray),
                out var linkedObjects);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }

            // The state's fields are set only after the linked objects convert, so a failure
            // leaves the new state at its defaults.
            state.displayValue = stateAsDataObject.Read(ParameterDisplayValue);
            state.localPosition = stateAsDataObject.Read(ParameterLocalPosition);
            state.linkedObjects = linkedObjects;

            return TranscodeResult.Success;
        }
    }
}
