/*
 * Converts CustomCollisionCollider components to and from bank data objects. The only stored field
 * is the referenced collider, kept as an id from the task's collider id generator rather than as
 * the object itself. ProductToBank makes one pass over the queue, takes only
 * CustomCollisionCollider instances, resolves the game object id and then the collider id, and
 * records a bank component. BankToProduct matches on the type code, resolves both ids back to
 * objects and adds the component. Any item that is unmatched or unresolved goes back into the
 * queue, reported with the corresponding result.
 */
using ProductCreator.Runtime.Bank.Data;
using static ProductCreator.Runtime.Bank.Data.Component;
using Component = ProductCreator.Runtime.Bank.Data.Component;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Components {
  internal static class CustomCollisionCollider {
    private const TypeCode MyTypeCode = TypeCode.CustomCollisionCollider;

    [ProductToBank]
    internal static TranscodeResult ProductToBank(ref ProductToBankTask task) {
      var resultsAggregator = new TranscodeResultAggregator();
      // Fixing the count first means items requeued during the loop are not visited a second time
      // in this call.
      var componentsCount   = task.remainingComponents.Count;
      
      for (var i = 0; i < componentsCount; i++) {
        var component = task.remainingComponents.Dequeue();
        if (component is not ProductCreator.Runtime.Shared.Components.CustomCollisionCollider typedComponent) {
          task.remainingComponents.Enqueue(component);
          resultsAggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
          continue;
        }

        var gameObjectTranscodeResult = task.idGenerators.gameObjects.TryGetByUnityObject(typedComponent.gameObject, out var gameObjectId);
        if (gameObjectTranscodeResult.type != TranscodeResult.ResultType.Success) {
          task.remainingComponents.Enqueue(component);
          resultsAggregator.AddResult(gameObjectTranscodeResult);
          continue;
        }
        
        // The collider needs an id of its own, separate from the game object's. If it has none
        // yet, the component is requeued rather than saved without its reference.
        var colliderTranscodeResult = task.idGenerators.colliders.TryGetByUnityObject(typedComponent.collider, out var colliderId);
        if (colliderTranscodeResult.type != TranscodeResult.ResultType.Success) {
          task.remainingComponents.Enqueue(component);
          resultsAggregator.AddResult(colliderTranscodeResult);
          continue;
        }

        var componentAsDataObject = Component.Create(gameObjectId, MyTypeCode);
        componentAsDataObject.data.Write(ParameterColliderId, colliderId);

        task.result.components.Add(componentAsDataObject);
        resultsAggregator.AddResult(TranscodeResult.Success);
      }

      return resultsAggregator.GetAggregatedResult();
    }

    [BankToProduct]
    internal static TranscodeResult BankToProduct(ref BankToProductTask task) {
      var resultsAggregator = new TranscodeResultAggregator();
      var componentsCount   = task.remainingComponents.Count;
      
      for (var i = 0; i < componentsCount; i++) {
        var componentAsDataObject = task.remainingComponents.Dequeue();
        if (componentAsDataObject.componentTypeCode != MyTypeCode) {
          task.remainingComponents.Enqueue(componentAsDataObject);
          resultsAggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
          continue;
        }

        var gameObjectResult = task.idGenerators.gameObjects.TryGetById(componentAsDataObject.gameObjectId, out var gameObject);
        if (gameObjectResult.type != TranscodeResult.ResultType.Success) {
          task.remainingComponents.Enqueue(componentAsDataObject);
          resultsAggregator.AddResult(gameObjectResult);
          continue;
        }
        
        // The stored collider id is resolved before anything is added, so a missing collider never
        // leaves a half-set component on the game object.
        var colliderTranscodeResult = task.idGenerators.colliders.TryGetById(componentAsDataObject.data.Read(ParameterColliderId), out var collider);
        if (colliderTranscodeResult.type != TranscodeResult.ResultType.Success) {
          task.remainingComponents.Enqueue(componentAsDataObject);
          resultsAggregator.AddResult(colliderTranscodeResult);
          continue;
        }
        
        var component = gameObject.AddComponent<ProductCreator.Runtime.Shared.Components.CustomCollisionCollider>();
        component.collider = collider;
        
        resultsAggregator.AddResult(TranscodeResult.Success);
      }
      
      return resultsAggregator.GetAggregatedResult();
    }

    /// <summary>
    /// This is the key under which the collider id is written and read back, and both directions
    /// rely on this one descriptor.
    /// </summary>
    private static readonly ParameterDescriptor<int> ParameterColliderId = new(name: "collider_id");
  }
}
