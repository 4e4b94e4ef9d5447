/*
 * Describes one stored procedure by name, catalog, schema, and creation and change times; its
 * display value is the procedure name.
 */
using System;

namespace GingerCore.Config
{
    public class NativeInfoProcedure: NativeInfo
    {
        internal override string GetItemDisplayValue()
        {
            return ProcedureName;
        }

        public string ProcedureName { get; set; }

        public string Catalog { get; set; }

        public string SchemaName { get; set; }
  
        public DateTime Created { get; set; }

        public DateTime Altered { get; set; }

    }
}
