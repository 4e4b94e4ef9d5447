/*
 * Text helpers. Transliteration replaces Cyrillic letters with Latin using a table of lower-case
 * letters. A regex check detects HTML-like tags. Simple masks turn each digit run into '*' and are
 * matched through StringUtils.IsMatch with '*' as the wildcard.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace GingerCore
{
    public static class TextUtils
    {
        /// <summary>
        /// Only lower-case keys are stored, and upper-case input is lowered before the lookup. The
        /// hard and soft signs map to empty strings and so vanish from the output.
        /// </summary>
        private static readonly Dictionary<char, string> _translit = new Dictionary<char, string>
        {
            {'а',"a"},{'б',"b"},{'в',"v"},{'г',"g"},{'д',"d"},{'е',"e"},{'ё',"e"},{'ж',"zh"},{'з',"z"},{'и',"i"},{'й',"y"},
            {'к',"k"},{'л',"l"},{'м',"m"},{'н',"n"},{'о',"o"},{'п',"p"},{'р',"r"},{'с',"s"},{'т',"t"},{'у',"u"},{'ф',"f"},
            {'х',"kh"},{'ц',"ts"},{'ч',"ch"},{'ш',"sh"},{'щ',"shch"},{'ъ',""},{'ы',"y"},{'ь',""},{'э',"e"},{'ю',"yu"},{'я',"ya"}
        };

        /// Текст содержит html разметку
        public static bool IsHTML(string text)
        {
            // Matches an opening, closing or self-closing tag whose name starts with a Latin
            // letter, such as "<br/>" or "</div >". Plain "a < b" does not match.
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, @"<\s*/?\s*[a-zA-Z][a-zA-Z0-9]*(\s[^<>]*)?/?\s*>");
        }

        /// Транслитерация кириллицы латиницей
        public static string Translit(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                string lat;
                // Only the first Latin letter of the mapped text is upper-cased: "Щука" gives
                // "Shchuka". Characters outside the table, such as Latin letters, digits and
                // punctuation, pass through unchanged.
                if (_translit.TryGetValue(char.ToLowerInvariant(c), out lat))
                    sb.Append(char.IsUpper(c) && lat.Length > 0 ? char.ToUpperInvariant(lat[0]) + lat.Substring(1) : lat);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// Простая маска из текста: каждая группа цифр (даты, номера) заменяется на '*'
        public static string GetSimpleMask(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            // Each whole run of digits becomes one '*': "Act 12-345" gives "Act *-*".
            return Regex.Replace(text, @"\d+", "*");
        }

        /// Проверка текста по простой маске: '*' - любая последовательность символов, регистр не учитывается
        public static bool MatchSimpleMask(string mask, string text)
        {
            // The arguments are swapped relative to IsMatch: the mask is the template. Because '*'
            // matches any characters, a mask from GetSimpleMask also matches texts whose digit
            // runs differ.
            return StringUtils.IsMatch(text, mask, '*');
        }
    }
}
