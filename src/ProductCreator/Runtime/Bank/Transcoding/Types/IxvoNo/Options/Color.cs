/*
 * Converts Color option components between their scene form and their bank form. ProductToBank
 * resolves the option's own GameObject and the GameObject of its target renderer into ids. It
 * writes those ids into a new bank component, together with the material index, the color property
 * name, the default color and the predefined colors. BankToProduct resolves both ids and finds a
 * Renderer on the target object before it adds the Color component. Components that are not
 * handled, or cannot be resolved yet, go back into the shared queue.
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
	internal static class Color
	{
		private const TypeCode MyTypeCode = TypeCode.Color;

		[ProductToBank]
		internal static TranscodeResult ProductToBank(
			ref ProductToBankTask task)
		{
			var results = new TranscodeResultAggregator();

			// The count is taken once, so each item present at the start is examined exactly once.
			// Requeued items are not revisited in this call.
			for (int i = 0, count = task.remainingComponents.Count; i < count; ++i)
			{
				var unityComponent = task.remainingComponents.Dequeue();

				// It's not about our code
				var colorOption = unityComponent as ProductCreator.Runtime.Shared.Options.Color;
				if (colorOption == null)
				{
					// Non-Color items are returned to the tail so that other transcoders on the
					// same queue can still claim them.
					task.remainingComponents.Enqueue(unityComponent);
					results.AddResult(TranscodeResult.NoneOfMyBusiness);
					continue;
				}

				// Try to transcode
				TranscodeResult res;

				int ourGameObject;
				res = task.idGenerators.gameObjects.TryGetByUnityObject(
					colorOption.gameObject,
					out ourGameObject);
				if (res.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(unityComponent);
					results.AddResult(res);
					continue;
				}

				// Only the renderer's GameObject is saved, as an id. On load the Renderer is found
				// again with TryGetComponent on that object, so the renderer must remain a
				// component of that same GameObject.
				int targetRendererGameObject;
				res = task.idGenerators.gameObjects.TryGetByUnityObject(
					colorOption.targetRenderer.gameObject,
					out targetRendererGameObject);
				if (res.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(unityComponent);
					results.AddResult(res);
					continue;
				}

				// Success
				var component = Component.Create(
					gameObjectId: ourGameObject,
					componentTypeCode: TypeCode.Color);

				var data = component.data;

				// Each Write call builds on the value the previous call returned. Both lookups
				// have already succeeded, so a bank component is only ever added in full.
				data = data.Write(ParameterOptionId, colorOption.optionId);
				data = data.Write(ParameterLocalizationKey, colorOption.localizationKey);
				data = data.Write(ParameterTargetRendererGameObjectId, targetRendererGameObject);
				data = data.Write(ParameterMaterialIndexInRenderer, colorOption.materialIndexInRenderer);
				data = data.Write(ParameterMaterialColorPropertyName, colorOption.materialColorPropertyName);
				data = data.Write(ParameterDefaultValue, colorOption.defaultValue);
				data = data.Write(ParameterPredefinedColors, colorOption.predefinedColors);

				task.result.components.Add(component);
				results.AddResult(TranscodeResult.Success);
			}

			return results.GetAggregatedResult();
		}

		/// <summary>
		/// This method mirrors ProductToBank. It resolves the owner and the renderer's GameObject,
		/// then checks for a Renderer, and only then adds the Color. A failure at any step requeues
		/// the bank component and leaves the scene as it was.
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

				UnityEngine.GameObject targetRendererGameObject;
				res = task.idGenerators.gameObjects.TryGetById(
					component.data.Read(ParameterTargetRendererGameObjectId),
					out targetRendererGameObject);
				if (res.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(component);
					results.AddResult(res);
					continue;
				}

				Renderer targetRenderer;
				// Resolving the id to a GameObject is not enough. If that object has no Renderer,
				// the component is requeued with a RequiredReferencesNotReadyYet result and no
				// Color is added. If the object has several Renderers, TryGetComponent returns the
				// first one it finds.
				if (!targetRendererGameObject.TryGetComponent<Renderer>(out targetRenderer))
				{
					task.remainingComponents.Enqueue(component);
					results.AddResult(TranscodeResult.CreateRequiredReferencesNotReadyYet(
						"GetComponent<Renderer> failed"));
					continue;
				}

				// Success
				var colorOption = ourGameObject.AddComponent<ProductCreator.Runtime.Shared.Options.Color>();
				colorOption.optionId = component.data.Read(ParameterOptionId);
				colorOption.localizationKey = component.data.Read(ParameterLocalizationKey);
				colorOption.targetRenderer = targetRenderer;
				colorOption.materialIndexInRenderer = component.data.Read(ParameterMaterialIndexInRenderer);
				colorOption.materialColorPropertyName = component.data.Read(ParameterMaterialColorPropertyName);
				colorOption.defaultValue = component.data.Read(ParameterDefaultValue);
				colorOption.predefinedColors = component.data.Read(ParameterPredefinedColors);

				results.AddResult(TranscodeResult.Success);
			}

			return results.GetAggregatedResult();
		}

		/// <summary>
		/// These keys tie the two directions together, because both methods read and write through
		/// the same descriptor instances. materialIndexInRenderer is stored as given and is not
		/// checked here against the renderer's materials.
		/// </summary>
		private static readonly ParameterDescriptor<SerializableGuid> ParameterOptionId = new ParameterDescriptor<SerializableGuid>("option_id");
		private static readonly ParameterDescriptor<string> ParameterLocalizationKey = new ParameterDescriptor<string>("localization_key");
		private static readonly ParameterDescriptor<int> ParameterTargetRendererGameObjectId = new ParameterDescriptor<int>("target_renderer_game_object_id");
		private static readonly ParameterDescriptor<int> ParameterMaterialIndexInRenderer = new ParameterDescriptor<int>("material_index_in_renderer");
		private static readonly ParameterDescriptor<string> ParameterMaterialColorPropertyName = new ParameterDescriptor<string>("material_color_property_name");
		private static readonly ParameterDescriptor<UnityEngine.Color> ParameterDefaultValue = new ParameterDescriptor<UnityEngine.Color>("default_value");
		private static readonly ParameterDescriptor<UnityEngine.Color[]> ParameterPredefinedColors = new ParameterDescriptor<UnityEngine.Color[]>("predefined_colors");
	}
}
