// One entry of the program's log as the Collector keeps it for its readers (the log keeper writes them to its file and reports the errors).
using UnityEngine;

namespace IxvoNo.Common.LogHelper
{
    /// <summary>
    /// When made by Collector, stackTrace is never null; message is null only for a null exception.
    /// </summary>
    public struct Record
    {
        public string message;
        public string stackTrace;
        public LogType logType;

        public Record(string message, string stackTrace, LogType logType)
        {
            this.message = message;
            this.stackTrace = stackTrace;
            this.logType = logType;
        }
    }
}
