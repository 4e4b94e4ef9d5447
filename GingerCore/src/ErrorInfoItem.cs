/*
 * Immutable record of one message with its caption, level and the local time it was created, which
 * can render itself as a single tab-separated log line.
 */
using System;
using System.Text;

namespace GingerCore
{
    public class ErrorInfoItem
    {
        public ErrorInfoItem(string msg, string capt, MessageLevel lvl)
        {
            Message = msg;
            Caption = capt;
            Level = lvl;
            // The timestamp is local time taken at construction, not when the entry is logged.
            OccuredAt = DateTime.Now;
        }

        #region Properties

        public string Message { get; }
        public string Caption { get; }
        public MessageLevel Level { get; }
        public DateTime OccuredAt { get; }

        #endregion

        /// <summary>
        /// Fields appear in the order time, level, caption, message. The time uses the current
        /// culture's default DateTime text, so the line's layout depends on the culture.
        /// </summary>
        public string GetLogString()
        {
            StringBuilder domain = new StringBuilder();
            domain.Append(OccuredAt);
            domain.Append("\t");
            domain.Append(Level.ToString());
            domain.Append("\t");
            domain.Append(Caption);
            domain.Append("\t");
            domain.Append(Message);
            return domain.ToString();
        }
    }
}
