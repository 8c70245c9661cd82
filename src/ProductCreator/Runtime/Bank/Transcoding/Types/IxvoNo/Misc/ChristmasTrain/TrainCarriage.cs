/*
 * Converts TrainCarriage components to and from bank data objects. The carriage's front and rear
 * joint points are transforms, so ProductToBank stores them as the ids of their game objects.
 * Those ids come from the same game-object id generator used for the carriage's own owner.
 * BankToProduct resolves the ids back to game objects and assigns their transforms. Each method
 * makes one pass over the task's queue. An item of another type, or one with any of its three game
 * objects unresolved, is requeued with the corresponding result, and nothing is recorded or added
 * for it.
 */
using ProductCreator.Runtime.Bank.Data;
using static ProductCreator.Runtime.Bank.Data.Component;
using Component = ProductCreator.Runtime.Bank.Data.Component;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Misc.ChristmasTrain {
  internal static class TrainCarriage {
    private const TypeCode MyTypeCode = TypeCode.TrainCarriage;

    [ProductToBank]
    internal static TranscodeResult ProductToBank(ref ProductToBankTask task) {
      var resultsAggregator = new TranscodeResultAggregator();
      // The count is fixed beforehand so that items requeued during the loop are not revisited in
      // this call.
      var componentsCount   = task.remainingComponents.Count;
      
      for (var i = 0; i < componentsCount; i++) {
        var component = task.remainingComponents.Dequeue();
        if (component is not ProductCreator.Runtime.Shared.Misc.ChristmasTrain.TrainCarriage typedComponent) {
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
        
        // Joint points are referenced through their game objects' ids. The front point is checked
        // before the rear, so when both are missing only the front point's result is reported for
        // that item.
        var frontJointPointTranscodeResult = task.idGenerators.gameObjects.TryGetByUnityObject(typedComponent.frontJointPoint.gameObject, out var frontJointPointId);
        if (frontJointPointTranscodeResult.type != TranscodeResult.ResultType.Success) {
          task.remainingComponents.Enqueue(component);
          resultsAggregator.AddResult(frontJointPointTranscodeResult);
          continue;
        }

        var rearJointPointTranscodeResult = task.idGenerators.gameObjects.TryGetByUnityObject(typedComponent.rearJointPoint.gameObject, out var rearJointPointId);
        if (rearJointPointTranscodeResult.type != TranscodeResult.ResultType.Success) {
          task.remainingComponents.Enqueue(component);
          resultsAggregator.AddResult(rearJointPointTranscodeResult);
          continue;
        }

        // The bank component is created only after all three ids have resolved, so the bank never
        // holds a carriage with a missing joint reference.
        var componentAsDataObject = Component.Create(gameObjectId, MyTypeCode);
        componentAsDataObject.data
          .Write(ParameterFrontJointPointGameObjectId, frontJointPointId)
          .Write(ParameterRearJointPointGameObjectId,  rearJointPointId);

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
        
        // The stored front and rear ids are game-object ids, looked up in the same generator as
        // the carriage's owner.
        var frontJointPointGameObjectResult = task.idGenerators.gameObjects.TryGetById(componentAsDataObject.data.Read(ParameterFrontJointPointGameObjectId), out var frontJointPointGameObject);
        if (frontJointPointGameObjectResult.type != TranscodeResult.ResultType.Success) {
          task.remainingComponents.Enqueue(componentAsDataObject);
          resultsAggregator.AddResult(frontJointPointGameObjectResult);
          continue;
        }

        var rareJointPointGameObjectResult = task.idGenerators.gameObjects.TryGetById(componentAsDataObject.data.Read(ParameterRearJointPointGameObjectId), out var rareJointPointGameObject);
        if (rareJointPointGameObjectResult.type != TranscodeResult.ResultType.Success) {
          task.remainingComponents.Enqueue(componentAsDataObject);
          resultsAggregator.AddResult(rareJointPointGameObjectResult);
          continue;
        }
        
        // The component is added only after the owner, front and rear have all resolved. Its joint
        // points are set to those game objects' transforms, mirroring how ProductToBank took the
        // game object of each transform.
        var component = gameObject.AddComponent<ProductCreator.Runtime.Shared.Misc.ChristmasTrain.TrainCarriage>();
        component.frontJointPoint = frontJointPointGameObject.transform;
        component.rearJointPoint  = rareJointPointGameObject.transform;
        
        resultsAggregator.AddResult(TranscodeResult.Success);
      }
      
      return resultsAggregator.GetAggregatedResult();
    }

    /// <summary>
    /// These are the keys for the two joint-point game object ids. The front and rear names must
    /// stay distinct, and each must be identical in both directions.
    /// </summary>
    private static readonly ParameterDescriptor<int> ParameterFrontJointPointGameObjectId = new(name: "front_joint_point_game_object_id");
    private static readonly ParameterDescriptor<int> ParameterRearJointPointGameObjectId  = new(name: "rear_joint_point_game_object_id");
  }
}
