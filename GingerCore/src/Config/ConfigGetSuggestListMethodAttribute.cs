/*
 * Marks a property as offering a suggestion list, recording the kind of source and extra string
 * parameters.
 */
using System;

namespace GingerCore.Config
{
    public class ConfigGetSuggestListMethodAttribute:Attribute
    {
        public enum SuggestListMethod
        {
            none,
            values,
            fielsOfCommand,
            fieldsOfDataController,
            fieldsOfDocument,
            /// <summary>
            /// Standard and SuggestNativeField share the values of values and fielsOfCommand, so
            /// they compare equal to them.
            /// </summary>
            Standard = values,
            SuggestNativeField = fielsOfCommand
        }

        public ConfigGetSuggestListMethodAttribute(SuggestListMethod method, params string[] parameters)
        {
            Method = method;
            Parameters = parameters;
        }

        public ConfigGetSuggestListMethodAttribute(SuggestListMethod method)
        {
            Method = method;
            // This constructor gives an empty array rather than null.
            Parameters = new string[0];
        }

        public SuggestListMethod Method { get; }

        // Зарезервировано
        public string [] Parameters { get; }

    }
}
