/*
 * Holds yes/no permissions for five data operations: select, single-row refresh, insert, update
 * and delete. The parameterless constructor leaves all five false; the other sets all five to one
 * value.
 */
namespace GingerCore
{
    /// <summary>
    /// Набор операций для которых можно указать разрешения
    /// </summary>
    public class DataPermissionSet
    {
        public bool AllowSelect { get; set; }
        public bool AllowRefreshSingle { get; set; }
        public bool AllowInsert { get; set; }
        public bool AllowUpdate { get; set; }
        public bool AllowDelete { get; set; }

        public DataPermissionSet()
            : base()
        { }

        public DataPermissionSet(bool allowAll)
        {
            // A single flag grants or denies every operation at once, for example new
            // DataPermissionSet(true) allows everything.
            this.AllowSelect = allowAll;
            this.AllowRefreshSingle = allowAll;
            this.AllowInsert = allowAll;
            this.AllowDelete = allowAll;
            this.AllowUpdate = allowAll;
        }
    }
}
