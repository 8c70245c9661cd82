/*
 * Converts a shared option entry into a bank data object holding its localization key, icon sprite
 * id and switchable part game-object id, and rebuilds the entry from those values. Both directions
 * resolve the two references first and return on the first failed lookup, so parameters are
 * written or fields assigned only once both ids are known. On the way to the bank, an icon the
 * sprite id generator can't resolve is also added to the task's remaining sprites before the
 * failure is returned.
 */
using ProductCreator.Runtime.Shared.Options;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures
{
	internal static class Option
	{
		#region Parameters

		private static readonly Data.ParameterDescriptor<string> ParameterLocalizationKey =
			new Data.ParameterDescriptor<string>("localization_key");

		private static readonly Data.ParameterDescriptor<int> ParameterIconSpriteId =
			new Data.ParameterDescriptor<int>("icon_sprite_id");

		private static readonly Data.ParameterDescriptor<int> ParameterSwitchablePartGameObjectId =
			new Data.ParameterDescriptor<int>("switchable_part_game_object_id");
		
		#endregion

		internal static TranscodeResult TryTranscodeToBank(ref ProductToBankTask task, Shared.Options.Options.Option option, out Data.DataObject optionAsDataObject)
		{
			optionAsDataObject = Data.DataObject.Create();

			TranscodeResult transcodeToBankResult;
			
			transcodeToBankResult = task.idGenerators.sprites.TryGetByUnityObject(option.icon, out var iconSpriteId);
			if (transcodeToBankResult.type != TranscodeResult.ResultType.Success)
			{
				// The icon is the only reference here that gets queued on failure; a failed
				// switchable part lookup just returns its result.
				task.remainingSprites.Enqueue(option.icon);
				
				return transcodeToBankResult;
			}

			transcodeToBankResult = task.idGenerators.gameObjects.TryGetByUnityObject(option.switchablePart, out var switchablePartGameObjectId);
			if (transcodeToBankResult.type != TranscodeResult.ResultType.Success)
			{
				return transcodeToBankResult;
			}

			var dataObjectWithParameters = optionAsDataObject.Write(ParameterLocalizationKey, option.localizationKey);
			dataObjectWithParameters = dataObjectWithParameters.Write(ParameterIconSpriteId, iconSpriteId);
			dataObjectWithParameters = dataObjectWithParameters.Write(ParameterSwitchablePartGameObjectId, switchablePartGameObjectId);
			
			return TranscodeResult.Success;
		}

		internal static TranscodeResult TryTranscodeFromBank(ref BankToProductTask task, Data.DataObject optionAsDataObject, out Shared.Options.Options.Option option)
		{
			option = new Shared.Options.Options.Option();

			TranscodeResult transcodeFromBankResult;
			
			transcodeFromBankResult = task.idGenerators.sprites.TryGetById(optionAsDataObject.Read(ParameterIconSpriteId), out var icon);
			if (transcodeFromBankResult.type != TranscodeResult.ResultType.Success)
			{
				return transcodeFromBankResult;
			}

			transcodeFromBankResult = task.idGenerators.gameObjects.TryGetById(optionAsDataObject.Read(ParameterSwitchablePartGameObjectId), out var switchablePart);
			if (transcodeFromBankResult.type != TranscodeResult.ResultType.Success)
			{
				return transcodeFromBankResult;
			}
			
			// The localization key needs no lookup and is read only after both references
			// resolved, so a failed call returns an option with all three fields left at their
			// defaults.
			option.localizationKey = optionAsDataObject.Read(ParameterLocalizationKey);
			option.icon = icon;
			option.switchablePart = switchablePart;

			return TranscodeResult.Success;
		}
	}
}
