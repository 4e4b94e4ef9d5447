/*
 * Maps the reply's error code to a message level: null, blank or "0" give Info, "1" gives Warning,
 * "2" gives Error, and any other value falls back to Info.
 */
using GingerCore;

namespace RaltaTec
{
    public class PMReplyMessage
    {
        public string error { get; set; }

        public string msg { get; set; }

        public MessageLevel GetMessageLevel()
        {
            if (string.IsNullOrWhiteSpace(error))
            {
                return MessageLevel.Info;
            }
            if (error.Equals("0"))
            {
                return MessageLevel.Info;
            }
            else if (error.Equals("1"))
            {
                return MessageLevel.Warning;
            }
            else if (error.Equals("2"))
            {
                return MessageLevel.Error;
            }
            return MessageLevel.Info;
        }
    }
}
