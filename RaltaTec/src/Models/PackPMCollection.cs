/*
 * Indexes pack items by every name and translation in a case-insensitive map. Multi-word names are
 * also fed to a joiner. AddToExtended runs for each item the base list adds and keeps both indexes
 * in step, and ClearExtended empties them. DetectInfo splits an input name, passes the tokens
 * through the joiner, and records each resulting lexem found in the map along with its index.
 * Source items come from a ParfumService that is resolved lazily from ParfumServiceID.
 */
using System;
using System.Collections.Generic;
using GingerCore.Config;
using GingerCore.ZenlaTo;

namespace RaltaTec.Models
{
    [ConfigDisplayName("Упаковки PM - список")]
    public class PackPMCollection : GingerCore.DataListItems<PackPM>, IZenlaToGingerItemsCollection
    {
        /// <summary>
        /// When names repeat, the entry is overwritten, so a shared name maps to the last item
        /// added with it.
        /// </summary>
        private Dictionary<string,PackPM> _namesDict = new Dictionary<string, PackPM>(StringComparer.CurrentCultureIgnoreCase);
        private RaltaTec.ZenlaToCore.LexemJoinManager _joiner = new ZenlaToCore.LexemJoinManager();
        protected override void AddToExtended(PackPM item)
        {
            _namesDict[item.name] = item;
            // Only names with a space go to the joiner. Single words are looked up directly.
            if (item.name.Contains(" "))
            {
                _joiner.AppendSource(item.name);
            }
            foreach (var j in item.translations)
            {
                if (j.Contains(" "))
                {
                    _joiner.AppendSource(j);
                }

                _namesDict[j] = item;
            }
        }
        protected override void ClearExtended()
        {
            _namesDict.Clear();
            _joiner.Clear();
        }
        private ParfumService _pmService;
        /// <summary>
        /// The first non-null service is cached. A later change to ParfumServiceID does not replace
        /// it, and a null result is retried on the next call.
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
        [SelectType(typeof(ParfumService))]
        public int ParfumServiceID { get; set; }
        public ParfumService ParfumService
        {
            get { return getPMService(); }
        }
        protected override IEnumerable<PackPM> GetSource()
        {
            return ParfumService?.GetZenlaToPacks() ?? null;
        }
        public void DetectInfo(DefineInfo info, string inputName)
        {
            // Earlier matches are discarded so the same info object can be reused.
            info.PackLexems.Clear();
            var al = inputName.Split(GingerCore.StringUtils.TokenizeDelimeters(), StringSplitOptions.RemoveEmptyEntries);
            var orderedLexems = _joiner.Combine(al, false);
            for (int j = 0; j < orderedLexems.Length; j++)
            {
                if (_namesDict.ContainsKey(orderedLexems[j]))
                {
                    // j is the position in the joined array, which can be shorter than the raw
                    // token list.
                    var lexInfo = new DefineLexemInfo(orderedLexems[j], j, _namesDict[orderedLexems[j]]);
                    info.PackLexems.Add(lexInfo);
                }
            }
        }

        /// <summary>
        /// Drops every key that points to the item and then indexes it again, so renamed names and
        /// translations are refreshed. The keys are copied first because removing entries while
        /// enumerating Keys would throw.
        /// </summary>
        public void UpdateIndexNames(int id)
        {
            var item = Find(id);
            if (item != null)
            {
                foreach (var key in new List<string>(_namesDict.Keys))
                    if (_namesDict[key] == item)
                        _namesDict.Remove(key);
                AddToExtended(item);
            }
            
        }
        /// <summary>
        /// Unlike DetectInfo, this returns the raw tokens without joining.
        /// </summary>
        public string[] GetTestingLexems(string inputName)
        {
            return inputName.Split(GingerCore.StringUtils.TokenizeDelimeters(), StringSplitOptions.RemoveEmptyEntries);
        }
        /// <summary>
        /// Exposes the live map, not a copy.
        /// </summary>
        public Dictionary<string, PackPM> IndexNames
        {
            get
            {
                return _namesDict;
            }
        }

        public GingerCore.ZenlaTo.ILexemJoiner Joiner => _joiner;
    }

}
