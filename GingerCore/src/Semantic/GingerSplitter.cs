/*
 * Splits free text into lexems. Split first runs InsertDelimeterByRules, which puts a space
 * between neighbouring characters of different kinds according to three separation flags and the
 * decimal-separator setting. It then splits the result on the configured delimiter set and, if a
 * LexemJoinManager is given, lets it merge known multi-lexem phrases. The instance Tokenize only
 * splits on the delimiter set, while the static Tokenize overload applies its own fixed insertion
 * rules. The flags and the delimiter array are the only state; they are exposed through
 * UserProperty-marked properties and read by Split on each call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace GingerCore.Semantic
{
    /// <summary>
    /// класс специально создан, для управления параметрами битья на токены
    /// </summary>
    public class GingerSplitter
    {
        /// <summary>
        /// Null until DelimetersInString is assigned; after that it holds each distinct delimiter
        /// once and always includes a single space.
        /// </summary>
        private string[] _delimeters;

        /// <summary>
        /// Builds the text form: every delimiter except the space, joined by single spaces, so { "
        /// ", ",", ";" } gives ", ;" in array order. A null set gives an empty string.
        /// </summary>
        private string getDelimetersInString()
        {
            if (_delimeters == null) { return string.Empty; }
            StringBuilder sb = new StringBuilder();
            bool first = true;
            for (int i = 0; i < _delimeters.Length; i++)
            {
                if (_delimeters[i].Equals(" ")) { continue; }
                if (!first)
                {
                    sb.Append(" ");
                }
                sb.Append(_delimeters[i]);
                first = false;
            }
            return sb.ToString();
        }

        private void setDelimetersFromString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                _delimeters = new string[] { " " };
                return;
            }
            // Space is the list separator of the text form, so it cannot be listed here and is
            // added back on the next line; Split relies on this because it inserts spaces. Repeats
            // collapse, so ", , ;" yields ",", ";" and the space.
            HashSet<string> hs = new HashSet<string>(value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            hs.Add(" ");
            _delimeters = hs.ToArray();
        }

        //used to Ignore active local in decimal separator check -> 1.5
        private bool _ignoreLocaleForDecimalSeparator = false;

        public GingerSplitter()
        {
        }

        #region Properties

        [UserProperty(true)]
        public string DelimetersInString
        {
            get { return getDelimetersInString(); }
            set { setDelimetersFromString(value); }
        }

        [UserProperty(true)]
        public bool SeparateLetterOrDigit
        {
            get { return _separateLetterOrDigits; }
            set { _separateLetterOrDigits = value; }
        }

        [UserProperty(true)]
        public bool SeparateLetterBefore
        {
            get { return _separateLetterBefore; }
            set { _separateLetterBefore = value; }
        }

        [UserProperty(true)]
        public bool SeparatLetterAfter
        {
            get { return _separateLetterAfter; }
            set { _separateLetterAfter = value; }
        }

        [UserProperty(true)]
        public bool IgnoreLocaleForDecimalSeparator
        {
            get { return _ignoreLocaleForDecimalSeparator; }
            set { _ignoreLocaleForDecimalSeparator = value; }
        }
        #endregion

        /// <summary>
        /// Вставляет разделитель между символами разных типов.
        /// Далее значение разбивается на лексемы по этому разделителю
        /// </summary>
        /// <param name="value"></param>
        /// <param name="delim"></param>
        /// <returns></returns>
        public static string[] Tokenize(string value, string delim)
        {
            // Null or empty input gives an empty array. This overload ignores the instance flags
            // and the locale, since it passes true to IsDecimalSeparator.
            if (string.IsNullOrEmpty(value)) { return new string[0]; }
            string text = string.Copy(value);
            int i = 0;
            // After an insertion, i moves by two so that the next pair starts at the former
            // right-hand character when delim is one character long. With delim " ", "ab12"
            // becomes "ab 12" and splits into "ab" and "12".
            while (i < text.Length - 1)
            {
                char pr = text[i];
                char after = text[(i + 1)];
                //separate adjacent symbols
                if (!char.IsLetterOrDigit(pr) && !char.IsLetterOrDigit(after))
                {
                    // Two neighbouring non-alphanumeric characters, such as "!?", are always split
                    // apart here.
                    text = text.Insert(i + 1, delim);
                    i += 2;
                }
                else
                {
                    //suparate separated symbols and ditigts
                    if (char.IsLetter(pr) != char.IsLetter(after))
                    {
                        text = text.Insert(i + 1, delim);
                        i += 2;
                    }
                    else
                    {
                        //separate digits if they are not separated by decimal separator
                        if (char.IsDigit(pr) != char.IsDigit(after))
                        {
                            // For "1.5" the pair '1','.' jumps straight to the end without an
                            // insertion, so one lexem results.
                            if (IsDecimalSeparator(after,true))
                            {
                                //шагаем еще на одну во избежания постановки разделителя
                                i += 2;
                            }
                            else
                            {
                                text = text.Insert(i + 1, delim);
                                i += 2;
                            }
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
            }
            return text.Split(new string[] { delim }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string[] Tokenize(string value, string[] delimeters)
        {
            return value.Split(delimeters, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Returns the first position matching case-insensitively in the current culture, or -1
        /// when absent.
        /// </summary>
        public static int IndexOfString(string lexem, string[] lexems)
        {
            for (int i = 0; i < lexems.Length; i++)
            {
                if (lexems[i].Equals(lexem, StringComparison.CurrentCultureIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// В отличии от просто contains работает с токенами. Проверяет присуствуют ли они все в массиве
        /// при этом проверяет так же их расположение. Те не только их наличие, но так же и порядок их расположения
        /// </summary>
        /// <param name="checkLexems"></param>
        /// <param name="lexems"></param>
        /// <returns></returns>
        public static bool IsPartOfArray(string[] checkLexems, string[] lexems)
        {
            int index = -1;

            int preIndex;
            // Each check lexem is searched only after the position where the previous one matched,
            // so order matters but gaps are allowed: { "a", "c" } is found in { "a", "b", "c" }, {
            // "c", "a" } is not. An empty check array returns true.
            for (int i = 0; i < checkLexems.Length; i++)
            {
                preIndex = index;
                index = -1;
                for (int j = preIndex + 1; j < lexems.Length; j++)
                {
                    if (lexems[j].Equals(checkLexems[i], StringComparison.CurrentCultureIgnoreCase))
                    {
                        index = j;
                        break;
                    }
                }
                if (index < 0)
                {
                    return false;
                }
                if (index <= preIndex)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// With ignoreLocal both '.' and ',' count; otherwise only the current culture's
        /// NumberDecimalSeparator matches, so results depend on the thread culture.
        /// </summary>
        public static bool IsDecimalSeparator(char letter, bool ignoreLocal)
        {
            if (ignoreLocal)
            {
                if (letter.Equals('.'))
                {
                    return true;
                }
                if (letter.Equals(','))
                {
                    return true;
                }
                return false;
            }
            return letter.ToString().Equals(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
        }

        /// <summary>
        /// Используется для вставки разделителя между сиволами. Позволяет отделить друг от друга символы по требованию...
        /// </summary>
        /// <param name="value"></param>
        /// <param name="delim"></param>
        /// <param name="serateLetterOrDigit"></param>
        /// <param name="separateLetterFromDigitBefore"></param>
        /// <param name="separateLetterFromDigitAfter"></param>
        /// <param name="ignoreLocaleForDecimalSeparator"></param>
        /// <returns></returns>
        public static string InsertDelimeterByRules(string value, string delim, bool serateLetterOrDigit, bool separateLetterFromDigitBefore, bool separateLetterFromDigitAfter, bool ignoreLocaleForDecimalSeparator)
        {
            string text = string.Copy(value);
            int i = 0;
            // For each pair only the first enabled rule that matches fires. With all flags true
            // and '.' accepted, "10.5kg" becomes "10.5 kg": '0','.' is kept because a digit
            // follows the dot, and '5','k' gets a space.
            while (i < text.Length - 1)
            {
                char pr = text[i];
                char after = text[(i + 1)];

                //separate letters and digits from other symbols, keeping decimal numbers whole
                if (serateLetterOrDigit && char.IsLetterOrDigit(pr) != char.IsLetterOrDigit(after))
                {
                    // The decimal exception needs a digit on both sides, checked within bounds;
                    // "5.x" or a trailing "5." still gets a delimiter before the dot.
                    if (char.IsDigit(pr) && IsDecimalSeparator(after, ignoreLocaleForDecimalSeparator) && i < text.Length - 2 && char.IsDigit(text[i + 2]))
                    {
                        i += 2;
                    }
                    else
                    {
                        text = text.Insert(i + 1, delim);
                        i += 2;
                    }
                }
                else if (separateLetterFromDigitBefore && char.IsLetter(pr) != char.IsLetter(after))
                {
                    text = text.Insert(i + 1, delim);
                    i += 2;
                }
                else if (separateLetterFromDigitAfter && char.IsDigit(pr) != char.IsDigit(after))
                {
                    //separate digits if they are not separated by decimal separator
                    if (IsDecimalSeparator(after, ignoreLocaleForDecimalSeparator))
                    {
                        //шагаем еще на одну во избежания постановки разделителя
                        i += 2;
                    }
                    else
                    {
                        text = text.Insert(i + 1, delim);
                        i += 2;
                    }
                }
                else
                {
                    // Pairs matching no enabled rule, such as two adjacent punctuation marks, stay
                    // joined, unlike in the static Tokenize.
                    i++;
                }
            }
            return text;
        }

        /// <summary>
        /// All three separation rules are on by default.
        /// </summary>
        private bool _separateLetterOrDigits = true;
        private bool _separateLetterBefore = true;
        private bool _separateLetterAfter = true;

        /// <summary>
        /// Splits only on the configured delimiters, with no character-class rules, so "ab12" stays
        /// one lexem; LexemJoinManager.AddPhrase tokenizes phrases this way.
        /// </summary>
        public string[] Tokenize(string source)
        {
            return GingerSplitter.Tokenize(source, _delimeters);
        }

        public string[] Split(string value, LexemJoinManager joiner, bool leaveCombinedLexems)
        {
            // The inserted delimiter is a space, which the delimiter set contains once
            // DelimetersInString has been set.
            string[] lexems = GingerSplitter.Tokenize(GingerSplitter.InsertDelimeterByRules(value, " ", SeparateLetterOrDigit,
                                                                                            SeparateLetterBefore,
                                                                                            SeparatLetterAfter, IgnoreLocaleForDecimalSeparator), _delimeters);

            if (joiner == null) { return lexems; }
            // With leaveCombinedLexems true the joiner emits each joined phrase followed by its
            // original lexems; with false the joined form alone replaces them.
            return joiner.Combine(lexems, leaveCombinedLexems);
        }
    }
}
