/*
 * Converts GeometrySwitcher option components between their scene form and their bank form.
 * ProductToBank turns the option's own GameObject and its switchable part into ids, and writes
 * them with the option id, the localization key and a boolean default into a new bank component.
 * BankToProduct resolves both ids back to GameObjects and then adds and fills the
 * GeometrySwitcher. Anything not handled, or not yet resolvable, is put back in the shared queue.
 */
using System;
using UnityEngine;
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Shared;
using ProductCreator.Runtime.Shared.Options;
using ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures;
using Component = ProductCreator.Runtime.Bank.Data.Component;
using TypeCode = ProductCreator.Runtime.Bank.Data.Component.TypeCode;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options
{
	internal static class GeometrySwitcher
	{
		private const TypeCode MyTypeCode = TypeCode.GeometrySwitcher;

		[ProductToBank]
		internal static TranscodeResult ProductToBank(
			ref ProductToBankTask task)
		{
			var results = new TranscodeResultAggregator();

			// The count is captured once, so each starting item is dequeued exactly once. Requeued
			// items wait at the tail for another transcoder or a later call.
			for (int i = 0, count = task.remainingComponents.Count; i < count; ++i)
			{
				var unityComponent = task.remainingComponents.Dequeue();

				// It's not about our code
				var geometrySwitcher = unityComponent as ProductCreator.Runtime.Shared.Options.GeometrySwitcher;
				if (geometrySwitcher == null)
				{
					task.remainingComponents.Enqueue(unityComponent);
					results.AddResult(TranscodeResult.NoneOfMyBusiness);
					continue;
				}

				// Try to transcode
				TranscodeResult res;

				int ourGameObject;
				res = task.idGenerators.gameObjects.TryGetByUnityObject(
					geometrySwitcher.gameObject,
					out ourGameObject);
				if (res.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(unityComponent);
					results.AddResult(res);
					continue;
				}

				int switchablePartGameObject;
				// switchablePart is already a GameObject, so it goes straight to the id lookup
				// without reading a .gameObject property.
				res = task.idGenerators.gameObjects.TryGetByUnityObject(
					geometrySwitcher.switchablePart,
					out switchablePartGameObject);
				if (res.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(unityComponent);
					results.AddResult(res);
					continue;
				}

				// Success
				var component = Component.Create(
					gameObjectId: ourGameObject,
					componentTypeCode: TypeCode.GeometrySwitcher);

				var data = component.data;

				data = data.Write(ParameterOptionId, geometrySwitcher.optionId);
				data = data.Write(ParameterLocalizationKey, geometrySwitcher.localizationKey);
				data = data.Write(ParameterDefaultValue, geometrySwitcher.defaultValue);
				data = data.Write(ParameterSwitchablePartGameObjectId, switchablePartGameObject);

				task.result.components.Add(component);
				results.AddResult(TranscodeResult.Success);
			}

			return results.GetAggregatedResult();
		}

		/// <summary>
		/// Other type codes are requeued with NoneOfMyBusiness. For GeometrySwitcher components,
		/// both ids must resolve before anything is added to the scene. A failure leaves the
		/// GameObject untouched, and the component can be retried.
		/// </summary>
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

				UnityEngine.GameObject switchablePartGameObject;
				res = task.idGenerators.gameObjects.TryGetById(
					component.data.Read(ParameterSwitchablePartGameObjectId),
					out switchablePartGameObject);
				if (res.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(component);
					results.AddResult(res);
					continue;
				}

				// Success
				var geometrySwitcher = ourGameObject.AddComponent<ProductCreator.Runtime.Shared.Options.GeometrySwitcher>();
				geometrySwitcher.optionId = component.data.Read(ParameterOptionId);
				geometrySwitcher.localizationKey = component.data.Read(ParameterLocalizationKey);
				geometrySwitcher.defaultValue = component.data.Read(ParameterDefaultValue);
				// The resolved GameObject itself is assigned, matching the GameObject that
				// ProductToBank turned into an id.
				geometrySwitcher.switchablePart = switchablePartGameObject;

				results.AddResult(TranscodeResult.Success);
			}

			return results.GetAggregatedResult();
		}

		/// <summary>
		/// The same descriptor instances serve both write and read. A key or type change here
		/// changes both directions at once.
		/// </summary>
		private static readonly ParameterDescriptor<SerializableGuid> ParameterOptionId = new ParameterDescriptor<SerializableGuid>("option_id");
		private static readonly ParameterDescriptor<string> ParameterLocalizationKey = new ParameterDescriptor<string>("localization_key");
		private static readonly ParameterDescriptor<bool> ParameterDefaultValue = new ParameterDescriptor<bool>("default_value");
		private static readonly ParameterDescriptor<int> ParameterSwitchablePartGameObjectId = new ParameterDescriptor<int>("switchable_part_game_object_id");
	}
}
