/*
 * Event data carrying the semantic item an event refers to.
 */
using System;

namespace GingerCore
{
    public class SemanticItemEventArgs : EventArgs
    {
        public SemanticItem Item { get; }

        public SemanticItemEventArgs(SemanticItem semanticItem)
        {
            Item = semanticItem;
        }
    }
}
