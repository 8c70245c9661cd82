/*
 * Converts the SelfJumpOnThings option component to and from a bank Component carrying three flat
 * values: the option id, the default value and the user-option flag. ProductToBank picks such
 * components out of the queue of Unity components and records them under their GameObject's id.
 * BankToProduct picks bank components by type code, resolves the GameObject and adds a freshly
 * filled component to it. No arrays or shared storage are involved, so each component needs only
 * the one GameObject lookup.
 */
using JetBrains.Annotations;
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Shared;
using ProductCreator.Runtime.Shared.Options;
using UnityEngine;
using Component = ProductCreator.Runtime.Bank.Data.Component;
using TypeCode = ProductCreator.Runtime.Bank.Data.Component.TypeCode;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options {
	internal static class SelfJumpOnThings {
		private static readonly ParameterDescriptor<SerializableGuid>
			ParameterOptionId = new ParameterDescriptor<SerializableGuid>("option_id");
		private static readonly ParameterDescriptor<bool>
			ParameterDefaultValue = new ParameterDescriptor<bool>("default_value");
		private static readonly ParameterDescriptor<bool>
			ParameterIsUserOption = new ParameterDescriptor<bool>("is_user_option");

		private const TypeCode MyTypeCode = TypeCode.SelfJumpOnThings;

		[ProductToBank]
		[UsedImplicitly]
		internal static TranscodeResult ProductToBank(ref ProductToBankTask task) {
			TranscodeResultAggregator aggregator = new TranscodeResultAggregator();
			
			for (int i = 0, topBound = task.remainingComponents.Count - 1; i <= topBound; ++i) {
				UnityEngine.Component nextComponent = task.remainingComponents.Dequeue();
				if (nextComponent is Shared.Options.SelfJumpOnThings productSelfJumpOnThings == false) {
					task.remainingComponents.Enqueue(nextComponent);
					aggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
					continue;
				}
				int gameObjectId;
				{
					var tryResult = task.idGenerators.gameObjects
										.TryGetByUnityObject(productSelfJumpOnThings.gameObject, out gameObjectId);
					// Without a GameObject id nothing is written; the component goes back on the
					// queue and the lookup's result is recorded.
					if (tryResult.type != TranscodeResult.ResultType.Success) {
						task.remainingComponents.Enqueue(nextComponent);
						aggregator.AddResult(tryResult);
						continue;
					}
				}

				var component = Component.Create(gameObjectId, TypeCode.SelfJumpOnThings);
				var dataObject = component.data
										.Write(ParameterOptionId, productSelfJumpOnThings.optionId)
										.Write(ParameterDefaultValue, productSelfJumpOnThings.defaultValue)
										.Write(ParameterIsUserOption, productSelfJumpOnThings.isUserOption);
				task.result.components.Add(component);
				aggregator.AddResult(TranscodeResult.Success);
			}
			
			return aggregator.GetAggregatedResult();
		}

		[BankToProduct]
		[UsedImplicitly]
		internal static TranscodeResult BankToProduct(ref BankToProductTask task) {
			TranscodeResultAggregator aggregator = new TranscodeResultAggregator();
			
			for (int i = 0, topBound = task.remainingComponents.Count - 1; i <= topBound; ++i) {
				Component component = task.remainingComponents.Dequeue();
				if (component.componentTypeCode != TypeCode.SelfJumpOnThings) {
					task.remainingComponents.Enqueue(component);
					aggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
					continue;
				}
				UnityEngine.GameObject gameObject;
				{
					var tryResult = task.idGenerators.gameObjects.TryGetById(component.gameObjectId, out gameObject);
					if (tryResult.type != TranscodeResult.ResultType.Success) {
						task.remainingComponents.Enqueue(component);
						aggregator.AddResult(tryResult);
						continue;
					}
				}

				// AddComponent runs only after the GameObject resolved, so a failed lookup adds
				// nothing for this component.
				var selfJumpOnThings = gameObject.AddComponent<Shared.Options.SelfJumpOnThings>();
				selfJumpOnThings.optionId = component.data.Read(ParameterOptionId);
				selfJumpOnThings.defaultValue = component.data.Read(ParameterDefaultValue);
				selfJumpOnThings.isUserOption = component.data.Read(ParameterIsUserOption);
				aggregator.AddResult(TranscodeResult.Success);
			}
			
			return aggregator.GetAggregatedResult();
		}
	}
}
