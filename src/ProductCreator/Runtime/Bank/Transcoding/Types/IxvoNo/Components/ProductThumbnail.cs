/*
 * Transcodes the product thumbnail component in both directions. ProductToBank takes each
 * ProductThumbnail off the task's queue and finds the bank id of its game object. It then
 * registers the texture with the texture bank and stores the returned guid in a component under
 * "thumbnail_id". BankToProduct does the reverse: it resolves the game object and the texture,
 * then adds the component. Components it does not handle, or whose game object id lookup fails, go
 * back on the queue for another pass or handler. Each outcome is fed to an aggregator, whose
 * combined result is returned.
 */
#pragma warning disable IDE0060
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Shared;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Components
{
  static class ProductThumbnail
  {
    private const Data.Component.TypeCode MyTypeCode = Data.Component.TypeCode.ProductThumbnail; 
    
    private static readonly Bank.Data.ParameterDescriptor<SerializableGuid> ParameterThumbnailId =
      new Bank.Data.ParameterDescriptor<SerializableGuid>("thumbnail_id");

    [ProductToBank]
    internal static TranscodeResult ProductToBank(ref ProductToBankTask task)
    {
      var aggregator = new TranscodeResultAggregator();
      // Size is captured before the loop, so each component present at the start is dequeued
      // exactly once. Re-enqueued ones are not revisited in this pass and keep their relative
      // order.
      for (int i = 0, size = task.remainingComponents.Count; i < size; ++i) {
        var productComponent = task.remainingComponents.Dequeue();
        
        var thumbnailComponent = productComponent as Shared.Components.ProductThumbnail;
        if (thumbnailComponent == null) {
          task.remainingComponents.Enqueue(productComponent);
          aggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
          continue;
        }
        
        var gameObject = thumbnailComponent.gameObject;
        var gidResult = task.idGenerators.gameObjects.TryGetByUnityObject(gameObject, out var bankGameObjectId);
        if (gidResult.type != TranscodeResult.ResultType.Success) {
          task.remainingComponents.Enqueue(productComponent);
          aggregator.AddResult(gidResult);
          continue;
        }
        
        var thumbnailId = task.textureBank.TextureToId(thumbnailComponent.thumbnail);

        var bankComponent = Bank.Data.Component.Create(bankGameObjectId, MyTypeCode);
        bankComponent.data.Write(ParameterThumbnailId, thumbnailId);

        task.result.components.Add(bankComponent);
        
        // When several thumbnails are present, the task keeps the guid of the last one processed.
        task.productThumbnailId = thumbnailId; 
            
        aggregator.AddResult(TranscodeResult.Success);
      }
      
      return aggregator.GetAggregatedResult();
    }

    [BankToProduct]
    internal static TranscodeResult BankToProduct(ref BankToProductTask task)  {
      var aggregator = new TranscodeResultAggregator();
      for (int i = 0, size = task.remainingComponents.Count; i < size; ++i) {
        Bank.Data.Component bankComponent = task.remainingComponents.Dequeue();
        
        // Bank components are plain data, so they are matched by type code rather than by C# type.
        if (bankComponent.componentTypeCode != Bank.Data.Component.TypeCode.ProductThumbnail) {
          task.remainingComponents.Enqueue(bankComponent);
          aggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
          continue;
        }
        
        var gidResult = task.idGenerators.gameObjects.TryGetById(bankComponent.gameObjectId, out var gameObject);
        if (gidResult.type != TranscodeResult.ResultType.Success) {
          task.remainingComponents.Enqueue(bankComponent);
          aggregator.AddResult(gidResult);
          continue;
        }

        var thumbnailId = bankComponent.data.Read(ParameterThumbnailId);
        var thumbnail = task.textureBank.IdToTexture(thumbnailId);
        
        var thumbnailComponent = gameObject.AddComponent<Shared.Components.ProductThumbnail>();
        thumbnailComponent.thumbnail = thumbnail;
        
        aggregator.AddResult(TranscodeResult.Success);
      }

      return aggregator.GetAggregatedResult();
    }
  }
}
