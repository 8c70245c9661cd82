/*
 * Converts a single artboard PredefinedElement to a DataObject and back. The texture is exchanged
 * for a SerializableGuid id through the task's texture bank, while rotation, position and size are
 * copied as plain values. Both methods always return Success, so callers never receive a failure
 * from these conversions.
 */
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Shared;
using static ProductCreator.Runtime.Shared.Options.Artboards;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures.Artboards {
  internal static class PredefinedElement {
    internal static TranscodeResult TryTranscodeToBank(
      ref ProductToBankTask task,
      ProductCreator.Runtime.Shared.Options.Artboards.PredefinedElement predefinedElement,
      out DataObject           predefinedElementAsDataObject
    ) {
      // The texture itself is not stored, only its id from the texture bank. TryTranscodeFromBank
      // passes the same id to IdToTexture to recover it.
      var textureId = task.textureBank.TextureToId(predefinedElement.texture);

      // Each Write's return value is assigned back, so the variable holds the object with every
      // field written so far.
      predefinedElementAsDataObject = DataObject.Create();
      predefinedElementAsDataObject = predefinedElementAsDataObject.Write(ParameterTextureId, textureId);
      predefinedElementAsDataObject = predefinedElementAsDataObject.Write(ParameterRotation,  predefinedElement.rotation);
      predefinedElementAsDataObject = predefinedElementAsDataObject.Write(ParameterPosition,  predefinedElement.position);
      predefinedElementAsDataObject = predefinedElementAsDataObject.Write(ParameterSize,      predefinedElement.size);

      return TranscodeResult.Success;
    }
    
    internal static TranscodeResult TryTranscodeFromBank(
      ref BankToProductTask task,
      DataObject            predefinedElementAsDataObject,
      out ProductCreator.Runtime.Shared.Options.Artboards.PredefinedElement predefinedElement
    ) {
      // The texture is looked up from its stored id before the new element is built.
      var predefinedElementTexture = task.textureBank.IdToTexture(predefinedElementAsDataObject.Read(ParameterTextureId));

      predefinedElement = new ProductCreator.Runtime.Shared.Options.Artboards.PredefinedElement();
      predefinedElement.texture  = predefinedElementTexture;
      predefinedElement.rotation = predefinedElementAsDataObject.Read(ParameterRotation);
      predefinedElement.position = predefinedElementAsDataObject.Read(ParameterPosition);
      predefinedElement.size     = predefinedElementAsDataObject.Read(ParameterSize);
      
      return TranscodeResult.Success;
    }
    
    /// <summary>
    /// These are the keys for the four fields, and both methods must use these same descriptors.
    /// </summary>
    private static readonly ParameterDescriptor<SerializableGuid> ParameterTextureId   = new(name: "texture_id");
    private static readonly ParameterDescriptor<float>            ParameterRotation    = new("rotation");
    private static readonly ParameterDescriptor<Vector2>          ParameterPosition    = new("position");
    private static readonly ParameterDescriptor<Vector2>          ParameterSize        = new("size");
  }
}
