/*
 * Caches display strings for keys at three levels: by GingerObjectCategory, then by integer
 * configuration ID, then by the key's string form. Add creates the category and configuration
 * levels on first use and hands the entry to a DVDict. DVDict stores keys as key.ToString(), so
 * int and string keys meet in one entry and a later Add overwrites an earlier one. GetDisplay
 * falls back to the key itself, or an empty string on request, when any level is missing. Find
 * reports a miss through its boolean result and a null display.
 */
using System.Collections.Generic;

namespace GingerCore
{
    /// <summary>
    /// Кешируем отображаемые значения и храним их в словарях по категории, id объекта, ключу
    /// </summary>
    public class DisplayValuesCashe
    {
        /// <summary>
        /// Outer map is keyed by category and inner map by configuration ID; each inner value is a
        /// DVDict whose ConfigID equals its inner key.
        /// </summary>
        Dictionary<GingerObjectCategory, Dictionary<int, DVDict>> _dict =
            new Dictionary<GingerObjectCategory, Dictionary<int, DVDict>>();

        public DisplayValuesCashe()
        {
        }

        public void Add(GingerObjectCategory categ, int configID, object key, string display)
        {
            // Three cases: new category, new configuration inside a known category, or both
            // already present. In the first two a fresh DVDict is filled before it is linked in,
            // so a null or DBNull key still creates empty levels, because DVDict.Add skips only
            // the entry itself.
            if (!_dict.ContainsKey(categ))
            {
                DVDict dictionaryForCategory = new DVDict(configID);
                dictionaryForCategory.Add(key, display);
                Dictionary<int, DVDict> dictForCateg = new Dictionary<int, DVDict>();
                dictForCateg.Add(dictionaryForCategory.ConfigID, dictionaryForCategory);
                _dict.Add(categ, dictForCateg);
            }
            else if (!_dict[categ].ContainsKey(configID))
            {
                DVDict dictionaryForCategory = new DVDict(configID);
                dictionaryForCategory.Add(key, display);
                _dict[categ].Add(configID, dictionaryForCategory);
            }
            else
            {
                _dict[categ][configID].Add(key, display);
            }
        }

        /// <summary>
        /// Key is already a string here and must match the ToString form used by Add; an entry
        /// added with int key 5 is found with "5".
        /// </summary>
        public string GetDisplay(GingerObjectCategory categ, int configID, string key, bool emptyIfNotFound = false)
        {
            if (_dict.ContainsKey(categ) && _dict[categ].ContainsKey(configID))
            {
                return _dict[categ][configID].GetDisplay(key, emptyIfNotFound);
            }
            else
            {
                // With no cached level the key is echoed back, so callers can show the raw value.
                if (emptyIfNotFound)
                    return string.Empty;
                else return key;
            }
        }

        public bool Find(GingerObjectCategory categ, int configID, object key, out string display)
        {
            // Null and DBNull keys never match, just as DVDict.Add never stores them.
            if (ValueUtils.IsNullOrDBNull(key))
            {
                display = null;
                return false;
            }
            if (_dict.ContainsKey(categ) && _dict[categ].ContainsKey(configID))
            {
                return _dict[categ][configID].Find(key.ToString(), out display);
            }
            display = null;
            return false;
        }
    }

    /// <summary>
    /// Для одного объекта (справочника)
    /// </summary>
    class DVDict:Dictionary<string,string>
    {
        public int ConfigID { get; private set; }

        public DVDict(int configurationID)
        {
            ConfigID = configurationID;
        }

        /// <summary>
        /// Записываем ключ только если он не пустой
        /// </summary>
        /// <param name="key"></param>
        /// <param name="display"></param>
        public void Add(object key, string display)
        {
            // ключ может приходить как объект int. Принимающая сторона, которая работает со строками
            if (ValueUtils.IsNullOrDBNull(key))
                return;
            // Keys are normalised to their string form, so int 7 and string "7" share one entry.
            string s = key.ToString();
            // An existing key is overwritten, because base.Add would throw on a duplicate.
            if (ContainsKey(s))
            {
                this[s] = display;
            }
            else
            {
                base.Add(s, display);
            }
        }

        public string GetDisplay(string key, bool emptyIfNotFound)
        {
            // Same fallback as the cache level: a missing key returns the key itself unless
            // emptyIfNotFound is set.
            if (ContainsKey(key))
            {
                return this[key];
            }
            else
            {
                if (emptyIfNotFound)
                    return string.Empty;
                else return key;
            }
        }

        /// <summary>
        /// Lookup that does not throw on a miss; display is null when nothing is found.
        /// </summary>
        public bool Find(string key, out string display)
        {
            if (ContainsKey(key))
            {
                display = this[key];
                return true;
            }
            display=null;
            return false;
        }
    }
}
