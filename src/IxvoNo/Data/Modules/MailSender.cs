/*
 * Passes screenshot, summary report and system log mails to the server API; a summary report first
 * fetches the team's parts list from the products module.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.Interfaces;

namespace IxvoNo.Data.Modules
{
	public class MailSender : IMailSender
	{
		private readonly Data data;
		
		public MailSender(Data data)
		{
			this.data = data;
		}
		
		public IPromise SendScreenshot(ScreenshotMail mail)
		{
			return data.ServerAPI.SendScreenshot(mail);
		}

		public IPromise SendSummaryReport(SummaryReportMail mail)
		{
			SummaryReportPartsList partsList = new SummaryReportPartsList();
			// The Done callback stores the fetched list, and the Then step sends it along with the
			// mail.
			return data.ProductsInt.GetSummaryReportPartsList(mail.teamId)
				.Done(_partsList => partsList = _partsList)
				.Then(() => data.ServerAPI.SendSummaryReport(mail, partsList));
		}

		public IPromise SendSystemLog(SystemLogMail mail)
		{
			return data.ServerAPI.SendSystemLog(mail);
		}
	}
}
