/*
 * Converts DiscreteAnimation option components between their scene form and their bank form. Like
 * the other options, it turns the owning GameObject and the GameObject of transformToMove into
 * ids. Its states array is transcoded element by element through DataObjectArrayHelper, using the
 * State converters from DataStructures. That array is saved in the task's data object storage, and
 * only the returned array id is written into the component. BankToProduct loads the array by that
 * id and converts it back before adding the component. Unhandled or unresolved components are
 * requeued.
 */
using System;
using UnityEngine;
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Shared;
using ProductCreator.Runtime.Shared.Enums;
using ProductCreator.Runtime.Shared.Options;
using ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures;
using Component = ProductCreator.Runtime.Bank.Data.Component;
using TypeCode = ProductCreator.Runtime.Bank.Data.Component.TypeCode;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options
{
	/// <summary>
	/// Holds only static members, so the transcoders are called without creating an instance.
	/// </summary>
	public class DiscreteAnimation
	{
		/// <summary>
		/// This is the type code ProductToBank assigns and BankToProduct accepts. Bank components
		/// with any other code are passed over.
		/// </summary>
		private const TypeCode MyTypeCode = TypeCode.UserDiscreteAnimation;

		[ProductToBank]
		internal static TranscodeResult ProductToBank(
			ref ProductToBankTask task)
		{
			var results = new TranscodeResultAggregator();

			for (int i = 0, count = task.remainingComponents.Count; i < count; ++i)
			{
				var unityComponent = task.remainingComponents.Dequeue();

				// It's not about our code
				var discreteAnimation = unityComponent as ProductCreator.Runtime.Shared.Options.DiscreteAnimation;
				if (discreteAnimation == null)
				{
					task.remainingComponents.Enqueue(unityComponent);
					results.AddResult(TranscodeResult.NoneOfMyBusiness);
					continue;
				}

				// Try to transcode
				TranscodeResult res;

				int ourGameObject;
				res = task.idGenerators.gameObjects.TryGetByUnityObject(
					discreteAnimation.gameObject,
					out ourGameObject);
				if (res.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(unityComponent);
					results.AddResult(res);
					continue;
				}

				int transformToMoveGameObject;
				res = task.idGenerators.gameObjects.TryGetByUnityObject(
					discreteAnimation.transformToMove.gameObject,
					out transformToMoveGameObject);
				if (res.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(unityComponent);
					results.AddResult(res);
					continue;
				}

				// The states are converted only after both GameObject ids resolved. If any state
				// fails, the helper's result is recorded, the component is requeued, and SaveArray
				// is not reached.
				var statesTrResult = DataObjectArrayHelper.TryTranscodeArrayToBank(
					ref task, discreteAnimation.states,
					DataStructures.DiscreteAnimation.State.TryTranscodeToBank,
					out var statesDataObjects);
				if (statesTrResult.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(unityComponent);
					results.AddResult(statesTrResult);
					continue;
				}

				// Success
				int statesArrayId = task.result.dataObjectsStorage.SaveArray(statesDataObjects);

				var component = Component.Create(
					gameObjectId: ourGameObject,
					componentTypeCode: TypeCode.UserDiscreteAnimation);

				var data = component.data;

				data = data.Write(ParameterOptionId, discreteAnimation.optionId);
				data = data.Write(ParameterLocalizationKey, discreteAnimation.localizationKey);
				data = data.Write(ParameterTransformToMoveGameObjectId, transformToMoveGameObject);
				// The enum is stored as an int. BankToProduct casts it back through byte.
				data = data.Write(ParameterSliderUnitType, (int)discreteAnimation.sliderUnitType);
				data = data.Write(ParameterStatesArrayId, statesArrayId);
				// The default index is stored as given. Nothing here checks it against the length
				// of the states array.
				data = data.Write(ParameterDefaultStateIndex, discreteAnimation.defaultStateIndex);

				task.result.components.Add(component);
				results.AddResult(TranscodeResult.Success);
			}

			return results.GetAggregatedResult();
		}

		[BankToProduct]
		internal static TranscodeResult BankToProduct(
			ref BankToProductTask task)
		{
			var results = new TranscodeResultAggregator();

			for (int i = 0, count = task.remainingComponents.Count; i < count; ++i)
			{
				var component = task.remainingComponents.Dequeue();

				if (component.componentTypeCode != MyTypeCode)
				{
					task.remainingComponents.Enqueue(component);
					results.AddResult(TranscodeResult.NoneOfMyBusiness);
					continue;
				}

				// Try to resolve and instantiate
				TranscodeResult res;

				UnityEngine.GameObject ourGameObject;
				res = task.idGenerators.gameObjects.TryGetById(
					component.gameObjectId, out ourGameObject);
				if (res.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(component);
					results.AddResult(res);
					continue;
				}

				UnityEngine.GameObject transformToMoveGameObject;
				res = task.idGenerators.gameObjects.TryGetById(
					component.data.Read(ParameterTransformToMoveGameObjectId),
					out transformToMoveGameObject);
				if (res.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(component);
					results.AddResult(res);
					continue;
				}

				// LoadArray runs with the stored id on each attempt, including retries after a
				// failure that requeued the component.
				int statesArrayId = component.data.Read(ParameterStatesArrayId);
				var statesTrResult = DataObjectArrayHelper.TryTranscodeArrayFromBank<Shared.Options.DiscreteAnimation.State>(
					ref task, task.dataObjectsStorage.LoadArray(statesArrayId),
					DataStructures.DiscreteAnimation.State.TryTranscodeFromBank,
					out var states);
				// If any state fails to convert back, no DiscreteAnimation is added. The component
				// can then be retried later without leaving a half-built option on the GameObject.
				if (statesTrResult.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(component);
					results.AddResult(statesTrResult);
					continue;
				}

				// Success
				var discreteAnimation = ourGameObject.AddComponent<ProductCreator.Runtime.Shared.Options.DiscreteAnimation>();
				discreteAnimation.optionId = component.data.Read(ParameterOptionId);
				discreteAnimation.localizationKey = component.data.Read(ParameterLocalizationKey);
				discreteAnimation.transformToMove = transformToMoveGameObject.transform;
				// The stored int is cast to byte before the enum, so only its low eight bits
				// survive. For example, a stored 258 comes back as SliderUnitType value 2.
				discreteAnimation.sliderUnitType = (SliderUnitType)(byte)component.data.Read(ParameterSliderUnitType);
				discreteAnimation.states = states;
				discreteAnimation.defaultStateIndex = component.data.Read(ParameterDefaultStateIndex);

				results.AddResult(TranscodeResult.Success);
			}

			return results.GetAggregatedResult();
		}

		/// <summary>
		/// Every read in BankToProduct uses the same descriptor instance as the matching write, so
		/// these key strings are what match the two directions.
		/// </summary>
		private static readonly ParameterDescriptor<SerializableGuid> ParameterOptionId = new ParameterDescriptor<SerializableGuid>("option_id");
		private static readonly ParameterDescriptor<string> ParameterLocalizationKey = new ParameterDescriptor<string>("localization_key");
		private static readonly ParameterDescriptor<int> ParameterTransformToMoveGameObjectId = new ParameterDescriptor<int>("transform_to_move_game_object_id");
		private static readonly ParameterDescriptor<int> ParameterSliderUnitType = new ParameterDescriptor<int>("slider_unit_type");
		private static readonly ParameterDescriptor<int> ParameterStatesArrayId = new ParameterDescriptor<int>("states_array_id");
		private static readonly ParameterDescriptor<int> ParameterDefaultStateIndex = new ParameterDescriptor<int>("default_state_index");
	}
}
