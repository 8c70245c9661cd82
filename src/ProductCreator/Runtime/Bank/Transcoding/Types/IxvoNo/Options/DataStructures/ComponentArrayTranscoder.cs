/*
 * Maps an array of components of type T to the ids of their game objects and back, stopping at the
 * first element whose lookup fails and returning that result with the output array only partly
 * filled.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures
{
	internal static class ComponentsArray<T> where T : Component
	{
		internal static TranscodeResult TryTranscodeToBank(ref ProductToBankTask task, T[] components, out int[] componentIds)
		{
			componentIds = new int[components.Length];

			for (int componentIndex = 0; componentIndex < components.Length; componentIndex++)
			{
				// A null element passes a null game object to the id lookup instead of throwing on
				// .gameObject.
				var gameObjectOfComponent = components[componentIndex] == null ? null : components[componentIndex].gameObject;
				var transcodeToBankResult = task.idGenerators.gameObjects.TryGetByUnityObject(gameObjectOfComponent, out var gameObjectId);
				if (transcodeToBankResult.type != TranscodeResult.ResultType.Success)
				{
					return transcodeToBankResult;
				}

				componentIds[componentIndex] = gameObjectId;
			}
			
			return TranscodeResult.Success;
		}

		internal static TranscodeResult TryTranscodeFromBank(ref BankToProductTask task, int[] componentIds, out T[] components)
		{
			components = new T[componentIds.Length];

			for (var componentIndex = 0; componentIndex < componentIds.Length; componentIndex++)
			{
				var transcodeFromBankResult = task.idGenerators.gameObjects.TryGetById(componentIds[componentIndex], out var gameObject);
				if (transcodeFromBankResult.type != TranscodeResult.ResultType.Success)
				{
					return transcodeFromBankResult;
				}
				
				// A null game object leaves the slot null, while a game object without a T reports
				// references not ready yet; e.g. ids [4, 7] where 7's object lacks T fills index 0
				// and then returns that result.
				components[componentIndex] = gameObject == null ? default : gameObject.GetComponent<T>();
				if (gameObject != null && components[componentIndex] == null)
				{
					return TranscodeResult.CreateRequiredReferencesNotReadyYet(
						$"{nameof(GameObject)}.{nameof(GameObject.GetComponent)}<{typeof(T).Name}> failed");
				}
			}
			
			return TranscodeResult.Success;
		}
	}
}
