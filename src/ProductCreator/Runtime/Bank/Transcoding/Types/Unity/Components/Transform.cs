/*
 * Converts plain Unity Transforms, with their local position, rotation, scale and parent, to and
 * from bank Component records of type Transform. Parent links are kept as ids from
 * idGenerators.transforms. Each converted transform is registered there, and a child is converted
 * only once its parent's lookup succeeds; otherwise it is put back in the queue. Going to the
 * product, the GameObject's existing Transform is updated and reparented, and no component is
 * added.
 */
using System;
using ProductCreator.Runtime.Bank.Data;
using UnityEngine;
using Component = ProductCreator.Runtime.Bank.Data.Component;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.Unity.Components
{
	internal static class Transform
	{
		private const Component.TypeCode MyTypeCode = Component.TypeCode.Transform;

		/// <summary>
		/// Id this transform gets in idGenerators.transforms; its children store it as their
		/// parent_transform_id.
		/// </summary>
		private static readonly ParameterDescriptor<int>     ParameterTransformId       = new ParameterDescriptor<int>("transform_id");
		private static readonly ParameterDescriptor<int>     ParameterParentTransformId = new ParameterDescriptor<int>("parent_transform_id");
		private static readonly ParameterDescriptor<Vector3> ParameterLocalPosition     = new ParameterDescriptor<Vector3>("local_position");
		/// <summary>
		/// Rotation is kept as Euler angles in degrees, not as a quaternion.
		/// </summary>
		private static readonly ParameterDescriptor<Vector3> ParameterLocalRotation     = new ParameterDescriptor<Vector3>("local_rotation");
		private static readonly ParameterDescriptor<Vector3> ParameterLocalScale        = new ParameterDescriptor<Vector3>("local_scale");

		[ProductToBank]
		internal static TranscodeResult ProductToBank(ref ProductToBankTask task)
		{
			var aggregator = new TranscodeResultAggregator();

			for (int i = 0, n = task.remainingComponents.Count - 1; i <= n; i++)
			{
				var component = task.remainingComponents.Dequeue();
				// RectTransform derives from Transform, so it is excluded explicitly here and left
				// in the queue.
				if (!(component is UnityEngine.Transform source) || source is UnityEngine.RectTransform)
				{
					task.remainingComponents.Enqueue(component);
					aggregator.AddResult(TranscodeResult.NoneOfMyBusiness);
					continue;
				}

				var result = task.idGenerators.gameObjects.TryGetByUnityObject(source.gameObject, out int gameObjectId);
				if (result.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(component);
					aggregator.AddResult(result);
					continue;
				}
				
				// If the parent has no id yet, the child waits in the queue, so parents must be
				// registered first.
				result = task.idGenerators.transforms.TryGetByUnityObject(source.parent, out int parentId);
				if (result.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(component);
					aggregator.AddResult(result);
					continue;
				}

				// Registered only after both lookups succeeded, so a deferred transform gets no id
				// until it is actually written. Its children can then resolve it as their parent.
				task.idGenerators.transforms.GenerateIdAndAdd(source, out int transformId);

				var desComponent = Component.Create(gameObjectId, MyTypeCode);
				var desData      = desComponent.data.Write(ParameterTransformId, transformId);

				desData = desData.Write(ParameterParentTransformId, parentId);
				desData = desData.Write(ParameterLocalPosition, source.localPosition);
				// eulerAngles gives each angle in 0 to 360, so a rotation of -90 degrees about Y
				// is stored as (0, 270, 0); Quaternion.Euler in BankToProduct turns that back into
				// the same rotation.
				desData = desData.Write(ParameterLocalRotation, source.localRotation.eulerAngles);
				desData.Write(ParameterLocalScale, source.localScale);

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
				
				var parentId = component.data.Read(ParameterParentTransformId);
				result = task.idGenerators.transforms.TryGetById(parentId, out UnityEngine.Transform parentTransform);
				if (result.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(component);
					aggregator.AddResult(result);
					continue;
				}

				// Every GameObject already has a Transform, so it is fetched rather than added.
				var transform = gameObject.GetComponent<UnityEngine.Transform>();

				transform.localPosition = component.data.Read(ParameterLocalPosition);
				transform.localRotation = Quaternion.Euler(component.data.Read(ParameterLocalRotation));
				transform.localScale    = component.data.Read(ParameterLocalScale);
				// A null parent puts the transform under task.productRootParent. Passing false
				// keeps the local values set above instead of adjusting them to preserve the world
				// pose.
				transform.SetParent(parentTransform == null ? task.productRootParent : parentTransform, false);

				// Registered under the id stored in the bank, so child records that name it in
				// parent_transform_id can resolve it.
				task.idGenerators.transforms.Add(component.data.Read(ParameterTransformId), transform);

				aggregator.AddResult(TranscodeResult.Success);
			}

			return aggregator.GetAggregatedResult();
		}
	}
}
