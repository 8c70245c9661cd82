/*
 * Sends three kinds of mail: screenshot, summary report and system log, each returning a promise.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS;

namespace IxvoNo.Interfaces {

	public interface IMailSender {

		IPromise SendScreenshot (ScreenshotMail mail);
		IPromise SendSummaryReport (SummaryReportMail mail);
		IPromise SendSystemLog (SystemLogMail mail);

	}

}
