/*
 * Splits text into tokens wherever character classes change, with `ZenlaToDefaultsGinger4`
 * supplying a default delimiter. `Tokenize` inserts the delimiter into a copy of the input at each
 * boundary and then splits on it. Decimal numbers such as "3.5" stay whole.
 */
using System;

namespace RaltaTec.Ginger4
{
    public class NameSplitterGinger4
    {

        /// <summary>
        /// Both '.' and ',' count as decimal separators, so "3,5" is kept together just as "3.5"
        /// is.
        /// </summary>
        public static bool IsDecimalSeparator(char letter)
        {
            if (letter.Equals('.'))
                return true;
            if (letter.Equals(','))
                return true;
            return false;

        }

        /// <summary>
        /// A null or empty value gives an empty array. Worked example with delim "_" on "3.5ml": at
        /// i=0 the digit/non-digit check sees '.' followed by '5', which is not a letter, so i
        /// jumps to 2. At i=2, '5' and 'm' differ in letter class, giving "3.5_ml". The result is
        /// ["3.5","ml"]. Each non-alphanumeric character, a space included, ends up as its own
        /// token.
        /// </summary>
        public static string[] Tokenize(string value, string delim)
        {
            if (String.IsNullOrEmpty(value))
                return new string[0];
            string temp = string.Copy(value);
            int i = 0;
            while (i < temp.Length - 1)
            {
                char letter1 = temp[i];
                char letter2 = temp[i + 1];
                // Two adjacent non-alphanumeric characters are separated, so runs like " -" become
                // separate tokens.
                if (!char.IsLetterOrDigit(letter1) && !char.IsLetterOrDigit(letter2))
                {
                    temp = temp.Insert(i + 1, delim);
                    // Stepping by two moves past the inserted delimiter onto the original second
                    // character.
                    i += 2;
                    continue;
                }

                if (char.IsLetter(letter1) != char.IsLetter(letter2))
                {
                    temp = temp.Insert(i + 1, delim);
                    i += 2;
                    continue;
                }

                if (char.IsDigit(letter1) != char.IsDigit(letter2))
                {
                    // The digit-to-separator pair is kept only when the character after the
                    // separator is not a letter. In "3.ml" the '.' is followed by 'm', so a
                    // delimiter is inserted instead.
                    if (IsDecimalSeparator(letter2) && !(i + 2 < temp.Length && char.IsLetter(temp[i + 2])))
                        i += 2;
                    else
                    {
                        temp = temp.Insert(i + 1, delim);
                        i += 2;
                    }
                    continue;
                }
                i++;
            }

            // RemoveEmptyEntries drops empty pieces, such as those produced where the input
            // already contained the delimiter next to an inserted one.
            return temp.Split(new string[] { delim }, StringSplitOptions.RemoveEmptyEntries);

        }

    }

    /// <summary>
    /// Public mutable statics, so any caller can change the default delimiter for all later users.
    /// </summary>
    public static class ZenlaToDefaultsGinger4
    {
        public static char DelimeterChar = '_';
        public static string DelimeterString = "_";
    }
}
