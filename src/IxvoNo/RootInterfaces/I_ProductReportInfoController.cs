/*
 * Saves all available products to CSV, and loads product report info from CSV for a given settings
 * coverage, both asynchronously.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using static IxvoNo.DTS.SummaryReportSettings;

namespace IxvoNo.RootInterfaces
{
	public interface IProductReportInfoController
	{
		IPromise SaveAllAvailableProductsToCSV();

		IPromise LoadProductsReportInfoFromCSV(Coverage settingsCoverage);

	}
}
