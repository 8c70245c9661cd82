/*
 * Keeps a per-session log file and turns repeated errors into emailed crash reports. Awake trims
 * old log files and creates a fresh one. Each frame, Update either runs one queued report action
 * or pulls one record from LogHelper.Collector into HandleLog, which appends it to the file and
 * counts errors as ErrorEvent entries. Report actions put themselves back on the queue when mail
 * sending fails. SendBugReport reuses the same summary and attachment helpers for a user-triggered
 * report with a screenshot.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;
using System.Text;
using System.Linq;
using IxvoNo.Common.Promises;
using IxvoNo.Data;
using IxvoNo.DTS;
using IxvoNo.RootInterfaces;
using IxvoNo.DTS.Enums;

namespace IxvoNo.Common
{
	public class LogKeeper : MonoBehaviour, ILogKeeper
	{
		/// <summary>
		/// Full path of this session's log file, set in Awake; HandleLog and GetLogAsAttachment
		/// both depend on it.
		/// </summary>
		private string currentLogfileName;

		/// <summary>
		/// Plain logs and warnings are stored without stack traces, while asserts, errors and
		/// exceptions keep script-only traces, which HandleLog compares when grouping repeats.
		/// </summary>
		void Awake() {
			PrepareLogFileForWrite();
			Application.SetStackTraceLogType(UnityEngine.LogType.Log, StackTraceLogType.None);
			Application.SetStackTraceLogType(UnityEngine.LogType.Warning, StackTraceLogType.None);
			Application.SetStackTraceLogType(UnityEngine.LogType.Assert, StackTraceLogType.ScriptOnly);
			Application.SetStackTraceLogType(UnityEngine.LogType.Error, StackTraceLogType.ScriptOnly);
			Application.SetStackTraceLogType(UnityEngine.LogType.Exception, StackTraceLogType.ScriptOnly);
		}

		void PrepareLogFileForWrite() // Поддерживаем только нужное число лог файлов
		{
			var logFilesFolder = Path.Combine(Application.persistentDataPath, Defaults.FolderName_Logs);

			if (!Directory.Exists(logFilesFolder)) {
				Directory.CreateDirectory(logFilesFolder);
			}

			var dir = new DirectoryInfo(logFilesFolder);

			var files = dir.GetFiles();
			// One less than the limit leaves room for the file created below. With a limit of 5
			// and 7 existing files, the loop deletes the three oldest by creation time, and the
			// new file brings the count back to 5.
			int fileCount = Defaults.LogFilesCountToKeep - 1;

			while (files.Length != 0 && files.Length > fileCount) {
				var oldestFile = files[0];

				for (var i = 1; i < files.Length; ++i) {
					if (files[i].CreationTimeUtc < oldestFile.CreationTimeUtc) {
						oldestFile = files[i];
					}
				}

				oldestFile.Delete();
				// Removes the deleted entry so the loop condition and the next oldest-file search
				// see the smaller list.
				files = System.Array.FindAll(files, x => x != oldestFile);
			}

			// Each session gets a new GUID name with no extension, so earlier sessions' files are
			// not reused.
			currentLogfileName = Path.Combine(logFilesFolder, System.Guid.NewGuid().ToString());
			// Creating the empty file now lets later appends and the attachment reader open it
			// before anything is logged.
			File.Create(currentLogfileName).Close();
		}

		void HandleLog(string log, string stackTrace, LogType type) //Called when log is made. also used for Debug.LogError
		{
			// A count of 1 keeps the [xN] tag out of lines written to the file.
			string text = GetTextFromLogEvent(log, stackTrace, type, 1);
			File.AppendAllText(currentLogfileName, text);

			if(type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
			{
				// Errors count as the same only when type, message and stack trace all match.
				ErrorEvent evnt = errorEvents.Find(x => x.LogType == type && x.LogMessage == log && x.StackTrace == stackTrace);

				if(evnt == null)
				{
					var reportReason = new ErrorEvent()
					{
						LogType = type,
						LogMessage = log,
						StackTrace = stackTrace,
						EventCount = 1
					};

					errorEvents.Add(reportReason);
					SendReportWhenReady(reportReason);
				}
				else
				{
					++evnt.EventCount;

					// Repeats are reported at counts 2, 4, 8, 16 and so on, so an error raised 100
					// times produces seven reports (1, 2, 4, 8, 16, 32, 64) instead of 100.
					if(Mathf.IsPowerOfTwo(evnt.EventCount))
					{
						SendReportWhenReady(evnt);
					}
				}
			}
		}

		private string GetTextFromLogEvent(ErrorEvent evnt)
		{
			return GetTextFromLogEvent(evnt.LogMessage, evnt.StackTrace, evnt.LogType, evnt.EventCount);
		}
		/// <summary>
		/// Builds a timestamp with UTC offset, the log type in brackets, an [xN] tag only above one
		/// occurrence, the message, the stack trace and a blank line. The timestamp is taken when
		/// the text is built, not when the event happened.
		/// </summary>
		private string GetTextFromLogEvent(string log, string stackTrace, LogType type, int eventCount)
		{
			var sb = new StringBuilder();
			sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ff zzz") + ": ");
			sb.Append("[" + type.ToString() + "] ");
			if (eventCount > 1)
			{
				sb.Append("[x" + eventCount.ToString() + "] ");
			}
			sb.Append(log);
			sb.AppendLine();
			sb.Append(stackTrace);
			sb.AppendLine();
			sb.AppendLine();
			return sb.ToString();
		}

		private void SendReportWhenReady(ErrorEvent reportReason)
		{
			Core_old.GetConfiguration();
			const ushort platformId = 1326;

			// The subject, body and attachment are captured now, so a retried send mails this
			// snapshot rather than later state.
			var subject = string.Concat("[s", Root.Root.SessionId.ToString(), " v", Root.Root.GlobalConfig.appVersion, " p", platformId.ToString(), " db", Root.Root.ClientConfig.GetServerConfig().databaseInstanceId.ToString(), "] [", SystemInfo.operatingSystem, "][x", reportReason.EventCount.ToString(), "] ", reportReason.LogMessage);
			var bodyText = GenerateLog();
			var attachments = new FileWrapper[]{
				GetLogAsAttachment()
			};

			// Declared before it is assigned so the lambda can refer to itself and put itself back
			// on the queue when sending fails; Update retries it on a later frame.
			Action action = null;
			action = () =>
			{
				Root.Root.Data.Settings.Get(SettingSharedKey.CrashlogRecepients).Done(recipients =>
				{
					string userName = null;
					string userEmail = null;

					UserInfo userInfo;
					TeamInfo teamInfo;
					if (Root.Root.Profile.TryGetCurrents(out userInfo, out teamInfo)) {
						userName = userInfo.displayName;
						userEmail = userInfo.eMail;
					} else {
						// Without a logged-in user, the mail goes out with a placeholder name and
						// a null email.
						userName = "not logged user";
					}

					var systemLogMail = new SystemLogMail(SystemLogMail.LogTypes.CrashLog, userName, userEmail, subject, recipients, bodyText, attachments);

					Root.Root.Data.MailSender.SendSystemLog(systemLogMail).Fail(ex =>
					{
						reportsQueue.Enqueue(action);
					});
				});
			};
			reportsQueue.Enqueue(action);
		}

		public string GenerateLog()
		{
			return GenerateLog(null);
		}
		/// <summary>
		/// With a reason, its text comes first and is skipped in the list. GenerateLog() passes
		/// null, so the list holds every stored error and only the end marker is written.
		/// </summary>
		private string GenerateLog(ErrorEvent reportReason)
		{
			StringBuilder sb = new StringBuilder();
			if (reportReason != null) {
				sb.Append(GetTextFromLogEvent(reportReason));
				sb.Append("--- start of other errors ---");
				sb.AppendLine();
				sb.AppendLine();
			}
			for(int i=0; i<errorEvents.Count; ++i)
			{
				if(errorEvents[i] != reportReason)
				{
					sb.Append(GetTextFromLogEvent(errorEvents[i]));
				}
			}
			sb.Append("--- end of other errors ---");
			sb.AppendLine();
			sb.AppendLine();

			System.Guid? activeDocument = null;
			if (Core_old.GetDocumentState().CurrentDocument != null) {
				// An open document shows its id; otherwise the line reads "none".
				activeDocument = (System.Guid)Core_old.GetDocumentState().CurrentDocument.Value.id;
			}
			sb.AppendFormat("current opened document: {0}", activeDocument != null ? activeDocument.ToString() : "none");
			sb.AppendLine();
			sb.AppendLine();

			sb.Append(GetDeviceInfo());
			
			return sb.ToString();
		}

		/// <summary>
		/// Does at most one step per frame: queued reports run first, and log records wait until
		/// the queue is empty. TryRead runs before the flag check, so a record is consumed even
		/// when reporting is off.
		/// </summary>
		void Update()
		{
			if(reportsQueue.Count > 0)
			{
				reportsQueue.Dequeue()();
			}
			else
			{
				LogHelper.Record record;
				if(LogHelper.Collector.TryRead(out record) && sendErrorReports)
				{
					HandleLog(record.message, record.stackTrace, record.logType);
				}
			}
		}

		private List<ErrorEvent> errorEvents = new List<ErrorEvent>();
		private Queue<Action> reportsQueue = new Queue<Action>();
		private bool sendErrorReports = true;

		string _deviceInfo;
		/// <summary>
		/// Built on the first call and then cached; the text always has content, so it is built
		/// only once per session.
		/// </summary>
		private string GetDeviceInfo()
		{
			if (string.IsNullOrEmpty(_deviceInfo)) {
				var cfg = Core_old.GetConfiguration();

				var sb = new StringBuilder();
				sb.AppendLine("Client version: " + Root.Root.GlobalConfig.appVersion);
				sb.AppendLine("Build Config name: " + Root.Root.ClientConfig.name);
				sb.Append(Root.Root.ClientConfig.GetServerConfig().ToString());
				sb.AppendLine();
				var cloudBuildManifestString = Core_old.GetConfiguration().GetCloudBuildManifest();
				if (cloudBuildManifestString != null) {
					sb.AppendLine("CloudBuildManifest: pasting it AsIs:");
					sb.AppendLine("<<<<<");
					sb.Append(cloudBuildManifestString);
					sb.AppendLine(">>>>>");
				} else {
					sb.AppendLine("CloudBuildManifest not found");
				}
				sb.AppendLine();
				sb.AppendLine("Device model: " + SystemInfo.deviceModel);
				sb.AppendLine("Device name: " + SystemInfo.deviceName);
				sb.AppendLine("Device type: " + SystemInfo.deviceType.ToString());
				sb.AppendLine("Device uid: " + SystemInfo.deviceUniqueIdentifier);
				sb.AppendLine("Device OS: " + SystemInfo.operatingSystem);
				sb.AppendLine("Device CPU count: " + SystemInfo.processorCount.ToString());
				sb.AppendLine("Device CPU type: " + SystemInfo.processorType);
				sb.AppendLine("Device memory size: " + SystemInfo.systemMemorySize.ToString());
				sb.AppendLine("Device max texture size: " + SystemInfo.maxTextureSize.ToString());
				sb.AppendLine();
				sb.AppendLine("Device GPU ID: " + SystemInfo.graphicsDeviceID.ToString());
				sb.AppendLine("Device GPU name: " + SystemInfo.graphicsDeviceName);
				sb.AppendLine("Device GPU type: " + SystemInfo.graphicsDeviceType.ToString());
				sb.AppendLine("Device GPU vendor: " + SystemInfo.graphicsDeviceVendor);
				sb.AppendLine("Device GPU vendor ID: " + SystemInfo.graphicsDeviceVendorID.ToString());
				sb.AppendLine("Device GPU version: " + SystemInfo.graphicsDeviceVersion);
				sb.AppendLine("Device GPU memory size: " + SystemInfo.graphicsMemorySize.ToString());
				sb.AppendLine("Device GPU shader level: " + SystemInfo.graphicsShaderLevel.ToString());
				sb.AppendLine("Device GPU supports shadows: " + SystemInfo.supportsShadows.ToString());
				
				_deviceInfo = sb.ToString();
			}

			return _deviceInfo;
		}

		private FileWrapper GetLogAsAttachment()
		{
			// Only the tail of the log is sent. A 3,000,000-byte file gives a 1,048,576-byte
			// buffer read from offset 1,951,424, while a smaller file is sent whole.
			const int limitLogSize = (1024 * 1024); // 1Mb

			var file = File.OpenRead(currentLogfileName);
			int resultSize = (file.Length > limitLogSize) ? limitLogSize : (int)file.Length;
			int streamPos = (int)file.Length - resultSize;
			var buffer = new byte[resultSize];

			file.Seek(streamPos, SeekOrigin.Begin);
			file.Read(buffer, 0, resultSize);
			file.Close();

			return FileWrapper.FromFileName("ConsoleLog.txt", buffer);
		}

		/// <summary>
		/// debugDetails becomes part of the format string and args fill its placeholders;
		/// LogException relies on this by passing the exception text as {0}.
		/// </summary>
		public void LogError(Type objectType, LocalizationKey errorKey, string debugDetails, params object[] args) {
			Debug.LogErrorFormat("type: " + objectType.FullName + " --- error type: " + errorKey.ToString() + " --- " + debugDetails, args);
		}

		public void LogException(Type objectType, LocalizationKey errorKey, Exception ex) {
			LogError(objectType, errorKey, "exception occured: {0}", ex.ToString());
		}

		/// <summary>
		/// One distinct error; HandleLog raises EventCount each time it sees a repeat.
		/// </summary>
		private class ErrorEvent
		{
			public LogType LogType;
			public string LogMessage;
			public string StackTrace;
			public int EventCount;
		}

		/// <summary>
		/// Takes a screenshot, reads the user-report recipients, then mails the log tail, the
		/// screenshot and an ASCII summary from GenerateLog, in which non-ASCII characters become
		/// '?'. The promise resolves after a successful send, which also shows a confirmation
		/// popup. A failed screenshot, recipient lookup or send, or having no logged-in user, logs
		/// an error and rejects the promise.
		/// </summary>
		public IPromise SendBugReport(string reportText)
		{
			Deferred deferred = new Deferred();

			Root.Root.CameraController.GetImage("screenshot.png", CameraShotSettings.Empty(CameraShotType.App), true).Done(screenshot =>
			{
				var attachments = new FileWrapper[] {GetLogAsAttachment(), screenshot,
						FileWrapper.FromFileName("summary.txt", Encoding.ASCII.GetBytes(GenerateLog()))};

				Root.Root.Data.Settings.Get(SettingSharedKey.UserReportRecepients).Done(userReportRecipients =>
				{
					UserInfo userInfo;
					TeamInfo teamInfo;
					if (Root.Root.Profile.TryGetCurrents(out userInfo, out teamInfo)) {
						var systemLogMail = new SystemLogMail(SystemLogMail.LogTypes.UserReport, userInfo.displayName, userInfo.eMail, "User sent a bug report", userReportRecipients, reportText, attachments);
						Root.Root.Data.MailSender.SendSystemLog(systemLogMail).Done(() =>
						{
                            Core_old.GetUIRoot().ShowMessagePopup(LocalizationKey.ReportSent);
							deferred.Resolve();
						}).Fail(ex =>
                        {
                            Core_old.GetUIRoot().ShowMessagePopup(LocalizationKey.ReportDeliveryError);
                            Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.LogError_ApplicationPerformError, "failed to sent user log via data bank");
                            deferred.Reject(ex);
                        });
					} else {
                        Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.LogError_ApplicationPerformError, "failed to get current user info for sending report");
                        deferred.Reject(new Exception("failed to get current user info for sending report"));
                    }
                }).Fail(ex =>
				{
                    Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.LogError_ApplicationPerformError, "failed to get recipients for user report");
                    deferred.Reject(ex);
                });
            }).Fail(ex =>
			{
				Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.LogError_ApplicationPerformError, "failed to create screenshot for user log");
				deferred.Reject(ex);
			});

			return deferred;
		}
	}
}
