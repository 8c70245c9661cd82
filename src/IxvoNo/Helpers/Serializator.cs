using System;
using System.Collections.Generic;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS.Localization;
using IxvoNo.DTS.Products;
using UnityEngine;

namespace IxvoNo.Helpers
{
	public static class Serializator
	{
		public static class GuidHelper
		{
			/// <summary>
			/// Throws unless the decoded bytes are exactly 16 long, because that is what the Guid
			/// constructor requires.
			/// </summary>
			public static Guid FromBase64String(string b64)
			{
				return new Guid(Convert.FromBase64String(b64));
			}

			/// <summary>
			/// Any exception from the Guid constructor is caught, so a null or malformed text gives
			/// false and Guid.Empty instead of throwing.
			/// </summary>
			public static bool TryParse(string text, out Guid value)
			{
				try
				{
					value = new Guid(text);

					return true;
				}
				catch
				{
					value = Guid.Empty;

					return false;
				}
			}
		}

		private const string artboardMarker = "ArtboardDetailsMulti";
		private const string colorMarker = "RGBA";

		#region COLOR
		/// <summary>
		/// The expected form is "RGBA|r|g|b|a", exactly five '|'-separated fields; anything else
		/// gives false and the default Color.
		/// </summary>
		public static bool TryStringToColor(string value, out Color result)
		{
			if (!string.IsNullOrEmpty(value))
			{
				var splittedData = value.Split('|');

				if (splittedData.Length == 5 && splittedData[0] == colorMarker &&
					TryStringToFloat(splittedData[1], out float r) && TryStringToFloat(splittedData[2], out float g) && 
					TryStringToFloat(splittedData[3], out float b) && TryStringToFloat(splittedData[4], out float a))
				{
					result = new Color(r, g, b, a);

					return true;
				}
			}

			result = default(Color);
			return false;
		}

		public static string ColorToString(Color value)
		{
			return $"{colorMarker}|{FloatToString(value.r)}|{FloatToString(value.g)}|{FloatToString(value.b)}|{FloatToString(value.a)}";
		}
		#endregion

		#region BOOL
		/// <summary>
		/// Only the exact strings "1" and "0" are accepted, so null, "true" or " 1" give false.
		/// </summary>
		public static bool TryStringToBool(string value, out bool result)
		{
			switch (value)
			{
				case "1":
					result = true;
					return true;
				case "0":
					result = false;
					return true;
				default:
					result = false;
					return false;
			}
		}

		public static string BoolToString(bool value)
		{
			return value ? "1" : "0";
		}
		#endregion

		#region FLOAT
		/// <summary>
		/// '.' and ',' are both read as the decimal separator, and spaces are skipped. A single '-'
		/// anywhere makes the value negative. For example, "-1,250" collects 1250, is negated to
		/// -1250 and is scaled by 0.1 three times to about -1.25.
		/// </summary>
		public static bool TryStringToFloat(string value, out float result) //parsing in proper culture, because default culture can mess things up (some countries use ',' as separator, but at the same time it's marked as neutral culture, so it is totally messing up)
		{
			result = 0f;

			if (string.IsNullOrEmpty(value))
			{
				return false;
			}

			var hasSeparator = false;
			var decimalsCount = 0;
			var negativeCursor = 0;

			for (int i = 0, j = value.Length - 1; i <= j; i++)
			{
				var character = value[i];

				if (character >= '0' && character <= '9')
				{
					result = result * 10 + (character - '0');
					if (hasSeparator)
					{
						decimalsCount++;
					}
				}
				else if (character == '.' || character == ',')
				{
					hasSeparator = true;
					decimalsCount = 0;
				}
				else if (character != ' ')
				{
					if (character == '-')
					{
						negativeCursor++;

						if (negativeCursor > 1)
						{
							result = 0;

							return false;
						}
					}
					else
					{
						result = 0;

						return false;
					}
				}
			}

			if (negativeCursor == 1)
			{
				result = result * -1;
			}

			if (hasSeparator)
			{
				for (var i = 0; i < decimalsCount; i++)
				{
					result = result * 0.1f;
				}
			}

			return true;
		}

		public static string FloatToString(float value)
		{
			// "F3" follows the current culture, so the separator may come out as ',';
			// TryStringToFloat accepts both. Only three decimals are kept, so 0.12345 is written
			// as "0.123".
			return value.ToString("F3"); //this is kinda hardcoded solution, but we wan't to have custom separator anyway, so it's really just about including that in format, would be good to take in mind this could lead to round issues
		}
		#endregion

		#region VECTOR3
		public static bool TryStringToVector3(string value, out Vector3 result)
		{
			if (!string.IsNullOrEmpty(value))
			{
				var splittedData = value.Split('|');

				if (splittedData.Length == 3 &&
					TryStringToFloat(splittedData[0], out float x) && TryStringToFloat(splittedData[1], out float y) && TryStringToFloat(splittedData[2], out float z))
				{
					result = new Vector3(x, y, z);

					return true;
				}
			}

			result = Vector3.zero;
			return false;
		}

		public static string Vector3ToString(Vector3 value)
		{
			return $"{FloatToString(value.x)}|{FloatToString(value.y)}|{FloatToString(value.z)}";
		}
		#endregion

		#region LOCALIZATION KEY
		public static LocalizationKeyKeeper StringToLocalizationKey(string value)
		{
			return new LocalizationKeyKeeper(value);
		}

		public static string LocalizationKeyToString(LocalizationKeyKeeper value)
		{
			return value.GetLocalizationKey();
		}
		#endregion

		#region ARTBOARD ELEMENTS
		/// <summary>
		/// The layout is the marker, then for each pack "rendererName|materialIndex|count",
		/// followed by count groups of 7 fields: textureId, rotation, posX, posY, sizeX, sizeY,
		/// layer. No value may contain '|'.
		/// </summary>
		public static bool TryStringToElementsPacks(string value, out List<ArtboardElementsPack> result)
		{
			if (!string.IsNullOrEmpty(value))
			{
				var splittedData = value.Split('|');

				if (splittedData[0] == artboardMarker)
				{
					var currentIndex = 1;

					bool HasElementsRest(int request)
					{
						return splittedData.Length >= currentIndex + request;
					}

					result = new List<ArtboardElementsPack>();

					while (HasElementsRest(3)) //there's at least data for 1 pack overview
					{
						var rendererName = splittedData[currentIndex];

						if (int.TryParse(splittedData[currentIndex + 1], out int materialIndex) && int.TryParse(splittedData[currentIndex + 2], out int elementsLength) &&
							HasElementsRest(3 + (elementsLength * 7))) //there's at least data for the amount of elements inside this pack
						{
							currentIndex = currentIndex + 3;

							var elements = new List<ArtboardElement>();

							for (int i = 0; i < elementsLength; i++)
							{
								if (Guid.TryParse(splittedData[currentIndex], out Guid textureId) && TryStringToFloat(splittedData[currentIndex + 1], out float rotation) && 
									(TryStringToFloat(splittedData[currentIndex + 2], out float positionX) && TryStringToFloat(splittedData[currentIndex + 3], out float positionY)) &&
									(TryStringToFloat(splittedData[currentIndex + 4], out float sizeX) && TryStringToFloat(splittedData[currentIndex + 5], out float sizeY)) &&
									byte.TryParse(splittedData[currentIndex + 6], out byte layerData)
								)
								{
									elements.Add(new ArtboardElement {
										textureId = (GuidSerializable)textureId,
										rotation = rotation,
										position = new Vector2(positionX, positionY),
										size = new Vector2(sizeX, sizeY),
										layer = (ArtboardElement.Layer)layerData,
										orderInLayer = i //WARNING: it will work assuming in launcher elements order haven't been modified
									});
								}

								// The index moves forward even when an element fails to parse and
								// is skipped, so later elements stay aligned, and orderInLayer
								// keeps its position i.
								currentIndex = currentIndex + 7;
							}

							result.Add(new ArtboardElementsPack { rendererName = rendererName, materialIndex = materialIndex, elements = elements });
						}
						else
						{
							break;
						}
					}

					// A pack with zero elements still counts. The marker alone returns false along
					// with an empty, non-null list.
					return result.Count > 0; //at least information for one pack (right now that might as well be an empty artboard)...
				}
			}

			result = null;
			return false;
		}

		public static string ElementsPacksToString(List<ArtboardElementsPack> value)
		{
			var parsedData = artboardMarker;

			if (value != null)
			{
				foreach (var pack in value)
				{
					var elementsCount = pack.elements == null ? 0 : pack.elements.Count;
					parsedData = $"{parsedData}|{pack.rendererName}|{$"{pack.materialIndex}"}|{$"{elementsCount}"}";

					// The caller's list is sorted in place. The written order becomes orderInLayer
					// when the string is parsed back.
					if (elementsCount > 1)
					{
						pack.elements.Sort();
					}

					if (elementsCount > 0)
					{
						foreach (var element in pack.elements) //this array will be iterated a lot on localization launcher for display, and setting up new artboard, so whatever is causing minor sorting slow down here is just overhead and can be neglected
						{
							var copy = element;

							parsedData = $"{parsedData}|{copy.textureId}|{FloatToString(copy.rotation)}|{FloatToString(copy.position.x)}|{FloatToString(copy.position.y)}|{FloatToString(copy.size.x)}|{FloatToString(copy.size.y)}|{$"{(byte)copy.layer}"}";
						}
					}
				}
			}

			return parsedData;
		}
		#endregion
	}
}
