/*
 * Links one target data field to one or more source column indexes of an import table. Fields of
 * any type other than string always take a single column; for string fields, listeners of
 * CheckSingleOnly decide, and with no listener one column is used too. Every change to the index
 * list raises SourceIndexChanged, and adding an index first raises ClearOtherIndexes. A row's
 * mapped value is read, then validated and converted toward the field's type, and the mapping
 * round-trips through a short text form made of the field name and its indexes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace GingerCore
{
    public class SourceMapper
    {
        public SourceMapper(DataField targetField, SourceMappersCollection owner)
        {
            TargetDataField = targetField;
            MappersCollection = owner;
        }

        private readonly List<int> listOfIndexes = new List<int>();

        /// <summary>
        /// A listener can set Result to false to let a string field combine several columns; with
        /// no listener the default true keeps the field single.
        /// </summary>
        private bool GetSingle()
        {
            if (typeof(string).Equals(TargetDataField.DataType))
            {
                BooleanEventArgs cont = new BooleanEventArgs(true);
                CheckSingleOnly?.Invoke(this, cont);
                return cont.Result;
            }
            return true;
        }

        public DataField TargetDataField { get;}

        public bool Single { get { return GetSingle(); }}

        public bool Mapped { get { return listOfIndexes.Count > 0; } }

        public SourceMappersCollection MappersCollection { get;}

        /// <summary>
        /// In single mode the new index replaces any earlier one; in multi mode it is appended
        /// once, so a repeated index is ignored and fires no events.
        /// </summary>
        public void SetSourceIndex(int index)
        {
            if (Single)
            {
                listOfIndexes.Clear();
                ClearOtherIndexes?.Invoke(this, new IntegerEventArgs(index));
                listOfIndexes.Add(index);
                SourceIndexChanged?.Invoke(this, new EventArgs());
            }
            else
            {
                if (!listOfIndexes.Contains(index))
                {
                    ClearOtherIndexes?.Invoke(this, new IntegerEventArgs(index));
                    listOfIndexes.Add(index);
                    SourceIndexChanged?.Invoke(this, new EventArgs());
                }
            }
        }


        public void RemoveSourceIndex(int index)
        {
            if (listOfIndexes.Contains(index))
            {
                listOfIndexes.Remove(index);
                SourceIndexChanged?.Invoke(this, new EventArgs());
            }
        }

        public void ClearSourceIndexes()
        {
            listOfIndexes.Clear();
            SourceIndexChanged?.Invoke(this, new EventArgs());
        }

        public bool IsSource(int index)
        {
            return listOfIndexes.Contains(index);

        }

        /// <summary>
        /// Converts a raw cell value to the field's type, where null means not valid. Null input
        /// becomes an empty string or DBNull when the field allows nulls, and otherwise stays null.
        /// A value already of the field's type passes unchanged, and int, DateTime and decimal
        /// values are parsed from text: "42" gives 42 for an int field and "4x" gives null. Any
        /// other type passes through.
        /// </summary>
        public object GetValidatedValue(object value)
        {
            if (value == null)
            {
                // Use DBNull if can
                if (TargetDataField.AllowDBNull)
                {
                    if (TargetDataField.DataType == typeof(string))
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return DBNull.Value;
                    }
                }
                else
                {
                    return value;
                }
            }
            else
            {
                // if non null
                // check if valid type - return unchanged
                if (value.GetType().Equals(TargetDataField.DataType))
                {
                    return value;
                }
                // specified type
                if (TargetDataField.DataType == typeof(int))
                {
                    if (int.TryParse(value.ToString(), out int res))
                    {
                        return res;
                    }
                    else
                    {
                        return null;
                    }
                }
                if (TargetDataField.DataType == typeof(DateTime))
                {
                    if (DateTime.TryParse(value.ToString(), out DateTime res))
                    {
                        return res;
                    }
                    else
                    {
                        return null;
                    }
                }
                if (TargetDataField.DataType == typeof(decimal))
                {
                    if (ValueUtils.ExtractPrice(value.ToString(), out decimal res))
                    {
                        return res;
                    }
                    else
                    {
                        return null;
                    }
                }
                if (TargetDataField.DataType == typeof(string))
                {
                    return value.ToString();
                }
            }
            return value;
        }

        /* Error checking */
        public void CheckForErrors(DataRow row)
        {
            if (Mapped)
            {
                if (!TargetDataField.ValidateValue(GetMappedValue(row), out string msg))
                {
                    // The error is set on the first mapped column of the row.
                    row.SetColumnError(row.Table.Columns[listOfIndexes[0]], msg);
                }
            }
        }

        public bool IsValid(object value)
        {
            if (GetValidatedValue(value) == null)
            {
                return false;
            }
            return true;
        }

        /*Tools*/
        public object GetMappedValue(DataRow row)
        {
            // Single mode returns the raw cell at its one index, or null when unmapped. Multi mode
            // joins the cells' text with spaces: indexes 2 and 5 holding "John" and "Smith" give
            // "John Smith", and no indexes give an empty string.
            if (Single)
            {
                if (listOfIndexes.Count == 0)
                {
                    return null;
                }
                return row[listOfIndexes[0]];
            }
            else
            {
                // return concatenations
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < listOfIndexes.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(" ");
                    }
                    sb.Append(row[listOfIndexes[i]]);
                }
                return sb.ToString();

            }
        }

        /* Serializing / DeSerializing */
        public virtual string GetSerializeString()
        {
            // Produces "FieldName=i,j", for example "Name=1,4", or "Name=" when nothing is mapped.
            StringBuilder sb = new StringBuilder();
            sb.Append(TargetDataField.FieldName);
            sb.Append("=");
            for (int i = 0; i < listOfIndexes.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(",");
                }
                sb.Append(listOfIndexes[i]);
            }
            return sb.ToString();
        }

        public virtual void SetSerializeString(String element)
        {
            // Existing indexes are always cleared first, so malformed input leaves the mapper
            // unmapped. Indexes go through SetSourceIndex, so "Name=1,4" on a single mapper keeps
            // only 4, and entries that fail to parse are skipped.
            ClearSourceIndexes();
            if (String.IsNullOrEmpty(element))
            {
                return;
            }
            string[] splt = element.Split('=');
            if (splt.Length != 2)
            {
                return;
            }
            // Set new indexes
            string[] indexes = splt[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < indexes.Length; i++)
            {
                if (int.TryParse(indexes[i], out int index))
                {
                    SetSourceIndex(index);
                }
            }
        }

        public event EventHandler<BooleanEventArgs> CheckSingleOnly;
        public event EventHandler<IntegerEventArgs> ClearOtherIndexes;
        public event EventHandler SourceIndexChanged;


    }
}
