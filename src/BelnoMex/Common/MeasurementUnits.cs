/*
 * Measurement unit enum with extension methods for its scale factor, its display symbol and a
 * two-way Guid mapping. Only Meters and Feet have Guids; any other value is logged as an internal
 * error and replaced by a fallback.
 */
using IxvoNo;
using IxvoNo.DTS.Enums;
using System;
using UnityEngine;

namespace BelnoMex.Common
{
	public enum MeasurementUnits : byte
	{
		Degrees = 10,
		Percents = 20,
		Meters = 30,
		Feet = 40,
		Numbers = 50
	}


	public static class MeasurementUnitsExtensions
	{
		/// <summary>
		/// Returns the size of one unit in base units. Feet gives 0.3048, so 10 ft × 0.3048 = 3.048
		/// m. Percents gives 0.01, so 50% becomes 0.5. All other values, unlisted ones included,
		/// give 1.
		/// </summary>
		public static float GetUnitLength(this MeasurementUnits unit)
		{
			switch (unit)
			{
				case MeasurementUnits.Percents:
					return 0.01f;
				case MeasurementUnits.Feet:
					return 0.3048f;
				default:
				case MeasurementUnits.Numbers:
				case MeasurementUnits.Degrees:
				case MeasurementUnits.Meters:
					return 1;
			}
		}

		public static string GetSymbol(this MeasurementUnits unit)
		{
			switch (unit)
			{
				case MeasurementUnits.Degrees:
					return "°";
				case MeasurementUnits.Percents:
					return "%";
				case MeasurementUnits.Meters:
					// Meters and Feet get localized text as their symbol; Numbers and unlisted
					// values get no symbol.
					return Core_old.GetLocalization().Localize(LocalizationKey.S_Meters);
				case MeasurementUnits.Feet:
					return Core_old.GetLocalization().Localize(LocalizationKey.S_Feet);
				default:
				case MeasurementUnits.Numbers:
					return string.Empty;
			}
		}

		private static readonly Guid metersGuid = new Guid("b4a1e21e-66f2-8b49-b125-658f9275dd19");
		private static readonly Guid feetGuid = new Guid("47dac180-c984-944a-8e56-e7b4c5b3250b");

		/// <summary>
		/// Any unit other than Meters and Feet is logged and gets a new random Guid, which FromGuid
		/// does not map back.
		/// </summary>
		public static Guid ToGuid(this MeasurementUnits unit)
		{
			switch (unit)
			{
				case MeasurementUnits.Meters:
					return metersGuid;
				case MeasurementUnits.Feet:
					return feetGuid;

				default:
					Core_old.GetLogKeeper().LogException(typeof(MeasurementUnits), LocalizationKey.S_InternalError, new InvalidOperationException("can't cast " + unit + " to guid"));
					return Guid.NewGuid();
			}
		}

		/// <summary>
		/// An unknown Guid is logged and falls back to Meters, so a non-length unit sent through
		/// ToGuid comes back as Meters.
		/// </summary>
		public static MeasurementUnits FromGuid(this Guid guid)
		{
			if (guid == metersGuid)
				return MeasurementUnits.Meters;
			if (guid == feetGuid)
				return MeasurementUnits.Feet;

			Core_old.GetLogKeeper().LogException(typeof(MeasurementUnits), LocalizationKey.S_InternalError, new InvalidOperationException("can't cast " + guid + " to measure unit"));
			return MeasurementUnits.Meters;
		}


	}
}
