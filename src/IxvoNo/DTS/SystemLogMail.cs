/*
 * Assembles the sender, subject, body, recipients and attachments of a log mail. The constructor
 * prefixes the subject with a bracketed label picked from the log type. It then builds the sender
 * text through SetSender, which can also be called again later.
 */
using UnityEngine;
using IxvoNo.Common;


namespace IxvoNo.DTS
{
    public struct SystemLogMail
    {
        public enum LogTypes
        {
            CrashLog = 0,
            UserReport = 1,
            SelftTestBotReport = 2
        }

        public string sender;
        public string subject;
        public string bodyText;
        public string recipients;
        public FileWrapper[] attachments;

        public SystemLogMail(LogTypes logType, string senderName, string senderEmail, string subject, string recipients, string bodyText, FileWrapper[] attachments)
        {
            // A log type outside the three named ones falls back to its ToString, so a value of 7
            // gives the prefix "[7] ".
            string logTypeIdentyfication;
            switch (logType)
            {
                case LogTypes.CrashLog:
                    logTypeIdentyfication = "IxvoNo Bug Robot";
                    break;
                case LogTypes.SelftTestBotReport:
                    logTypeIdentyfication = "IxvoNo Test Robot";
                    break;
                case LogTypes.UserReport:
                    logTypeIdentyfication = "IxvoNo User Bug Report";
                    break;
                default:
                    logTypeIdentyfication = logType.ToString ();
                    break;
            }

            // Example: CrashLog with subject "Crash" gives "[IxvoNo Bug Robot] Crash".
            this.subject = "[" + logTypeIdentyfication + "] " + subject;
            this.bodyText = bodyText;
            this.recipients = recipients;
            this.attachments = attachments;
            // A struct constructor must assign every field before it can call an instance method
            // such as SetSender.
            this.sender = null;

            SetSender (senderName, senderEmail);
        }

        /// <summary>
        /// Without a name, the email is ignored and a fixed placeholder is used. With name "N" and
        /// email "e@x", sender becomes "N &lt;e@x&gt;"; with a name only, it is just the name.
        /// </summary>
        public void SetSender(string name, string email)
        {
            if(string.IsNullOrEmpty(name))
            {
                sender = "not logged user";
            }
            else
            {
                sender = name;
                if(!string.IsNullOrEmpty(email))
                {
                    sender += " <" + email + ">";
                }
            }
        }
    }
}
