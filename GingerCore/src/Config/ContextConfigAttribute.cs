/*
 * Attribute holding one context string set at construction; the empty-string initializer is always
 * replaced by the constructor argument.
 */
using System;

namespace GingerCore.Config
{
    public class ContextConfigAttribute : Attribute
    {
        private readonly string _contextString = string.Empty;

        public ContextConfigAttribute(string filter)
        {
            _contextString = filter;
        }

        public string Context
        {
            get { return _contextString; }
        }
    }
}
