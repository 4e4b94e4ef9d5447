/*
 * Manages named selection profiles over offer documents. Profiles can be added, saved, updated or
 * deleted by name or ID, listed as compound items, and used to fetch their documents. Selection
 * can also be enabled or disabled by profile or for all at once.
 */
namespace RaltaTec
{
    public interface ISelectionOffersManager
    {
        bool AddProfile(string profileName, object[] values);
        void Delete(string profileName);
        bool DeleteProfileID(object profileID);
        void DisableAll(bool refresh = true);
        void EnableAll(bool refresh = true);
        void EnableByProfile(object profileID, bool refresh = true);
        GingerCore.CompaundItem[] GetProfileItems();
        void Save(string profileName);
        void SaveNew(string profileName);
        IOfferDocument[] SelectionDocuments(object profileID);
        bool UpdateProfileSelection(object profileID, object[] values);
    }
}
