/*
 * Converts user animation options between the product form, a Shared.Options.Animation component
 * on a GameObject, and the bank form, a Component record of type UserAnimation with four named
 * parameters. Each direction makes one pass over the task's queue of pending components, converts
 * those it can and puts the rest back. The GameObject and the referenced UnityEngine.Animation are
 * resolved through the task's id generators, so both must already have ids before an option can be
 * converted.
 */
using System;
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Shared;
using ProductCreator.Runtime.Shared.Options;
using UnityEngine;
using Component = ProductCreator.Runtime.Bank.Data.Component;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options
{
	internal static class Animation
	{
		/// <summary>
		/// Marks bank records as belonging to this converter: ProductToBank stamps it on new
		/// records and BankToProduct selects records by it.
		/// </summary>
		private const Component.TypeCode MyTypeCode = Component.TypeCode.UserAnimation;

		private static readonly ParameterDescriptor<SerializableGuid> ParameterOptionId = new ParameterDescriptor<SerializableGuid>("option_id");
		private static readonly ParameterDescriptor<string>           ParameterLocalizationKey = new ParameterDescriptor<string>("localization_key");
		private static readonly ParameterDescriptor<float>            ParameterDefaultValue = new ParameterDescriptor<float>("default_value");
		/// <summary>
		/// Holds the integer id that idGenerators.animations gives the referenced animation, not
		/// the animation itself.
		/// </summary>
		private static readonly ParameterDescriptor<int>              ParameterAnimationId     = new ParameterDescriptor<int>("switchable_part_game_object_id");

		[ProductToBank]
		internal static TranscodeResult ProductToBank(ref ProductToBankTask task)
		{
			var aggregator = new TranscodeResultAggregator();

			// n is fixed from the starting count, so each component present at entry is visited
			// exactly once even though some are put back. Put-back items go to the back, so
			// afterwards the leftovers keep their original relative order. With an empty queue n
			// is -1 and the body never runs.
			for (int i = 0, n = task.remainingComponents.Count - 1; i <= n; i++)
			{
				var component = task.remainingComponents.Dequeue();
				if (!(component is Shared.Options.Animation source))
				{
					// Components of other types go back unchanged for other converters and are
					// reported as NoneOfMyBusiness.
					task.remainingComponents.Enqueue(component);
					aggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
					continue;
				}

				var result = task.idGenerators.gameObjects.TryGetByUnityObject(source.gameObject, out int gameObjectId);
				if (result.type != TranscodeResult.ResultType.Success)
				{
					// A failed lookup leaves the component queued and records that failure, so the
					// option is not written until its GameObject has an id.
					task.remainingComponents.Enqueue(component);
					aggregator.AddResult(result);
					continue;
				}

				result = task.idGenerators.animations.TryGetByUnityObject(source.animation, out int animationId);
				if (result.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(component);
					aggregator.AddResult(result);
					continue;
				}

				var desComponent = Component.Create(gameObjectId, MyTypeCode);
				// Each Write returns the data to write the next parameter into, so the calls are
				// chained by reassigning desData.
				var desData      = desComponent.data.Write(ParameterOptionId, source.optionId);

				desData = desData.Write(ParameterLocalizationKey, source.localizationKey);
				desData = desData.Write(ParameterDefaultValue, source.defaultValue);
				desData.Write(ParameterAnimationId, animationId);

				task.result.components.Add(desComponent);
				aggregator.AddResult(TranscodeResult.Success);
			}

			return aggregator.GetAggregatedResult();
		}

		[BankToProduct]
		internal static TranscodeResult BankToProduct(ref BankToProductTask task)
		{
			var aggregator = new TranscodeResultAggregator();

			for (int i = 0, n = task.remainingComponents.Count - 1; i <= n; i++)
			{
				var component = task.remainingComponents.Dequeue();
				if (component.componentTypeCode != MyTypeCode)
				{
					task.remainingComponents.Enqueue(component);
					aggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
					continue;
				}

				var result = task.idGenerators.gameObjects.TryGetById(component.gameObjectId, out UnityEngine.GameObject gameObject);
				if (result.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(component);
					aggregator.AddResult(result);
					continue;
				}

				var animationId = component.data.Read(ParameterAnimationId);
				result = task.idGenerators.animations.TryGetById(animationId, out UnityEngine.Animation animation);
				if (result.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(component);
					aggregator.AddResult(result);
					continue;
				}

				// Both lookups run before AddComponent, so a record that is put back has added
				// nothing to the GameObject.
				var productComponent = gameObject.AddComponent<Shared.Options.Animation>();

				productComponent.optionId           = component.data.Read(ParameterOptionId);
				productComponent.localizationKey    = component.data.Read(ParameterLocalizationKey);
				productComponent.defaultValue       = component.data.Read(ParameterDefaultValue);
				productComponent.animation          = animation;

				aggregator.AddResult(TranscodeResult.Success);
			}

			return aggregator.GetAggregatedResult();
		}
	}
}
