/*
 * Converts ClipOn option components between their scene form and their bank form, in both
 * directions. ProductToBank takes each scene ClipOn it finds in the task queue. It turns the
 * ClipOn's own GameObject, its clip point and its clip face into integer ids through the shared id
 * generators, then writes those ids and the option's settings into a new bank component.
 * BankToProduct reverses this: it resolves the ids back to GameObjects and adds a filled-in
 * ClipOn. Both methods put back anything they do not finish. Both also use the same parameter
 * descriptors, so the keys written on one side are the keys read on the other.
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
	internal static class ClipOn
	{
		/// <summary>
		/// BankToProduct handles only bank components whose type code equals this one.
		/// ProductToBank creates its components with the same code, which is what routes them back
		/// here.
		/// </summary>
		private const TypeCode MyTypeCode = TypeCode.ClipOn;

		/// <summary>
		/// Each queued item is handled in one of three ways. A scene ClipOn becomes one new bank
		/// component in task.result.components and records a Success entry. A ClipOn with a failed
		/// lookup is requeued and records that lookup's result. Any other item is requeued and
		/// records NoneOfMyBusiness.
		/// </summary>
		[ProductToBank]
		internal static TranscodeResult ProductToBank(
			ref ProductToBankTask task)
		{
			var results = new TranscodeResultAggregator();

			// Count is read once before the loop, so each item present at the start is dequeued
			// exactly once. Anything put back goes to the tail and is not seen again in this call.
			// With an empty queue the loop does nothing, and the aggregated result of no entries
			// is returned.
			for (int i = 0, count = task.remainingComponents.Count; i < count; ++i)
			{
				var unityComponent = task.remainingComponents.Dequeue();

				// It's not about our code
				var clipOn = unityComponent as ProductCreator.Runtime.Shared.Options.ClipOn;
				if (clipOn == null)
				{
					// Other component types go back to the tail, where other transcoders working
					// on the same queue can still take them. For example, a queue of [A, ClipOn,
					// B] ends one pass as [A, B], with NoneOfMyBusiness recorded twice.
					task.remainingComponents.Enqueue(unityComponent);
					results.AddResult(TranscodeResult.NoneOfMyBusiness);
					continue;
				}

				// Try to transcode
				TranscodeResult res;

				int ourGameObject;
				// All three GameObject ids are looked up before Component.Create. A failure on any
				// of them therefore adds nothing to the result, and the ClipOn is simply requeued
				// with the failing result.
				res = task.idGenerators.gameObjects.TryGetByUnityObject(clipOn.gameObject, out ourGameObject);
				if (res.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(unityComponent);
					results.AddResult(res);
					continue;
				}

				int clipPointGameObject;
				// The clip point and clip face are stored as the int ids of their GameObjects, not
				// as transforms. BankToProduct resolves these ids and takes the transform of each
				// object.
				res = task.idGenerators.gameObjects.TryGetByUnityObject(clipOn.clipPoint.gameObject, out clipPointGameObject);
				if (res.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(unityComponent);
					results.AddResult(res);
					continue;
				}

				int clipFaceGameObject;
				res = task.idGenerators.gameObjects.TryGetByUnityObject(clipOn.clipFace.gameObject, out clipFaceGameObject);
				if (res.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(unityComponent);
					results.AddResult(res);
					continue;
				}

				// Success
				var component = Component.Create(
					gameObjectId: ourGameObject,
					componentTypeCode: TypeCode.ClipOn);

				var data = component.data;

				// Each Write call starts from the value the previous call returned. The chain of
				// assignments is what carries every parameter forward to the last call.
				data = data.Write(ParameterOptionId, clipOn.optionId);
				data = data.Write(ParameterLocalizationKey, clipOn.localizationKey);
				data = data.Write(ParameterDefaultEnabled, clipOn.defaultEnabled);
				data = data.Write(ParameterDefaultAutoFace, clipOn.defaultAutoFace);
				data = data.Write(ParameterDefaultClipPosition, clipOn.defaultClipPosition);
				data = data.Write(ParameterDefaultManualYawOffset, clipOn.defaultManualYawOffset);
				data = data.Write(ParameterClipPointGameObjectId, clipPointGameObject);
				data = data.Write(ParameterClipFaceGameObjectId, clipFaceGameObject);
				data = data.Write(ParameterMaxAttachDistance, clipOn.maxAttachDistance);
				data = data.Write(ParameterAutoFaceLocalizationKey, clipOn.autoFaceLocalizationKey);
				data = data.Write(ParameterClipPositionLocalizationKey, clipOn.clipPositionLocalizationKey);

				task.result.components.Add(component);
				results.AddResult(TranscodeResult.Success);
			}

			return results.GetAggregatedResult();
		}

		/// <summary>
		/// This method mirrors ProductToBank. Components with other type codes are requeued. For
		/// ClipOn components, the owner, clip point and clip face ids are all resolved before
		/// anything is added to the scene. A failed lookup therefore leaves the GameObject
		/// untouched, so a later attempt cannot add a second ClipOn.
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

				UnityEngine.GameObject clipPointGameObject;
				res = task.idGenerators.gameObjects.TryGetById(
					component.data.Read(ParameterClipPointGameObjectId), out clipPointGameObject);
				if (res.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(component);
					results.AddResult(res);
					continue;
				}

				UnityEngine.GameObject clipFaceGameObject;
				res = task.idGenerators.gameObjects.TryGetById(
					component.data.Read(ParameterClipFaceGameObjectId), out clipFaceGameObject);
				if (res.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(component);
					results.AddResult(res);
					continue;
				}

				// Success
				var clipOn = ourGameObject.AddComponent<ProductCreator.Runtime.Shared.Options.ClipOn>();
				clipOn.optionId = component.data.Read(ParameterOptionId);
				clipOn.localizationKey = component.data.Read(ParameterLocalizationKey);
				clipOn.defaultEnabled = component.data.Read(ParameterDefaultEnabled);
				clipOn.defaultAutoFace = component.data.Read(ParameterDefaultAutoFace);
				clipOn.defaultClipPosition = component.data.Read(ParameterDefaultClipPosition);
				clipOn.defaultManualYawOffset = component.data.Read(ParameterDefaultManualYawOffset);
				clipOn.clipPoint = clipPointGameObject.transform;
				clipOn.clipFace = clipFaceGameObject.transform;
				clipOn.maxAttachDistance = component.data.Read(ParameterMaxAttachDistance);
				clipOn.autoFaceLocalizationKey = component.data.Read(ParameterAutoFaceLocalizationKey);
				clipOn.clipPositionLocalizationKey = component.data.Read(ParameterClipPositionLocalizationKey);

				results.AddResult(TranscodeResult.Success);
			}

			return results.GetAggregatedResult();
		}

		/// <summary>
		/// Each descriptor's string is the key its value is written and read under. Both methods
		/// share the same instance, so renaming a key or changing its type changes both directions
		/// at once. Values already stored under the old key would no longer be found by it.
		/// </summary>
		private static readonly ParameterDescriptor<SerializableGuid> ParameterOptionId = new ParameterDescriptor<SerializableGuid>("option_id");
		private static readonly ParameterDescriptor<string> ParameterLocalizationKey = new ParameterDescriptor<string>("localization_key");
		private static readonly ParameterDescriptor<bool> ParameterDefaultEnabled = new ParameterDescriptor<bool>("default_enabled");
		private static readonly ParameterDescriptor<bool> ParameterDefaultAutoFace = new ParameterDescriptor<bool>("default_auto_face");
		private static readonly ParameterDescriptor<float> ParameterDefaultClipPosition = new ParameterDescriptor<float>("default_clip_position");
		private static readonly ParameterDescriptor<float> ParameterDefaultManualYawOffset = new ParameterDescriptor<float>("default_manual_yaw_offset");
		private static readonly ParameterDescriptor<int> ParameterClipPointGameObjectId = new ParameterDescriptor<int>("clip_point_game_object_id");
		private static readonly ParameterDescriptor<int> ParameterClipFaceGameObjectId = new ParameterDescriptor<int>("clip_face_game_object_id");
		private static readonly ParameterDescriptor<float> ParameterMaxAttachDistance = new ParameterDescriptor<float>("max_attach_distance");
		private static readonly ParameterDescriptor<string> ParameterAutoFaceLocalizationKey = new ParameterDescriptor<string>("auto_face_localization_key");
		private static readonly ParameterDescriptor<string> ParameterClipPositionLocalizationKey = new ParameterDescriptor<string>("clip_position_localization_key");
	}
}
