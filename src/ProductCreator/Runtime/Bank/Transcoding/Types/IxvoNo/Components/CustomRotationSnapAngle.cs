/*
 * Converts CustomRotationSnapAngle components to and from bank data objects, storing only the
 * integer snap angle against the owning game object's id. Both methods make one pass over the
 * task's queue and handle only their own component type. Items of another type, or whose game
 * object cannot be resolved, go back onto the queue with the reported result, so other transcoders
 * can still process them.
 */
using ProductCreator.Runtime.Bank.Data;
using static ProductCreator.Runtime.Bank.Data.Component;
using Component = ProductCreator.Runtime.Bank.Data.Component;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Components {
  internal static class CustomRotationSnapAngle {
    private const TypeCode MyTypeCode = TypeCode.CustomRotationSnapAngle;

    [ProductToBank]
    internal static TranscodeResult ProductToBank(ref ProductToBankTask task) {
      var resultsAggregator = new TranscodeResultAggregator();
      // The loop runs exactly as many times as there were items at the start, so each item is seen
      // once even though some are enqueued again.
      var componentsCount   = task.remainingComponents.Count;
      
      for (var i = 0; i < componentsCount; i++) {
        var component = task.remainingComponents.Dequeue();
        if (component is not ProductCreator.Runtime.Shared.Components.CustomRotationSnapAngle typedComponent) {
          task.remainingComponents.Enqueue(component);
          resultsAggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
          continue;
        }

        // Without an id for the owning game object the component cannot be recorded, so it is
        // requeued and the lookup's result is added in place of Success.
        var componentResult = task.idGenerators.gameObjects.TryGetByUnityObject(typedComponent.gameObject, out var gameObjectId);
        if (componentResult.type != TranscodeResult.ResultType.Success) {
          task.remainingComponents.Enqueue(component);
          resultsAggregator.AddResult(componentResult);
          continue;
        }

        var componentAsDataObject = Component.Create(gameObjectId, MyTypeCode);
        componentAsDataObject.data.Write(ParameterSnapAngle, typedComponent.snapAngle);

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

        // The bank component's game object id must map back to a scene object before any component
        // is added.
        var gameObjectResult = task.idGenerators.gameObjects.TryGetById(componentAsDataObject.gameObjectId, out var gameObject);
        if (gameObjectResult.type != TranscodeResult.ResultType.Success) {
          task.remainingComponents.Enqueue(componentAsDataObject);
          resultsAggregator.AddResult(gameObjectResult);
          continue;
        }
        
        var component = gameObject.AddComponent<ProductCreator.Runtime.Shared.Components.CustomRotationSnapAngle>();
        component.snapAngle = componentAsDataObject.data.Read(ParameterSnapAngle);
        
        resultsAggregator.AddResult(TranscodeResult.Success);
      }
      
      return resultsAggregator.GetAggregatedResult();
    }

    /// <summary>
    /// This is the key for the snap angle: ProductToBank writes the value under this name and
    /// BankToProduct reads it back.
    /// </summary>
    private static readonly ParameterDescriptor<int> ParameterSnapAngle = new(name: "snap_angle");
  }
}
