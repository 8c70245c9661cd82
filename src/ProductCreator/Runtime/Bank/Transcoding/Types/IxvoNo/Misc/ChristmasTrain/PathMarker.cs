/*
 * Converts PathMarker components to and from bank data objects, storing only the float maximum
 * distance to the next marker against the owning game object's id. Each method makes one pass over
 * the task's queue and handles only its own component type, requeuing everything else. It reports
 * NoneOfMyBusiness for other types, and the lookup's result when the game object cannot be
 * resolved.
 */
using ProductCreator.Runtime.Bank.Data;
using static ProductCreator.Runtime.Bank.Data.Component;
using Component = ProductCreator.Runtime.Bank.Data.Component;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Misc.ChristmasTrain {
  internal static class PathMarker {
    private const TypeCode MyTypeCode = TypeCode.PathMarker;

    [ProductToBank]
    internal static TranscodeResult ProductToBank(ref ProductToBankTask task) {
      var resultsAggregator = new TranscodeResultAggregator();
      // Bounding the loop by the starting count stops requeued items from being visited again in
      // the same call. For example, two items give two iterations regardless of what is re-added.
      var componentsCount   = task.remainingComponents.Count;
      
      for (var i = 0; i < componentsCount; i++) {
        var component = task.remainingComponents.Dequeue();
        if (component is not ProductCreator.Runtime.Shared.Misc.ChristmasTrain.PathMarker pathMarker) {
          task.remainingComponents.Enqueue(component);
          resultsAggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
          continue;
        }

        // A marker whose game object has no id yet is put back rather than saved with a missing
        // owner.
        var componentResult = task.idGenerators.gameObjects.TryGetByUnityObject(pathMarker.gameObject, out var gameObjectId);
        if (componentResult.type != TranscodeResult.ResultType.Success) {
          task.remainingComponents.Enqueue(component);
          resultsAggregator.AddResult(componentResult);
          continue;
        }

        var componentAsDataObject = Component.Create(gameObjectId, MyTypeCode);
        componentAsDataObject.data.Write(ParameterMaxDistanceToNextMarker, pathMarker.maxDistanceToNextMarker);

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
        // Matching is done on the stored type code alone, since bank components carry no other
        // type information here.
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
        
        // The component is added only once its owner has been resolved, so a failed lookup leaves
        // the game object untouched.
        var component = gameObject.AddComponent<ProductCreator.Runtime.Shared.Misc.ChristmasTrain.PathMarker>();
        component.maxDistanceToNextMarker = componentAsDataObject.data.Read(ParameterMaxDistanceToNextMarker);
        
        resultsAggregator.AddResult(TranscodeResult.Success);
      }
      
      return resultsAggregator.GetAggregatedResult();
    }

    /// <summary>
    /// This is the key the distance is written and read under, and both directions must agree on
    /// it.
    /// </summary>
    private static readonly ParameterDescriptor<float> ParameterMaxDistanceToNextMarker = new(name: "max_distance_to_next_marker");
  }
}
