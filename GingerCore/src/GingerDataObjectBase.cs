/*
 * Holds one row's values in an array parallel to DataFields, so the value for a field sits at that
 * field's position in the set. Fields from another set, such as a view's cloned fields, are
 * matched by FieldName, and unknown names read as null. GetContext and GetGlobalContext turn the
 * row into name-keyed contexts, and SetContext writes matching entries back.
 */
using System;
using System.Data;
using System.Linq;

namespace GingerCore
{
    public abstract class GingerDataObjectBase : IGingerDataObject
    {

        public abstract DataFieldSet DataFields { get; }

        public object[] Values { get; protected set; }
        /// <summary>
        /// A field not in this set is matched by name, so a clone with FieldName Price reads the
        /// same slot as the original.
        /// </summary>
        public virtual object GetValue(DataField df)
        {
            if (this.DataFields.Contains(df))
            {
                return this.Values[this.DataFields.IndexOf(df)];
            }
            if( DataFields.Find(df.FieldName) == null)
            {
                return null;
            }
            return this.Values[this.DataFields.IndexOf(DataFields.Find(df.FieldName))];
        }
        public object GetValue(string fieldName)
        {
            DataField df = DataFields.Find(fieldName);
            if (df == null)
            {
                return null;
            }
            return GetValue(df);
        }

        public virtual void SetValue(DataField df, object value)
        {
            Values[DataFields.IndexOf(df)] = value;
        }

        /// <summary>
        /// Copies the raw reader value, so a database NULL is stored as DBNull.Value rather than
        /// null; GetContext keeps it, because it skips only null values.
        /// </summary>
        internal void SetValue(DataField df, IDataReader reader, int ordPosition)
        {
            Values[DataFields.IndexOf(df)] = reader.GetValue(ordPosition);
        }

        public IGingerValuesContext GetContext()
        {
            GingerContext result = new GingerContext();
            foreach (DataField df in DataFields)
            {
                object value = this.GetValue(df);
                if(value!=null)
                {
                    result.Add(df.ContextName, value);
                }
            }
            return result;
        }

        public void SetContext(IGingerValuesContext context)
        {
            foreach (DataField df in this.DataFields)
            {
                if (context.Contains(df.ContextName))
                {
                    this.SetValue(df, context[df.ContextName]);
                }
            }
        }

        /// <summary>
        /// Keys each value by the field's Notion, falling back to ContextName when Notion is blank.
        /// </summary>
        public GingerContext GetGlobalContext()
        {
            GingerContext result = new GingerContext();
            foreach(DataField df in this.DataFields)
            {
                if(df.IsAppContextSender)
                {
                    object value = GetValue(df);
                    if (value != null)
                    {
                        if (!string.IsNullOrWhiteSpace(df.Notion))
                        {
                            result.Add(df.Notion, value);
                        }
                        else
                        {
                            result.Add(df.ContextName, value);
                        }
                    }
                }
            }
            return result;
        }
    }
}
