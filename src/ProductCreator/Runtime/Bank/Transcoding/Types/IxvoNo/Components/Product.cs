/*
 * Converts the Product component, which carries the product's id, to and from bank data. Besides
 * recording the component, ProductToBank copies that id into task.productId. BankToProduct sets
 * task.result to the component it adds, so these two passes are where the task learns which
 * product it is handling. Other items pass through the queue unchanged, and a Product whose game
 * object cannot be resolved is requeued with the lookup result.
 */
using ProductCreator.Runtime.Bank.Data;
using static ProductCreator.Runtime.Bank.Data.Component;
using ProductCreator.Runtime.Shared;
using Component = ProductCreator.Runtime.Bank.Data.Component;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Components {
  internal static class Product {
    private const TypeCode MyTypeCode = TypeCode.Product;

    [ProductToBank]
    internal static TranscodeResult ProductToBank(ref ProductToBankTask task) {
      var resultsAggregator = new TranscodeResultAggregator();
      // The count is fixed before the loop so that requeued items are not revisited within the
      // same call.
      var componentsCount   = task.remainingComponents.Count;
      
      for (var i = 0; i < componentsCount; i++) {
        var component = task.remainingComponents.Dequeue();
        if (component is not ProductCreator.Runtime.Shared.Components.Product typedComponent) {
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

        var componentAsDataObject = Component.Create(gameObjectId, MyTypeCode);
        componentAsDataObject.data.Write(ParameterProductId, typedComponent.id);

        task.result.components.Add(componentAsDataObject);
        // This is set for every Product component handled, so if the queue holds more than one,
        // the last one processed decides task.productId.
        task.productId = typedComponent.id;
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
        
        var component = gameObject.AddComponent<ProductCreator.Runtime.Shared.Components.Product>();
        // The id is read back as the SerializableGuid that ProductToBank wrote.
        component.id = componentAsDataObject.data.Read(ParameterProductId);
        
        // The added component becomes the task's result, so with several Product bank components
        // the last one processed wins.
        task.result = component;
        resultsAggregator.AddResult(TranscodeResult.Success);
      }
      
      return resultsAggregator.GetAggregatedResult();
    }

    /// <summary>
    /// This is the key for the product id, shared by both directions.
    /// </summary>
    private static readonly ParameterDescriptor<SerializableGuid> ParameterProductId = new(name: "product_id");
  }
}
