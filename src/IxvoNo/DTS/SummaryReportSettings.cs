/*
 * Holds on/off switches and price and weight format strings for a summary report.
 */
using IxvoNo.DTS.Enums;
using System;
using UnityEngine;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct SummaryReportSettings
	{

		/// <summary>
		/// Every switch is off. The formats hold a {0} placeholder, so a price of 12.5 would read
		/// "12.5 USD".
		/// </summary>
		public static SummaryReportSettings Default {
			get {
				return new SummaryReportSettings () {
					PDFModeEnabled = false,
					ShowTitlePage = false,
					ShowImage2D = false,
					ShowImage3D = false,
					ShowSummaryPage = false,
					PricesFormat = "{0} USD",
					WeightsFormat = "{0} kg"
				};
			}
		}

        [SerializeField]
		public bool PDFModeEnabled; //globall,team

        [SerializeField]
		public bool ShowTitlePage; //globall,team
        [SerializeField]
		public bool ShowImage2D; //globall,team
        [SerializeField]
		public bool ShowImage3D; //globall,team
        [SerializeField]
		public bool ShowSummaryPage; //globall,team

        [SerializeField]
		public string PricesFormat;//globall,team
        [SerializeField]
		public string WeightsFormat; //globall,team

		/// <summary>
		/// Database and Store are aliases of Global, so only two distinct values exist.
		/// </summary>
		public enum Coverage { Global, Team, Database = Global, Store = Global }
    }
}
