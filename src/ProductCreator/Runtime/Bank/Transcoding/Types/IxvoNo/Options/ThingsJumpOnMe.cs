/*
 * Transcodes ThingsJumpOnMe option components between the product and the bank. Each direction
 * makes one pass over the task's queue of remaining components: entries of another type go back to
 * the queue as none of its business, entries whose game object id can't be resolved go back with
 * the lookup result, and the rest are converted and consumed. Every entry adds one result to an
 * aggregator, whose combined result is returned.
 */
using ProductCreator.Runtime.Shared.Options;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options
{
	internal static class ThingsJumpOnMe
	{
		/// <summary>
		/// Marks stored components as this type; BankToProduct takes only entries carrying this
		/// code.
		/// </summary>
		private const Data.Component.TypeCode MyTypeCode = Data.Component.TypeCode.ThingsJumpOnMe;
		
		#region Parameters

		private static readonly Data.ParameterDescriptor<Shared.SerializableGuid> ParameterOptionId =
			new Data.ParameterDescriptor<Shared.SerializableGuid>("option_id");

		private static readonly Data.ParameterDescriptor<bool> ParameterDefaultValue =
			new Data.ParameterDescriptor<bool>("default_value");

		private static readonly Data.ParameterDescriptor<bool> ParameterIsUserOption =
			new Data.ParameterDescriptor<bool>("is_user_option");
		
		#endregion

		#region Transcode From Product To Bank
		
		[ProductToBank]
		internal static TranscodeResult ProductToBank(ref ProductToBankTask task)
		{
			var resultAggregator = new TranscodeResultAggregator();

			// The count is captured before the loop, so each entry present at the start is
			// dequeued exactly once and re-enqueued entries aren't met again in this pass; e.g. a
			// queue of three holding one convertible ThingsJumpOnMe ends with the other two in
			// their original order.
			for (int componentIndex = 0, remainingComponentsCount = task.remainingComponents.Count; componentIndex < remainingComponentsCount; componentIndex++)
			{
				var unityComponent = task.remainingComponents.Dequeue();

				if (unityComponent is not Shared.Options.ThingsJumpOnMe thingsJumpOnMe)
				{
					task.remainingComponents.Enqueue(unityComponent);
					resultAggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
					continue;
				}

				var transcodeToBankResult = task.idGenerators.gameObjects.TryGetByUnityObject(thingsJumpOnMe.gameObject, out var gameObjectId);
				if (transcodeToBankResult.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(unityComponent);
					resultAggregator.AddResult(transcodeToBankResult);
					continue;
				}
				
				// The stored component is keyed by the owning game object's id and the type code,
				// with the option id, default value and user option flag as its parameters.
				var dataObject = Data.Component.Create(gameObjectId, MyTypeCode);

				var dataObjectWithParameters = dataObject.data.Write(ParameterOptionId, thingsJumpOnMe.optionId);
				dataObjectWithParameters = dataObjectWithParameters.Write(ParameterDefaultValue, thingsJumpOnMe.defaultValue);
				dataObjectWithParameters = dataObjectWithParameters.Write(ParameterIsUserOption, thingsJumpOnMe.isUserOption);
				
				task.result.components.Add(dataObject);
				resultAggregator.AddResult(TranscodeResult.Success);
			}
			
			return resultAggregator.GetAggregatedResult();
		}
		
		#endregion
		
		#region Transcode From Bank To Product

		[BankToProduct]
		internal static TranscodeResult BankToProduct(ref BankToProductTask task)
		{
			var resultAggregator = new TranscodeResultAggregator();

			for (int componentIndex = 0, remainingComponentsCount = task.remainingComponents.Count; componentIndex < remainingComponentsCount; componentIndex++)
			{
				var componentData = task.remainingComponents.Dequeue();

				if (componentData.componentTypeCode != MyTypeCode)
				{
					task.remainingComponents.Enqueue(componentData);
					resultAggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
					continue;
				}

				// The game object must already resolve on the product side; if its id doesn't, the
				// entry goes back to the queue.
				var gameObjectTransformResult = task.idGenerators.gameObjects.TryGetById(componentData.gameObjectId, out var gameObject);
				if (gameObjectTransformResult.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(componentData);
					resultAggregator.AddResult(gameObjectTransformResult);
					continue;
				}

				// The component is added only after the game object resolved, so a re-queued entry
				// hasn't added one on a failed pass.
				var thingsJumpOnMe = gameObject.AddComponent<Shared.Options.ThingsJumpOnMe>();
				
				thingsJumpOnMe.optionId = componentData.data.Read(ParameterOptionId);
				thingsJumpOnMe.defaultValue = componentData.data.Read(ParameterDefaultValue);
				thingsJumpOnMe.isUserOption = componentData.data.Read(ParameterIsUserOption);
				
				resultAggregator.AddResult(TranscodeResult.Success);
			}
			
			return resultAggregator.GetAggregatedResult();
		}
		
		#endregion
	}
}
