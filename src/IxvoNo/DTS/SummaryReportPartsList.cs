/*
 * Holds an optional list of per-part report overrides and finds the one that fits a given product,
 * option and option value. A part matches either as a plain product config or as an option config,
 * never both.
 */
using System;
using System.Collections.Generic;

using IxvoNo.Common.Serialization;

using IxvoNo.DTS.Enums;

namespace IxvoNo.DTS
{
	[Serializable]
	public struct SummaryReportPartsList
	{
		[Serializable]
		public struct PartConfig
		{
			/// <summary>
			/// The productId field may be all-empty.
			/// </summary>
			public GuidSerializable productId; //obligatory, can be all-empty byte[16]
			public bool isProductOptionConfig; //if true, productOptionId mandatory

			public GuidSerializable productOptionId; //if product has productOptions on place of null
			public string productOptionValue; //if it's value of product options place value of option
			public bool showInReport;
			public string manufacturerPartId;
			public string name;
			public string categoryName;
			public string sizeMetric;
			public string sizeImperial;
			public float? price;
			public float? weight;
			public string additionalNotes;
		}

		/// <summary>
		/// A null list means there are no overrides, and every lookup fails.
		/// </summary>
		public List<PartConfig> parts; //or null in standard configuration

		/// <summary>
		/// Returns the first part with a matching productId whose kind fits. Without
		/// productOptionId, only plain configs match; with it, the part must be an option config
		/// with an equal option id and option value. A null list or no match gives false and a
		/// default PartConfig.
		/// </summary>
		public bool TryGetPartConfigById (Guid productId, Guid? productOptionId, string productOptionValue, out PartConfig partConfig)
		{
			if (parts != null)
			{
				foreach (var part in parts)
				{
					if ((Guid)part.productId == productId)
					{
						if (!productOptionId.HasValue && !part.isProductOptionConfig)
						{
							partConfig = part;

							return true;
						} else if (productOptionId.HasValue && part.isProductOptionConfig && productOptionId.Value == (Guid)part.productOptionId && CompareProductOptionValues(productOptionValue, part.productOptionValue))
						{
							partConfig = part;

							return true;
						}
					}
				}
			}

			partConfig = new PartConfig ();
			return false;
		}

        /// <summary>
        /// Treats null and empty as equal, so null and "" match; otherwise the strings must be
        /// ordinally equal.
        /// </summary>
        private static bool CompareProductOptionValues (string v1, string v2) {
            if (string.IsNullOrEmpty (v1) && string.IsNullOrEmpty (v2)) {
                return true;
            }

            return (v1 == v2);
        }
	}
}
