/*
 * Event data with a fixed string Value and a Result flag that handlers set to report back.
 */
using System;

namespace RaltaTec.Ginger4
{
    public class DMStringEventArgs : EventArgs
    {
        public DMStringEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public bool Result { get; set; }
    }
}
