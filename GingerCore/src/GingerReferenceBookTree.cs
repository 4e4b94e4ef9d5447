/*
 * Reference book arranged as a tree inside one table. Each row names its parent in
 * ParentFieldName, and rows whose parent value equals RootValue are the roots. Both item methods
 * select matching rows from the whole table, sort them by the display member and wrap them as
 * reference items.
 */
using GingerCore.Config;
using System.Data;

namespace GingerCore
{
    public class GingerReferenceBookTree : GingerReferenceBook, IReferenceBookTree
    {
        [Configurable, PropertyDisplayName("Поле - роодитель")]
        public string ParentFieldName { get; set; }
        [Configurable, PropertyDefaultValue("0")]
        public string RootValue { get; set; }

        private DataField GetSingleField()
        {
            return DataFields.Find(DisplayFieldName);
        }
        protected override bool GetIsTree()
        {
            // The book counts as a tree only when a parent field is configured.
            if (string.IsNullOrEmpty(ParentFieldName)) return false;
            else return true;
        }

        public string DisplayFieldName
        {
            get { return _config.DisplayDataPropertyName; }
        }

        public IReferenceItem[] GetRootItems()
        {
            // With ParentFieldName set to ParentID and the default root value 0, the expression is
            // ParentID= '0'.
            DataRow[] rows = this.TableController.Table.Select(ParentFieldName + "= '" + RootValue + "'", DisplayMember);
            ReferenceItemDataRow[] result = new ReferenceItemDataRow[rows.Length];
            for (int i = 0; i < rows.Length; i++)
                result[i] = new ReferenceItemDataRow(this, rows[i]);
            return result;
        }
        public IReferenceItem[] GetChildItems(IReferenceItem parent)
        {
            DataRow[] rows = this.TableController.Table.Select(ParentFieldName + "= '" + parent.KeyValue.ToString() + "'", DisplayMember);
            ReferenceItemDataRow[] result = new ReferenceItemDataRow[rows.Length];
            for (int i = 0; i < rows.Length; i++)
                result[i] = new ReferenceItemDataRow(this, rows[i]);
            return result;
        }
        
    }
}
