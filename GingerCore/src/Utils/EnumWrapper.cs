/*
 * Turns an int-based enum type into a two-column DataTable, with an int Key and the member Name,
 * holding one row per value; GetRow and IndexOf find a key by scanning the rows in order.
 */
using System;
using System.Data;

namespace GingerCore.Utils
{
    public class EnumWrapper : DataTable
    {
        public static String KeyColumnName = "Key";
        public static String NameColumnName = "Name";
        
        public EnumWrapper(Type enumType)
        {
            Columns.Add(KeyColumnName, typeof(int));
            Columns.Add(NameColumnName, typeof(string));

            Array values = Enum.GetValues(enumType); 

            foreach (object v in values)
            {
                DataRow rw = NewRow();
                // Unboxing the enum value to int works only for enums whose underlying type is
                // int; any other underlying type throws InvalidCastException.
                rw[0] = (int)v;
                rw[1] = Enum.GetName(enumType, v); 
                Rows.Add(rw);
            }
            AcceptChanges();
        }

        public DataRow GetRow(int value)
        {
            for(int i=0; i < Rows.Count; i++)
                if ((int)(Rows[i][0]) == value)
                    return Rows[i];

            return null;
        }

        public int IndexOf(int value)
        {
            for (int i = 0; i < Rows.Count; i++)
                if ((int)(Rows[i][0]) == value)
                    return i;

            return -1;
        }
    }
}
