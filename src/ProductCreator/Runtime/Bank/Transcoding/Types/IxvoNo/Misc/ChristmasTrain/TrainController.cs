/*
 * Converts TrainController components to and from bank data objects, storing the float speed and
 * the joint points. The joint points are an array of transforms. ComponentsArray<Transform> turns
 * them into an int array of ids on the way into the bank, and back into transforms on the way out.
 * Each method makes one pass over the task's queue, handles only its own type and requeues the
 * rest. An item whose owner or joint array cannot be resolved is also requeued with that result,
 * and nothing is recorded or added for it.
 */
using ProductCreator.Runtime.Bank.Data;
using static ProductCreator.Runtime.Bank.Data.Component;
using ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures;
using UnityEngine;
using Component = ProductCreator.Runtime.Bank.Data.Component;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Misc.ChristmasTrain {
  internal static class TrainController {
    private const TypeCode MyTypeCode = TypeCode.TrainController;

    [ProductToBank]
    internal static TranscodeResult ProductToBank(ref ProductToBankTask task) {
      var resultsAggregator = new TranscodeResultAggregator();
      // The count is taken first so that requeued items are not seen twice in one call.
      var componentsCount   = task.remainingComponents.Count;
      
      for (var i = 0; i < componentsCount; i++) {
        var component = task.remainingComponents.Dequeue();
        if (component is not ProductCreator.Runtime.Shared.Misc.ChristmasTrain.TrainController typedComponent) {
          task.remainingComponents.Enqueue(component);
          resultsAggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
          continue;
        }

        var componentResult = task.idGenerators.gameObjects.TryGetByUnityObject(typedComponent.gameObject, out var gameObjectId);
        if (componentResult.type != TranscodeResult.ResultType.Success) {
          task.remainingComponents.Enqueue(component);
          resultsAggregator.AddResult(componentResult);
          continue;
        }
        
        
        // If ComponentsArray reports anything but Success, the controller is requeued rather than
        // saved without its joint ids.
        var result = ComponentsArray<Transform>.TryTranscodeToBank(ref task, typedComponent.jointPoints, out var jointPointsGameObjectIds);
        if (result.type != TranscodeResult.ResultType.Success) {
          task.remainingComponents.Enqueue(component);
          resultsAggregator.AddResult(result);
          continue;
        }

        var componentAsDataObject = Component.Create(gameObjectId, MyTypeCode);
        // The joint ids are stored as one int array under a single key, next to the speed.
        componentAsDataObject.data
          .Write(ParameterSpeed,                  typedComponent.speed)
          .Write(ParameterJointPointsGameObjectIds,   jointPointsGameObjectIds);
        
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
        
        
        
        // This reads the int array of ids and turns it back into transforms. On failure the item
        // is requeued and its game object gets no controller.
        var componentArrayResult = ComponentsArray<Transform>.TryTranscodeFromBank(ref task, componentAsDataObject.data.Read(ParameterJointPointsGameObjectIds), out var jointPoints);
        if (componentArrayResult.type != TranscodeResult.ResultType.Success) {
          task.remainingComponents.Enqueue(componentAsDataObject);
          resultsAggregator.AddResult(componentArrayResult);
          continue;
        }
        
        // Speed and joint points are set on a component that is added only after every lookup has
        // succeeded.
        var component = gameObject.AddComponent<ProductCreator.Runtime.Shared.Misc.ChristmasTrain.TrainController>();
        component.speed          = componentAsDataObject.data.Read(ParameterSpeed);
        component.jointPoints    = jointPoints;
        
        resultsAggregator.AddResult(TranscodeResult.Success);
      }
      
      return resultsAggregator.GetAggregatedResult();
    }

    private static readonly ParameterDescriptor<float> ParameterSpeed                  = new(name: "speed");
    /// <summary>
    /// The descriptor holds an int array because the joint points are kept as ids, not as
    /// transforms.
    /// </summary>
    private static readonly ParameterDescriptor<int[]> ParameterJointPointsGameObjectIds   = new("joint_points_game_object_ids");
  }
}
