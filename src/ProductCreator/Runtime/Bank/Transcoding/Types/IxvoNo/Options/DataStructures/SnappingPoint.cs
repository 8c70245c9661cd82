/*
 * Converts a snapping switcher's snapping point into a bank data object of three game-object ids,
 * the snap point's game object and the objects to activate when free and when snapped, and
 * rebuilds the point from them. Each direction resolves the three references in a fixed order and
 * returns the first failed result at once, so nothing is written or assigned until all three are
 * known. The snap point is held as a Transform on the product side but stored through its game
 * object's id.
 */
using ProductCreator.Runtime.Shared.Options;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures
{
	using SnappingSwitcher = ProductCreator.Runtime.Shared.Options.SnappingSwitcher;
	/// <summary>
	/// The alias above makes SnappingSwitcher in this file mean the type in Shared.Options, not any
	/// same-named type in the enclosing namespaces.
	/// </summary>
	internal static class SnappingPoint
	{
		#region Parameters

		private static readonly Data.ParameterDescriptor<int> ParameterSnapPointGameObjectId =
			new Data.ParameterDescriptor<int>("snap_point_game_object_id");

		private static readonly Data.ParameterDescriptor<int> ParameterActivateWhenFreeGameObjectId =
			new Data.ParameterDescriptor<int>("activate_when_free_game_object_id");

		private static readonly Data.ParameterDescriptor<int> ParameterActivateWhenSnappedGameObjectId =
			new Data.ParameterDescriptor<int>("activate_when_snapped_game_object_id");
		
		#endregion

		internal static TranscodeResult TryTranscodeToBank(ref ProductToBankTask task, SnappingSwitcher.SnappingPoint snappingPoint, out Data.DataObject snappingPointAsDataObject)
		{
			snappingPointAsDataObject = Data.DataObject.Create();

			TranscodeResult transcodeToBankResult;
			
			// The snap point reference is a Transform, so its game object is what gets an id; the
			// two activation targets are game objects already.
			transcodeToBankResult = task.idGenerators.gameObjects.TryGetByUnityObject(snappingPoint.snapPoint.gameObject, out var snapPointGameObjectId);
			if (transcodeToBankResult.type != TranscodeResult.ResultType.Success)
			{
				return transcodeToBankResult;
			}
			
			transcodeToBankResult = task.idGenerators.gameObjects.TryGetByUnityObject(snappingPoint.activateWhenFree, out var activateWhenFreeGameObjectId);
			if (transcodeToBankResult.type != TranscodeResult.ResultType.Success)
			{
				return transcodeToBankResult;
			}
			
			transcodeToBankResult = task.idGenerators.gameObjects.TryGetByUnityObject(snappingPoint.activateWhenSnapped, out var activateWhenSnappedGameObjectId);
			if (transcodeToBankResult.type != TranscodeResult.ResultType.Success)
			{
				return transcodeToBankResult;
			}

			var dataObjectWithParameters = snappingPointAsDataObject.Write(ParameterSnapPointGameObjectId, snapPointGameObjectId);
			dataObjectWithParameters = dataObjectWithParameters.Write(ParameterActivateWhenFreeGameObjectId, activateWhenFreeGameObjectId);
			dataObjectWithParameters = dataObjectWithParameters.Write(ParameterActivateWhenSnappedGameObjectId, activateWhenSnappedGameObjectId);
			
			return TranscodeResult.Success;
		}

		internal static TranscodeResult TryTranscodeFromBank(
			ref BankToProductTask task,
			Data.DataObject snappingPointAsDataObject,
			out SnappingSwitcher.SnappingPoint snappingPoint)
		{
			// On any failed lookup this instance is returned with none of its three fields set.
			snappingPoint = new SnappingSwitcher.SnappingPoint();

			TranscodeResult transcodeFromBankResult;
			
			transcodeFromBankResult = task.idGenerators.gameObjects.TryGetById(snappingPointAsDataObject.Read(ParameterSnapPointGameObjectId), out var snapPointGameObject);
			if (transcodeFromBankResult.type != TranscodeResult.ResultType.Success)
			{
				return transcodeFromBankResult;
			}

			transcodeFromBankResult = task.idGenerators.gameObjects.TryGetById(snappingPointAsDataObject.Read(ParameterActivateWhenFreeGameObjectId), out var activateWhenFreeGameObject);
			if (transcodeFromBankResult.type != TranscodeResult.ResultType.Success)
			{
				return transcodeFromBankResult;
			}

			transcodeFromBankResult = task.idGenerators.gameObjects.TryGetById(snappingPointAsDataObject.Read(ParameterActivateWhenSnappedGameObjectId), out var activateWhenSnappedGameObject);
			if (transcodeFromBankResult.type != TranscodeResult.ResultType.Success)
			{
				return transcodeFromBankResult;
			}
			
			// Taking .transform from the resolved game object reverses the step that stored the
			// snap point through its game object.
			snappingPoint.snapPoint = snapPointGameObject.transform;
			snappingPoint.activateWhenFree = activateWhenFreeGameObject;
			snappingPoint.activateWhenSnapped = activateWhenSnappedGameObject;

			return TranscodeResult.Success;
		}
	}
}
