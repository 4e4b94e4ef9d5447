/*
 * Normalizes a name into a delimiter-wrapped, word-order-independent string. Calculate substitutes
 * context values into the expression through GingerContext, then GetFormattedName splits the text
 * with NameSplitterGinger4.Tokenize on a space, drops single punctuation marks and the listed
 * tokens, sorts the rest ignoring case and writes each one followed by
 * ZenlaToDefaultsGinger4.DelimeterString after a leading delimiter.
 */
using GingerCore;
using System;
using System.Collections.Generic;
using System.Text;

namespace RaltaTec.Ginger4
{
    public class FormattedNameValueFactory :IValueCalculator
    {
        public object Calculate(string expression, GingerContext context)
        {
            return GetFormattedName(context.ReplaceContextByValues(expression));
        }
        public static string GetFormattedName(string nativeName)
        {
            var tokens= NameSplitterGinger4.Tokenize(nativeName," ");
            var rez =new List<string>();
            for(int i=0;i<tokens.Length;i++)
            {
                // Only one-character tokens are dropped as punctuation; longer ones such as "..."
                // are kept.
                if(tokens[i].Length==1 && char.IsPunctuation(tokens[i][0]))
                {
                    continue;
                }

                if(tokens[i].Equals("ml",StringComparison.CurrentCultureIgnoreCase) ||
                    tokens[i].Equals("мл", StringComparison.CurrentCultureIgnoreCase) ||
                    tokens[i].Equals("NEW", StringComparison.CurrentCultureIgnoreCase))
                {
                    continue;
                }

                rez.Add(tokens[i]);
            }
            // With D as the delimiter, tokens "Milk", "NEW", "2", "," give D2DMilkD; a name with
            // nothing left gives just D.
            rez.Sort(StringComparer.CurrentCultureIgnoreCase);
            var sb = new StringBuilder();
            sb.Append(ZenlaToDefaultsGinger4.DelimeterString);
            for (int i = 0; i < rez.Count; i++)
            {
                sb.Append(rez[i]);
                sb.Append(ZenlaToDefaultsGinger4.DelimeterString);
            }
            return sb.ToString();

        }
    }

}
