/*
 * Converts ClipOnTarget components between their scene form and the bank's data objects, in both
 * directions. ProductToBank makes one pass over the queue of unprocessed components and keeps only
 * ClipOnTarget instances. For each one it resolves the game object id and turns every path sample
 * into a data object through ClipOnPathSample. It saves those as an array in the task's
 * data-object storage and records a bank component holding the array id, the gizmo flag and the
 * gizmo colour. BankToProduct reverses this: it reloads and decodes the sample array and adds a
 * filled-in ClipOnTarget to the resolved game object.
 */
using ProductCreator.Runtime.Bank.Data;
using static ProductCreator.Runtime.Bank.Data.Component;
using ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures;
using UnityEngine;
using Component = ProductCreator.Runtime.Bank.Data.Component;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Components {
  internal static class ClipOnTarget {
    private const TypeCode MyTypeCode = TypeCode.ClipOnTarget;

    [ProductToBank]
    internal static TranscodeResult ProductToBank(ref ProductToBankTask task) {
      var resultsAggregator = new TranscodeResultAggregator();
      // The count is taken before the loop because items go back onto the same queue, so the loop
      // visits each starting item exactly once. For example, with 3 queued items the loop runs 3
      // times even though non-matching ones re-enter the queue.
      var componentsCount   = task.remainingComponents.Count;
      
      for (var i = 0; i < componentsCount; i++) {
        var component = task.remainingComponents.Dequeue();
        // Components of other types are returned to the back of the queue untouched and reported
        // as NoneOfMyBusiness, leaving them for other transcoders.
        if (component is not ProductCreator.Runtime.Shared.Components.ClipOnTarget typedComponent) {
          task.remainingComponents.Enqueue(component);
          resultsAggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
          continue;
        }

        // The owning game object must already have an id. If it has none, the component is
        // requeued and the lookup's own result is reported instead of Success.
        var gameObjectResult = task.idGenerators.gameObjects.TryGetByUnityObject(typedComponent.gameObject, out var gameObjectId);
        if (gameObjectResult.type != TranscodeResult.ResultType.Success) {
          task.remainingComponents.Enqueue(component);
          resultsAggregator.AddResult(gameObjectResult);
          continue;
        }
        
        
        // A null sample array is treated as empty, so the component is still saved, with an empty
        // array, rather than failing.
        var pathSamplesResult = DataObjectArrayHelper.TryTranscodeArrayToBank(
            ref task,
            typedComponent.pathSamples ?? System.Array.Empty<ProductCreator.Runtime.Shared.Components.ClipOnTarget.PathSample>(),
            ClipOnPathSample.TryTranscodeToBank,
            out var pathSamples
          );
        if (pathSamplesResult.type != TranscodeResult.ResultType.Success) {
          task.remainingComponents.Enqueue(component);
          resultsAggregator.AddResult(pathSamplesResult);
          continue;
        }
        
        // The array is saved only after every sample has converted, so a failed component leaves
        // nothing in storage. The returned id is what the bank component stores.
        var pathSamplesArrayId = task.result.dataObjectsStorage.SaveArray(pathSamples);

        var componentAsDataObject = Component.Create(gameObjectId, MyTypeCode);
        var componentData
          = componentAsDataObject.data.Write(ParameterPathSamplesArrayId, pathSamplesArrayId);
        componentData
          = componentData.Write(ParameterDrawGizmos, typedComponent.drawGizmos);
        componentData.Write(ParameterGizmoColor, typedComponent.gizmoColor);
        
        task.result.components.Add(componentAsDataObject);
        resultsAggregator.AddResult(TranscodeResult.Success);
      }

      return resultsAggregator.GetAggregatedResult();
    }

    [BankToProduct]
    internal static TranscodeResult BankToProduct(ref BankToProductTask task) {
      var resultsAggregator = new TranscodeResultAggregator();
      // This is the same single pass as ProductToBank: the count fixed beforehand limits the loop
      // to the items present at the start.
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
        
        
        
        // The stored id leads to the sample array saved by ProductToBank, and each element is
        // decoded back into a PathSample by ClipOnPathSample.
        var pathSamplesArrayId = componentAsDataObject.data.Read(ParameterPathSamplesArrayId);
        var pathSamplesAsArray = task.dataObjectsStorage.LoadArray(pathSamplesArrayId);

        var pathSamplesTranscodeResult
          = DataObjectArrayHelper.TryTranscodeArrayFromBank(
            ref task,
            pathSamplesAsArray,
            ClipOnPathSample.TryTranscodeFromBank,
            out ProductCreator.Runtime.Shared.Components.ClipOnTarget.PathSample[] pathSamples
          );
        if (pathSamplesTranscodeResult.type != TranscodeResult.ResultType.Success) {
          task.remainingComponents.Enqueue(componentAsDataObject);
          resultsAggregator.AddResult(pathSamplesTranscodeResult);
          continue;
        }
        
        // The component is added only after every lookup and all decoding have succeeded, so a
        // failed item leaves its game object unchanged and stays queued.
        var component = gameObject.AddComponent<ProductCreator.Runtime.Shared.Components.ClipOnTarget>();
        component.pathSamples = pathSamples;
        component.drawGizmos = componentAsDataObject.data.Read(ParameterDrawGizmos);
        component.gizmoColor = componentAsDataObject.data.Read(ParameterGizmoColor);
        
        resultsAggregator.AddResult(TranscodeResult.Success);
      }
      
      return resultsAggregator.GetAggregatedResult();
    }
    
    /// <summary>
    /// Each descriptor's name is the key its value is written under and read back by, so both
    /// methods must use the same descriptor for a field.
    /// </summary>
    private static readonly ParameterDescriptor<int>     ParameterPathSamplesArrayId = new(name: "path_samples_array_id");
    private static readonly ParameterDescriptor<bool>    ParameterDrawGizmos         = new(name: "draw_gizmos");
    private static readonly ParameterDescriptor<Color>   ParameterGizmoColor         = new(name: "gizmo_color");
  }
}
