/*
 * Holds the configurable gender list fetched from the parfum service selected by ParfumServiceID,
 * and indexes every name and translation case-insensitively. Multi-word entries are also
 * registered with a lexem joiner, so DetectInfo can match phrases split across input tokens. The
 * base list loads through GetSource, then calls AddToExtended per item and ClearExtended on reset,
 * and Find and UpdateIndexNames work on that same index.
 */
using System.Collections.Generic;
using System.Linq;
using GingerCore;
using GingerCore.Config;
using GingerCore.Data;
using GingerCore.ZenlaTo;
using RaltaTec.ZenlaToCore;

namespace RaltaTec.Models
{
    [ConfigDisplayName("Пол PM - список")]
    [ConfigDescription("Предопределенный настройками сервиса парфюмерии список гендерной принадлежности парфюма")]
    public class GenderPMCollection : DataListItems<GenderPM>, IZenlaToGingerItemsCollection
    {
        private LexemJoinManager _joiner = new LexemJoinManager();

        private ParfumService _pmService;

        /// <summary>
        /// Resolves the service by its configured id and caches it. A null result is retried on the
        /// next call, but once a lookup succeeds, later changes to ParfumServiceID are not picked
        /// up.
        /// </summary>
        private ParfumService getPMService()
        {
            if (_pmService == null)
            {
                _pmService = AppManager.GetService(ParfumServiceID) as ParfumService;
            }

            return _pmService;
        }

        [Configurable(typeof(ConfigService))]
        [SelectType(typeof (ParfumService))]
        public int ParfumServiceID { get; set; }


        protected override void ClearExtended()
        {
            _joiner.Clear();
            _namesDict.Clear();
        }

        protected override void AddToExtended(GenderPM item)
        {
            // On duplicate text, ignoring case, the last indexed item wins.
            _namesDict[item.name] = item;
            if (item.name.Contains (" "))
            {
                _joiner.AppendSource(item.name);
            }
            foreach (string translation in item.translations)
            {
                if (translation.Contains(" "))
                {
                    _joiner.AppendSource(translation);
                }
                _namesDict[translation] = item;
            }
        }

        public ParfumService ParfumService => getPMService();

        protected override IEnumerable<GenderPM> GetSource()
        {
            // Returns null when the configured service can't be resolved.
            return ParfumService?.GetZenlaToGenders();
        }


        private Dictionary<string, GenderPM> _namesDict = new Dictionary<string, GenderPM>(System.StringComparer.CurrentCultureIgnoreCase);

        public Dictionary<string, GenderPM> IndexNames => _namesDict;

        public ILexemJoiner Joiner => _joiner;

        /// <summary>
        /// Checks the name-and-translation index first, then scans the items by ItemName using a
        /// current-culture, case-insensitive comparison. It returns null when neither matches; for
        /// example, "Male" finds an item indexed as "male". The name must not be null, because a
        /// dictionary lookup throws on a null key.
        /// </summary>
        public GenderPM Find(string name)
        {
            if (_namesDict.ContainsKey(name))
                return _namesDict[name];
            foreach (GenderPM item in this)
            {
                if (item.ItemName.Equals(name, System.StringComparison.CurrentCultureIgnoreCase))
                    return item;
            }
            return null;
        }

        public void DetectInfo(DefineInfo info, string inputName)
        {
            info.GenderLexems.Clear();

            // Empty entries are dropped, so repeated delimiters produce no blank lexems.
            string[] lexems = inputName.Split(StringUtils.TokenizeDelimeters(), System.StringSplitOptions.RemoveEmptyEntries);

            string[] testing = Joiner.Combine(lexems, false);

            for (int i = 0; i < testing.Length; i++)
            {
                if (IndexNames.ContainsKey(testing[i]))
                {
                    info.GenderLexems.Add(new DefineLexemInfo(testing[i], i, IndexNames[testing[i]]));
                }
            }
        }

        public void UpdateIndexNames(int id)
        {
            GenderPM item = base.Find (id);
            if(item != null)
            {
                // The keys are copied into a list because the dictionary can't change while being
                // enumerated. The item is then indexed again under its current names.
                foreach (string key in new List<string>(_namesDict.Keys))
                    if (_namesDict[key] == item)
                        _namesDict.Remove(key);
                AddToExtended(item);
            }
        }

        public string[] GetTestingLexems(string inputName)
        {
            return inputName.Split(StringUtils.TokenizeDelimeters(), System.StringSplitOptions.RemoveEmptyEntries);
        }

    }
}
