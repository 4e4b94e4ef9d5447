/*
 * Splits a name string into lexems in stages. InsertDelimeterByRules first puts spaces at
 * character-class boundaries. Tokenize then splits on the configured delimiter strings, a set that
 * keeps a space after any change through DelimetersInString. Finally the lexems may be joined into
 * combinations by a SemanticEngine (Split), an ILexemJoiner (Parse) or a LexemJoinManager
 * (SplitTest). Settings are written to XML, and SetSerializeString reads them back by matching
 * element names to property names. Static helpers cover decimal-separator tests, removing lexems
 * listed in a LexemCollection, and ordered-subsequence checks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Xml;
using System.Reflection;

using GingerCore;
using GingerCore.ZenlaTo;

namespace RaltaTec.ZenlaToCore
{
    public class NameParser : IStringSplitter
    {
        #region HelpMethods
        /// <summary>
        /// Passes true for ignoreLocal, so both '.' and ',' count whatever the culture.
        /// </summary>
        public static bool CharIsDigitOrDecimalSeparator(Char letter)
        {
            if (char.IsDigit(letter)) return true;
            return IsDecimalSeparator(letter, true);
        }

        //Check if letter is decimal separator
        public static bool IsDecimalSeparator(char letter, bool ignoreLocal)
        {
            // With ignoreLocal, '.' and ',' both qualify. Otherwise only the current culture's
            // NumberDecimalSeparator counts, compared as a whole string, so a separator longer
            // than one character never matches.
            if (ignoreLocal)
            {
                if (letter.Equals('.')) { return true; }
                if (letter.Equals(',')) { return true; }
                return false;
            }
            return (letter.ToString().Equals(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
        }
        #endregion HelpMethods

        #region Fields
        /// <summary>
        /// Delimiter strings passed to Tokenize after the rule-based spacing step. The constructor
        /// starts with just a space.
        /// </summary>
        String[] _delimeters;
        bool _separateLetterOrDigits = true;
        bool _separateLetterBefore = true;
        bool _separateLetterAfter = true;
        bool _separateUpperLetter = true;
        bool _useCombinations;

        /// <summary>
        /// False by default, so InsertDelimeterByRules uses the culture's decimal separator unless
        /// this is set.
        /// </summary>
        bool _ignoreLocaleForDecimalSeparator;

        SemanticEngine _engine;
        #endregion Fields
        
        #region Constructors
        public NameParser()
        {
            _delimeters = new String[] { " " };
        }
        #endregion Constructors

        #region Private methods
        /// <summary>
        /// Joins every delimiter except the space with single spaces, the form
        /// setDelimetersFromString reads back. For example, {"-", "_", " "} gives "- _".
        /// </summary>
        String getDelimetersInString()
        {
            if (_delimeters == null) { return string.Empty; }

            StringBuilder builder = new StringBuilder();

            bool firstTime = true;
            for (int i = 0; i < _delimeters.Length; i++)
            {
                if (!_delimeters[i].Equals(" "))
                {
                    if (!firstTime) { builder.Append(" "); }
                    builder.Append(_delimeters[i]);
                    firstTime = false;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Splits on spaces, so a space cannot be given as a delimiter here; a space is always
        /// added. For example, "- _" gives "-", "_" and " ". Null or empty resets the set to a
        /// space alone.
        /// </summary>
        void setDelimetersFromString(String value)
        {
            if (String.IsNullOrEmpty(value))
            {
                _delimeters = new String[] { " " };
                return;
            }
            String[] newValues = value.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            UniqueStringList uniqueList = new UniqueStringList();
            uniqueList.AddRange(newValues);
            uniqueList.Add(" ");
            _delimeters = uniqueList.ToArray();
        }
        bool isTokenizeDefault()
        {
            if (_delimeters.Length == 1) { return true; }
            return false;
        }
        /// <summary>
        /// Combination joining in Split is switched on exactly when a non-null engine is assigned.
        /// </summary>
        void setCombinations(SemanticEngine value)
        {
            _engine = value;
            if (_engine == null) { _useCombinations = false; }
            else { _useCombinations = true; }
        }
        #endregion Private methods

        #region Properties
        [UserProperty(true)]
        public String DelimetersInString
        {
            set { setDelimetersFromString(value); }
            get { return getDelimetersInString(); }
        }
        [UserProperty(true)]
        public bool SeparateLetterOrDigit
        {
            set { _separateLetterOrDigits = value; }
            get { return _separateLetterOrDigits; }
        }
        [UserProperty(true)]
        public bool SeparateLetterBefore
        {
            set { _separateLetterBefore = value; }
            get { return _separateLetterBefore; }
        }
        [UserProperty(true)]
        public bool SeparatLetterAfter
        {
            set { _separateLetterAfter = value; }
            get { return _separateLetterAfter; }
        }
        [UserProperty(true)]
        public bool SeparateUpperLetter
        {
            set { _separateUpperLetter = value; }
            get { return _separateUpperLetter; }
        }
        [UserProperty(true)]
        public bool IgnoreLocaleForDecimalSeparator
        {
            set { _ignoreLocaleForDecimalSeparator = value; }
            get { return _ignoreLocaleForDecimalSeparator; }
        }
        public SemanticEngine Engine
        {
            set { setCombinations(value); }
            get { return _engine; }
        }
        #endregion Properties
        
        #region Public methods
        //remove from array strange lexems
        public static String[] RemoveGarbageStrings(string[] lexems, LexemCollection garbageLexem)
        {
            // Uses IndexExists, which reads only the index, so garbageLexem must have Indexed set
            // or no lexem is removed. Matching ignores case.
            List<string> lstNew = new List<string>();
            for (int i = 0; i < lexems.Length; i++)
            {
                //if not garbage lexem - add
                if (!garbageLexem.IndexExists(lexems[i])) { lstNew.Add(lexems[i]); }
            }
            return lstNew.ToArray();
        }

        /// <summary>
        /// Walks adjacent character pairs and inserts delim between them at the first boundary rule
        /// that applies. The rules, in order, are: alphanumeric next to non-alphanumeric; letter
        /// next to non-letter; digit next to non-digit; lowercase followed by uppercase. After an
        /// insert, i += 2 moves past a one-character delimiter to the second character of the pair.
        /// A digit, decimal separator, digit run is skipped unsplit. With all flags on and '.' as
        /// the separator, "abc12.5Kg" becomes "abc 12.5 Kg", and "fooBar" becomes "foo Bar".
        /// </summary>
        public static String InsertDelimeterByRules(String value, String delim, bool serateLetterOrDigit, bool separateLetterFromDigitBefore, bool separateLetterFromDigitAfter, bool ignoreLocaleForDecimalSeparator, bool separateUpperLetter)
        {
            String resultStr = String.Copy(value);
            int i = 0;
            // Strings shorter than two characters have no pair to test and come back unchanged.
            while (i < resultStr.Length - 1)
            {
                Char f = resultStr[i];
                Char s = resultStr[i + 1];
                //letter from digit and rice versa
                //or several differend (non-separatible) delimeters and not more - should be separated always
                if (serateLetterOrDigit && (Char.IsLetterOrDigit(f) != Char.IsLetterOrDigit(s)))
                {
                    //if it is separator for digits - no separation
                    if (Char.IsDigit(f) && IsDecimalSeparator(s, ignoreLocaleForDecimalSeparator) && (i < resultStr.Length - 2) && Char.IsDigit(resultStr[i + 2])) { i += 2; }
                    else { resultStr = resultStr.Insert(i + 1, delim); i += 2; }
                }
                else if (separateLetterFromDigitBefore && (Char.IsLetter(f) != Char.IsLetter(s))) { resultStr = resultStr.Insert(i + 1, delim); i += 2; }
                else if (separateLetterFromDigitAfter && (Char.IsDigit(f) != Char.IsDigit(s)))
                {
                    //if it is separator for digits - no separation
                    if (IsDecimalSeparator(s, ignoreLocaleForDecimalSeparator)) { i += 2; }
                    else { resultStr = resultStr.Insert(i + 1, delim); i += 2; }
                }
                else if (separateUpperLetter && Char.IsLetter(f) && Char.IsLetter(s) && Char.IsLower(f) && Char.IsUpper(s))
                {
                    resultStr = resultStr.Insert(i + 1, delim); i += 2;
                }
                else { i++; }
            }

            return resultStr;
        }

        /// <summary>
        /// Fixed-rule variant that ignores the instance flags. It splits between two
        /// non-alphanumeric characters, between a letter and a non-letter, and between a digit and
        /// a non-digit unless the second character is '.' or ','. It then splits on delim and drops
        /// empty parts. For example, "x--y" gives "x", "-", "-", "y", and "1.5" stays whole.
        /// </summary>
        public static String[] Tokenize(String value, String delim)
        {
            if (String.IsNullOrEmpty(value)) { return new String[] { }; }

            String load = String.Copy(value);
            int i = 0;
            while (i < load.Length - 1)
            {
                Char f = load[i];
                Char s = load[i + 1];
                if (!Char.IsLetterOrDigit(f) && !Char.IsLetterOrDigit(s))
                {
                    load = load.Insert(i + 1, delim); i += 2;
                }
                else if (Char.IsLetter(f) != Char.IsLetter(s)) { load = load.Insert(i + 1, delim); i += 2; }
                else if (Char.IsDigit(f) != Char.IsDigit(s))
                {
                    if (IsDecimalSeparator(s, true)) { i += 2; }
                    else { load = load.Insert(i + 1, delim); i += 2; }
                }
                else { i++; }
            }

            return load.Split(new string[] { delim }, System.StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Plain split on any of the given strings, with empty entries removed.
        /// </summary>
        public static String[] Tokenize(String value, String[] delimeters)
        {
            return value.Split(delimeters, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Returns the position of the first match ignoring case, or -1.
        /// </summary>
        public static int IndexOfString(string lexem, string[] lexems)
        {
            for (int i = 0; i < lexems.Length; i++)
            {
                if (lexems[i].Equals(lexem, StringComparison.CurrentCultureIgnoreCase)) { return i; }
            }
            return -1;
        }

        /// <summary>
        /// True when checkLexems occur in lexems in the same order, ignoring case, each match found
        /// after the previous one but not necessarily adjacent. {"a","c"} in {"a","b","c"} is true
        /// and {"c","a"} is false; an empty checkLexems is true.
        /// </summary>
        public static bool IsPartOfArray(String[] checkLexems, String[] lexems)
        {
            int pIndex, lIndex;
            lIndex = -1;
            for (int i = 0; i < checkLexems.Length; i++)
            {
                pIndex = lIndex;
                lIndex = -1;
                for (int j = pIndex + 1; j < lexems.Length; j++)
                {
                    if (lexems[j].Equals(checkLexems[i], StringComparison.CurrentCultureIgnoreCase)) { lIndex = j; break; }
                }
                if (lIndex < 0) { return false; }
                if (lIndex <= pIndex) { return false; }
            }
            return true;
        }

        #endregion Public methods
        #region IStringParser Members

        //Основной метод разбиения строки на слова
        //Метод возвращает список слов, выделенных из строки
        public string[] Split(string value, bool leaveCombinedLexems)
        {
            // Rule spacing, then a split on the configured delimiters. With "_" configured, "a_b"
            // becomes "a _ b" and then "a", "b". Lexems are joined through the engine only when
            // one is set.
            String[] lexems = Tokenize(InsertDelimeterByRules(value, " ", SeparateLetterOrDigit, SeparateLetterBefore, SeparatLetterAfter, IgnoreLocaleForDecimalSeparator, SeparateUpperLetter), _delimeters);

            if (!_useCombinations) { return lexems; }
            return _engine.LexemCombine(lexems, leaveCombinedLexems);
        }

        //Основной метод разбиения строки на слова
        //Метод возвращает список слов, выделенных из строки
        public String[] SplitTest(String value, LexemJoinManager combinationsManager = null)
        {
            // Same pipeline as Split, but joins through the given manager with leaveOriginal
            // false, and only when a manager is passed.
            String[] lexems = Tokenize(InsertDelimeterByRules(value, " ", SeparateLetterOrDigit, SeparateLetterBefore, SeparatLetterAfter, IgnoreLocaleForDecimalSeparator, SeparateUpperLetter), _delimeters);
            if (combinationsManager == null) { return lexems; }
            return combinationsManager.Combine(lexems, false);
        }
        public string[] SplitDefault(String value)
        {
            // Uses only the fixed-rule Tokenize with a space, ignoring the configured flags,
            // delimiters and engine.
            return Tokenize(value, " ");
        }
        #endregion
        #region IPropertySerializer Members
        public string GetSerializeString()
        {
            return ReflectionUtils.GetPropertiesXML(this, typeof(UserPropertyAttribute)).OuterXml;
        }
        public void SetSerializeString(string value)
        {
            // Each child element name is looked up as a property of this object's runtime type.
            // bool properties are parsed with ValueAsBool; all others receive the inner text, so
            // DelimetersInString passes through setDelimetersFromString. An empty string leaves
            // the settings unchanged. An element naming no property makes GetProperty return null,
            // and reading PropertyType then throws.
            if (String.IsNullOrEmpty(value)) { return; }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(value);
            foreach (XmlNode nd in xmlDoc.DocumentElement.ChildNodes)
            {
                PropertyInfo info = this.GetType().GetProperty(nd.Name);
                if (info.PropertyType.Equals(typeof(bool)))
                {
                    info.SetValue(this, ValueUtils.ValueAsBool(nd.InnerText, true), null);
                }
                else { info.SetValue(this, nd.InnerText, null); }
            }
        }
        /// <summary>
        /// Splits keeping combined lexems, sorts them ignoring case, and wraps each in underscores.
        /// For example, "fooBar 12" with no engine gives "_12_Bar_foo_".
        /// </summary>
        public String GetFormattedValue(string value)
        {
            List<string> lst = new List<string>();
            lst.AddRange(this.Split(value, true));
            lst.Sort(StringComparer.CurrentCultureIgnoreCase);
            StringBuilder builder = new StringBuilder();
            builder.Append('_');
            for (int i = 0; i < lst.Count; i++)
            {
                builder.Append(lst[i]);
                builder.Append('_');
            }
            return builder.ToString();
        }
        #endregion
        #region IStringParser2 Members

        /// <summary>
        /// Same pipeline as SplitTest, but joins through any ILexemJoiner passed in, with
        /// leaveOriginal false; a null joiner returns the plain tokens.
        /// </summary>
        public String[] Parse(string value, ILexemJoiner joiner)
        {
            String[] lexems = Tokenize(InsertDelimeterByRules(value, " ", SeparateLetterOrDigit, SeparateLetterBefore, SeparatLetterAfter, IgnoreLocaleForDecimalSeparator, SeparateUpperLetter), _delimeters);
            if (joiner == null) { return lexems; }
            return joiner.Combine(lexems, false);
        }

        #endregion
    }
}
