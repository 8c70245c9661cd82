/*
 * Converts an optional artboard part between scene form and bank DataObject form. It holds no
 * scene references, so neither direction can fail, and both always return Success. The side enum
 * is stored as an int, the size as an int and the switching option id as a serializable guid.
 */
using ProductCreator.Runtime.Bank.Data;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures.Artboards
{
    using optionalPart = Shared.Options.Artboards.OptionalPart;
    
    internal static class OptionalPart
    {
        private static readonly ParameterDescriptor<int> ParameterSide =
            new ParameterDescriptor<int>("side");
        private static readonly ParameterDescriptor<int> ParameterSize =
            new ParameterDescriptor<int>("size");
        private static readonly ParameterDescriptor<Shared.SerializableGuid> ParameterOptionIdThatSwitchesPart =
            new ParameterDescriptor<Shared.SerializableGuid>("option_id_that_switches_part");
        
        internal static TranscodeResult TryTranscodeToBank(
            ref ProductToBankTask task,
            optionalPart optionalPart,
            out DataObject optionalPartAsDataObject)
        {
            optionalPartAsDataObject = DataObject.Create();

            // The side enum is widened to int to match its descriptor; the guid is written as its
            // serializable form.
            optionalPartAsDataObject
                .Write(ParameterSide, (int) optionalPart.side)
                .Write(ParameterSize, optionalPart.size)
                .Write(ParameterOptionIdThatSwitchesPart, optionalPart.optionIdThatSwitchesPart);
            
            return TranscodeResult.Success;
        }

        internal static TranscodeResult TryTranscodeFromBank(
            ref BankToProductTask task,
            DataObject optionalPartAsDataObject,
            out optionalPart optionalPart)
        {
            optionalPart = new optionalPart();

            // The stored side is narrowed to byte before the PlaneSide cast, so only its low eight
            // bits are kept: a stored 2 gives PlaneSide value 2.
            optionalPart.side = (Shared.Options.Artboards.PlaneSide)
                (byte) optionalPartAsDataObject.Read(ParameterSide);
            optionalPart.size =
                optionalPartAsDataObject.Read(ParameterSize);
            optionalPart.optionIdThatSwitchesPart =
                optionalPartAsDataObject.Read(ParameterOptionIdThatSwitchesPart);
            
            return TranscodeResult.Success;
        }
    }
}
