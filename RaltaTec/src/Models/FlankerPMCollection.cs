/*
 * Holds the flanker list loaded from the parfum service and keeps a case-insensitive index from
 * every name and translation to its flanker. Multi-word entries are also fed to a lexem joiner, so
 * DetectInfo can recombine split input tokens into those phrases before looking them up. The base
 * list calls GetSource, AddToExtended and ClearExtended, and UpdateIndexNames re-indexes one item
 * after it is edited.
 */
using System.Collections.Generic;
using GingerCore;
using GingerCore.ZenlaTo;
using RaltaTec.ZenlaToCore;

namespace RaltaTec.Models
{
    public class FlankerPMCollection : DataListItems<FlankerPM>, IZenlaToGingerItemsCollection
    {
        private ParfumService _parfumService;

        /// <summary>
        /// Looks the service up once and caches it. While the lookup yields null, it is retried on
        /// each call.
        /// </summary>
        private ParfumService getParfumService()
        {
            if (_parfumService == null)
            {
                _parfumService = AppManager.GetService(typeof(ParfumService)) as ParfumService;
            }

            return _parfumService;
        }

        protected override void AddToExtended(FlankerPM item)
        {
            // A later item or translation with the same text, ignoring case, overwrites the
            // earlier entry, so each key points to exactly one flanker.
            _namesDict[item.name] = item;
            if (item.name.Contains(" "))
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

        protected override void ClearExtended()
        {
            _namesDict.Clear();
            _joiner.Clear();
        }

        protected override IEnumerable<FlankerPM> GetSource()
        {
            // Returns null when no parfum service is registered.
            return ParfumService?.GetZenlaToFlankers();
        }

        public ParfumService ParfumService => getParfumService();

        public ILexemJoiner Joiner => _joiner;

        public void DetectInfo(DefineInfo info, string inputName)
        {
            info.FlankerLexems.Clear();

            string[] lexems = inputName.Split(StringUtils.TokenizeDelimeters(), System.StringSplitOptions.RemoveEmptyEntries);

            // The index i below is the position in the combined array, which can differ from the
            // raw token position once words are joined.
            string[] testing = Joiner.Combine(lexems, false);

            for (int i = 0; i < testing.Length; i++)
            {
                if (IndexNames.ContainsKey(testing[i]))
                {
                    info.FlankerLexems.Add(new DefineLexemInfo(testing[i], i, IndexNames[testing[i]]));
                }
            }
        }

        public void UpdateIndexNames(int id)
        {
            FlankerPM item = base.Find(id);
            if (item != null)
            {
                // The keys are copied first because removing entries while enumerating the
                // dictionary would throw.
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

        public Dictionary<string, FlankerPM> IndexNames => _namesDict;

        private Dictionary<string, FlankerPM> _namesDict = new Dictionary<string, FlankerPM>(System.StringComparer.CurrentCultureIgnoreCase);

        private LexemJoinManager _joiner = new LexemJoinManager();
    }
}
