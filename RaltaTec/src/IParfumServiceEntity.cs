/*
 * Maps ParfumService keys to local data: flags choose whether local IDs, names, synonyms, a
 * database controller and runtime append are used. The methods read the local ID and name for a
 * key and add or remove that key's synonyms.
 */
using GingerCore;

namespace RaltaTec
{
    public interface IParfumServiceEntity
    {
        ParfumService ParfumService { get; }
        IDataTableController DataBaseController { get; }
        string DataBaseFieldName { get; }
        int AppendMissingCommandID { get; }
        bool UseDBController { get; }
        bool UseLocalID { get; }
        bool UseLocalName { get; }
        bool UseLocalSynonims { get; }
        void CheckLocalData();

        object GetLocalID(long serviceKey);
        string GetLocalName(long serviceKey);
        

        void AddSynonim(long serviceKey, string lexem);
        void RemoveSynonim(long serviceKey, string lexem);
        bool UseRuntimeAppend { get; }
    }
}
