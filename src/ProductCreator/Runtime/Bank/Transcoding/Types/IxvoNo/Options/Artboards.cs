/*
 * Converts artboard options between a Shared.Options.Artboards component and a bank Component of
 * type Artboards. The option id is stored directly on the component. DataObjectArrayHelper
 * converts the artboard list element by element with Artboard's own transcode functions and saves
 * it as an array in the result's data object storage, and only that array's id goes on the
 * component. BankToProduct reverses this by loading the array through that id. Components that are
 * not artboards, or cannot be converted yet, go back to the queue.
 */
using System;
using System.Diagnostics;
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures;
using ProductCreator.Runtime.Shared;
using ProductCreator.Runtime.Shared.Options;
using Component = ProductCreator.Runtime.Bank.Data.Component;
using Debug = UnityEngine.Debug;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options
{
	internal static class Artboards
	{
		private const Component.TypeCode MyTypeCode = Component.TypeCode.Artboards;

		private static readonly ParameterDescriptor<SerializableGuid> ParameterOptionId = new ParameterDescriptor<SerializableGuid>("option_id");
		private static readonly ParameterDescriptor<int> ParameterArtboardsArrayId = new ParameterDescriptor<int>("artboards_array_id");

		[ProductToBank]
		internal static TranscodeResult ProductToBank(ref ProductToBankTask task)
		{
			var aggregator = new TranscodeResultAggregator();

			// Runs once for each component present at entry, because the count is taken before any
			// are re-enqueued at the back.
			for (int i = 0, n = task.remainingComponents.Count - 1; i <= n; i++)
			{
				var component = task.remainingComponents.Dequeue();
				if (!(component is Shared.Options.Artboards source))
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

				// Every artboard must transcode for the option to be written; if any fails, the
				// whole component is deferred with the helper's result.
				result = DataObjectArrayHelper
				   .TryTranscodeArrayToBank(ref task, source.artboards, DataStructures.Artboards.Artboard.TryTranscodeToBank, out var arrayElementsResult);
				if (result.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(component);
					aggregator.AddResult(result);
					continue;
				}

				// The array is saved only after the whole conversion succeeded, and the returned
				// id is what links the component to it.
				var artboardsArrayId = task.result.dataObjectsStorage.SaveArray(arrayElementsResult);

				var desComponent = Component.Create(gameObjectId, MyTypeCode);

				desComponent
				   .data
				   .Write(ParameterOptionId,      source.optionId)
				   .Write(ParameterArtboardsArrayId, artboardsArrayId);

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

				var result = task.idGenerators.gameObjects.TryGetById(component.gameObjectId, out var gameObject);
				if (result.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(component);
					aggregator.AddResult(result);
					continue;
				}

				var artboardsArrayId = component.data.Read(ParameterArtboardsArrayId);
				// Selects the array that SaveArray returned for this option when it was written.
				var arrayElements    = task.dataObjectsStorage.LoadArray(artboardsArrayId);

				result = DataObjectArrayHelper
				   .TryTranscodeArrayFromBank<Shared.Options.Artboards.Artboard>(ref task, arrayElements, DataStructures.Artboards.Artboard.TryTranscodeFromBank,
											  out var artboards);

				if (result.type != TranscodeResult.ResultType.Success)
				{
					task.remainingComponents.Enqueue(component);
					aggregator.AddResult(result);
					continue;
				}

				// Added only after the array decoded, so a deferred record leaves no partial
				// component on the GameObject.
				var productComponent = gameObject.AddComponent<Shared.Options.Artboards>();

				productComponent.optionId = component.data.Read(ParameterOptionId);
				productComponent.artboards = artboards;

				aggregator.AddResult(TranscodeResult.Success);
			}

			return aggregator.GetAggregatedResult();
		}
	}
}
