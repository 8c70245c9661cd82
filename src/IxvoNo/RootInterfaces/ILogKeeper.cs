/*
 * Logging contract: errors and exceptions are recorded with the source type and a localization
 * key, and bug reports are sent asynchronously.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Enums;
using System;

namespace IxvoNo.RootInterfaces
{
	public interface ILogKeeper
	{
		void LogError(Type objectType, LocalizationKey errorKey, string debugDetails, params object[] args);

		void LogException(Type objectType, LocalizationKey errorKey, Exception ex);

		IPromise SendBugReport(string reportText);
	}
}
