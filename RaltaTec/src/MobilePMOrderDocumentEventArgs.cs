/*
 * Carries an order document to event handlers, with a Result flag they can set.
 */
using System;

namespace RaltaTec
{
    public class MobilePMOrderDocumentEventArgs : EventArgs
    {
        public MobilePMOrderDocumentEventArgs(MobilePMOrderDocument doc)
        {
            Document = doc;
        }

        public MobilePMOrderDocument Document { get; }

        public bool Result { get; set; }
    }
}
