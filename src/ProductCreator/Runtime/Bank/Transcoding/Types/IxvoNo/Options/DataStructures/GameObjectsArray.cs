/*
 * Maps a GameObject array to ids from the game-object id generator and back, element by element in
 * order; the first failed lookup is returned at once, leaving the output array sized to the input
 * but filled only up to that index, and an empty input gives an empty array with success.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures
{
	internal static class GameObjectsArray
	{
		internal static TranscodeResult TryTranscodeToBank(ref ProductToBankTask task, GameObject[] gameObjects, out int[] gameObjectIds)
		{
			gameObjectIds = new int[gameObjects.Length];

			for (int gameObjectIndex = 0; gameObjectIndex < gameObjects.Length; gameObjectIndex++)
			{
				var transcodeToBankResult = task.idGenerators.gameObjects.TryGetByUnityObject(gameObjects[gameObjectIndex], out var gameObjectId);
				if (transcodeToBankResult.type != TranscodeResult.ResultType.Success)
				{
					return transcodeToBankResult;
				}

				gameObjectIds[gameObjectIndex] = gameObjectId;
			}
			
			return TranscodeResult.Success;
		}

		/// <summary>
		/// Slots are filled in the order the ids are stored, so index i of the result matches index
		/// i of the id array.
		/// </summary>
		internal static TranscodeResult TryTranscodeFromBank(ref BankToProductTask task, int[] gameObjectIds, out GameObject[] gameObjects)
		{
			gameObjects = new GameObject[gameObjectIds.Length];

			for (var gameObjectIndex = 0; gameObjectIndex < gameObjectIds.Length; gameObjectIndex++)
			{
				var transcodeFromBankResult = task.idGenerators.gameObjects.TryGetById(gameObjectIds[gameObjectIndex], out var gameObject);
				if (transcodeFromBankResult.type != TranscodeResult.ResultType.Success)
				{
					return transcodeFromBankResult;
				}

				gameObjects[gameObjectIndex] = gameObject;
			}
			
			return TranscodeResult.Success;
		}
	}
}
