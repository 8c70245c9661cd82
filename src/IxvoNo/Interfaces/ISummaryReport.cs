/*
 * Loads and saves summary report settings per Coverage, and GetActiveSettings reads them without a
 * coverage argument. It also loads and saves the report's parts list, the type that
 * IServerAPI.SendSummaryReport takes.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS;

namespace IxvoNo.Interfaces
{
    public interface ISummaryReport
    {
        IPromise<SummaryReportSettings> GetActiveSettings();
        IPromise<SummaryReportSettings> GetSettings(SummaryReportSettings.Coverage coverage);
        IPromise Save(SummaryReportSettings.Coverage coverage, SummaryReportSettings settings);

        IPromise<SummaryReportPartsList> GetPartsList();
        IPromise Save(SummaryReportPartsList partsList);
    }
}
