/*
 * Turns per-column conditions into filter text for a System.Data.DataTable and keeps a list of
 * those conditions. A FilterAct pairs a format pattern, whose {0} slot receives the user's value,
 * with a label shown to users. A FilterToken joins one DataColumn, one FilterAct and one value,
 * and formats them into terms such as "Price >= 10" or "Name LIKE 'Ab%'". FilterHolder keeps an
 * ordered list of tokens, joins their texts with AND or OR, and writes the list to a delimited
 * string. It can read that string back against a table's columns. Adding, removing, replacing or
 * clearing tokens, or setting the join mode, raises OnFilterChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GingerCore.Data
{
    /// <summary>
    /// Gives a DataColumn a label for display through ToString. The label falls back from
    /// DisplayName to the column's Caption and then to its ColumnName.
    /// </summary>
    public class DataColumnWrapper
    {
        private System.Data.DataColumn _column;

        public DataColumnWrapper(System.Data.DataColumn value)
        {
            // Rejecting null here means Column is never null afterwards, so ToString can read
            // Caption and ColumnName without a check.
            if (value == null)
                throw new Exception("DataColumn requied!");            
            _column = value;
        }

        public System.Data.DataColumn Column
        {
            get { return _column; }
        }

        public string DisplayName { get; set; }

        public override string ToString()
        {
            // For example, with DisplayName unset, Caption "Цена" and ColumnName "Price", the
            // result is "Цена". With the caption empty as well, the result is "Price".
            if (String.IsNullOrEmpty(DisplayName))
                if (String.IsNullOrEmpty(Column.Caption))
                    return Column.ColumnName;
                else return Column.Caption;
            else return DisplayName;
        }
    }

    /// <summary>
    /// NativeString is a composite format pattern whose {0} takes the filter value, such as "LIKE
    /// '%{0}%'". DisplayString is the matching label for users, and ToString returns it.
    /// </summary>
    public class FilterAct
    {
        private string _nativeString;
        private string _displayString;
        /// <summary>
        /// GetAvailableActs assigns this only to string acts: OR to equality and the positive LIKE
        /// acts, AND to "&lt;&gt;" and NOT LIKE.
        /// </summary>
        internal FilterActJoin JoinMethod;

        protected void SetNativeString(string value)
        {
            _nativeString = value;
        }

        protected void SetDisplayString(string value)
        {
            _displayString = value;
        }
        
        /// <summary>
        /// The native pattern is stored as given, so any quoting or LIKE wildcards must already be
        /// in it, as in "= '{0}'".
        /// </summary>
        public FilterAct(string native, string display)
        {
            _nativeString = native;
            _displayString = display;
        }

        /// <summary>
        /// Appends an unquoted slot, so FilterAct("&lt;=") has the native text "&lt;= {0}" and the
        /// label "&lt;=". Boolean and numeric acts use this form.
        /// </summary>
        public FilterAct(string token)
        {
            _nativeString = token + " {0}";
            _displayString = token;
        }
        
        public virtual string NativeString
        {
            get { return _nativeString; }
        }

        public virtual string DisplayString
        {
            get { return _displayString; }
        }

        public override string ToString()
        {
            return _displayString;
        }

        /// <summary>
        /// Matches only when obj's runtime type is exactly FilterAct, so an instance of a derived
        /// class never matches, and both strings are equal. Equals is not overridden, so List
        /// lookups still compare FilterAct instances by reference.
        /// </summary>
        public bool EqualsTo(object obj)
        {
            if (obj.GetType().Equals(typeof(FilterAct)))
            {
                FilterAct act = (FilterAct)obj;
                if (act.NativeString.Equals(this.NativeString) &&
                    act.DisplayString.Equals(this.DisplayString))
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// One filter condition on one column. The column is fixed at construction, while Act and
    /// FilteringExpression can be changed freely, and TokenString reflects their current values.
    /// </summary>
    public class FilterToken
    {
        private readonly System.Data.DataColumn _column;
        private FilterAct _act;
        private string _expression = String.Empty;
        /// <summary>
        /// Set by the constructor from the column's data type. It decides which acts
        /// GetAvailableActs offers and which act SetDefaultAct picks, and FilteringType can
        /// override it.
        /// </summary>
        private FilteringDataType _filteringType;

        /// <summary>
        /// Returns empty text until both the column and an act are present. Otherwise it writes the
        /// column name, a space, and the act's pattern filled with the value. For example, a double
        /// column Price with act "&gt;= {0}" and value "3,5" gives "Price &gt;= 3.5". A string
        /// column Name with act "LIKE '{0}%'" and value "O'Brien" gives "Name LIKE 'O''Brien%'".
        /// </summary>
        private string BuildToken()
        {
            if (_column == null) return String.Empty;
            if (_act == null) return String.Empty;
            StringBuilder sb = new StringBuilder();
            sb.Append(_column.ColumnName);
            sb.Append(" ");
            // Float values get a decimal comma turned into a dot, so the number reads as a numeric
            // literal. Other values get each apostrophe doubled, so it cannot end the quoted
            // literal early.
            if (ReflectionUtils.IsFloatDataType(this.DataType))
                sb.AppendFormat(_act.NativeString, _expression.Replace(',', '.'));
            else sb.AppendFormat(_act.NativeString, _expression == null ? null : _expression.Replace("'", "''"));            
            string result = sb.ToString();
            // A value of NULL inside a quoted equality act yields 'NULL', which is swapped for an
            // Isnull comparison against a placeholder. For example, act "<> '{0}'" on Name gives
            // "Isnull(Name, 'Null Column') <> 'Null Column'". Every other act falls back to "=".
            // The check is case-sensitive, so "null" in lowercase stays a literal string.
            if (result.Contains("'NULL'"))
                result = "Isnull(" + _column.ColumnName + ", 'Null Column') " + (_act.NativeString.TrimStart().StartsWith("<>") ? "<>" : "=") + " 'Null Column'";
            return result;
        }

        /// <summary>
        /// The column must not be null, because its DataType is read at once. Types are tried in
        /// order: bool gives boolean, DateTime gives datetime, any type that ReflectionUtils
        /// reports as numeric gives numeric, and everything else is compared as a string.
        /// </summary>
        public FilterToken(System.Data.DataColumn column)
        {
            _column = column;
            if (column.DataType == typeof(bool))
                _filteringType = FilteringDataType.boolean;
            else if (column.DataType == typeof(DateTime))
                _filteringType = FilteringDataType.datetime;
            else if (ReflectionUtils.IsNumericDataType(column.DataType))
                _filteringType = FilteringDataType.numeric;
            else
                _filteringType = FilteringDataType.stringexpression;

            // These labels are copied into new FilterAct objects when GetAvailableActs runs.
            // Changing a label afterwards does not alter acts that were already returned.
            DisplayStringAfter = ">";
            DisplayStringBefore = "<";
            DisplayStringContains = "содержит";
            DisplayStringEndsWith = "оканчивается";
            DisplayStringNotContains = "не содержит";
            DisplayStringStartsWith = "начинается";
        }
                
        public string ColumnName
        {
            get { return _column.ColumnName; }
        }
        
        public string ColumnCaption
        {
            get { return _column.Caption; }
        }

        public Type DataType
        {
            get { return _column.DataType; }
        }

        public System.Data.DataColumn DataColumn
        {
            get { return _column; }
        }

        /// <summary>
        /// Builds new FilterAct instances on every call, so the results never equal the current Act
        /// by reference. The gingeritem branch is reached only through the FilteringType setter,
        /// since the constructor never chooses that type.
        /// </summary>
        public FilterAct[] GetAvailableActs()
        {
            List<FilterAct> result = new List<FilterAct>();
            if (_filteringType == FilteringDataType.boolean)
            {
                FilterAct act = new FilterAct("=");
                result.Add(act);
            }
            else if (_filteringType == FilteringDataType.gingeritem)
            {
                FilterAct act = new FilterAct("=");
                result.Add(act);
            }
            else if (_filteringType == FilteringDataType.datetime)
            {
                // Date acts quote the value, giving for example "Date < '2020-01-31'".
                FilterAct act = new FilterAct("= '{0}'", "=");
                result.Add(act);
                act = new FilterAct("< '{0}'", DisplayStringBefore);
                result.Add(act);
                act = new FilterAct("> '{0}'", DisplayStringAfter); 
                result.Add(act);
            }
            else if (_filteringType == FilteringDataType.numeric)
            {
                // Numeric acts leave the value unquoted, so it is compared as a number.
                FilterAct act = new FilterAct("=");
                result.Add(act);            
                 act = new FilterAct("<>"); 
                result.Add(act);                
                act = new FilterAct("<"); 
                result.Add(act);             
                 act = new FilterAct("<="); 
                result.Add(act);                
                act = new FilterAct(">="); 
                result.Add(act);                
                act = new FilterAct(">");
                result.Add(act);
            }
            else
            {
                // String acts quote the value. The LIKE patterns put % on one or both sides for
                // the starts-with, ends-with and contains forms.
                FilterAct act = new FilterAct("= '{0}'", "=");
                act.JoinMethod = FilterActJoin.or;
                result.Add(act);                              
                act = new FilterAct("<> '{0}'", "<>");
                act.JoinMethod = FilterActJoin.and;
                result.Add(act);                                
                act = new FilterAct("LIKE '{0}%'", DisplayStringStartsWith);
                act.JoinMethod = FilterActJoin.or;
                result.Add(act);                                
                act = new FilterAct("LIKE '%{0}'", DisplayStringEndsWith);
                act.JoinMethod = FilterActJoin.or;
                result.Add(act);                                
                act = new FilterAct("LIKE '%{0}%'", DisplayStringContains);
                act.JoinMethod = FilterActJoin.or;
                result.Add(act);                                
                act = new FilterAct("NOT LIKE '%{0}%'", DisplayStringNotContains);
                act.JoinMethod = FilterActJoin.and;
                result.Add(act);
            }
            return result.ToArray();
        }

        #region AvailableActs

        public string DisplayStringBefore
        {
            get;
            set;
        }

        public string DisplayStringAfter
        {
            get;
            set;
        }

        public string DisplayStringStartsWith
        {
            get;
            set;
        }

        public string DisplayStringEndsWith
        {
            get;
            set;
        }

        public string DisplayStringContains
        {
            get;
            set;
        }

        public String DisplayStringNotContains
        {
            get;
            set;
        }
        #endregion

        public FilterAct Act
        {
            get { return _act; }
            set { _act = value; }
        }

        public String FilteringExpression
        {
            get { return _expression; }
            set { _expression = value; }
        }

        public FilteringDataType FilteringType
        {
            get { return _filteringType; }
            set { _filteringType = value; }
        }

        /// <summary>
        /// Rebuilt on every read, so it always reflects the current Act and FilteringExpression.
        /// </summary>
        public string TokenString
        {
            get { return BuildToken(); }
        }

        /// <summary>
        /// Unlike BuildToken, this shows the raw value without quote doubling or a decimal-comma
        /// change. It requires Act to be set.
        /// </summary>
        public string DisplayString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(_column.ColumnName);
            sb.Append(" ");
            sb.Append(_act.DisplayString);
            sb.Append(" ");
            sb.Append(_expression);
            return sb.ToString();
        }

        /// <summary>
        /// Picks the equality act that GetAvailableActs lists first for the same type. The result
        /// is a new instance, not one of those returned by that method.
        /// </summary>
        public void SetDefaultAct()
        {
            if (_filteringType == FilteringDataType.boolean) Act = new FilterAct("=");
            else if (_filteringType == FilteringDataType.gingeritem) Act = new FilterAct("=");
            else if (_filteringType == FilteringDataType.datetime) Act = new FilterAct("= '{0}'", "=");                
            else if (_filteringType == FilteringDataType.numeric) Act = new FilterAct("=");
            else Act = new FilterAct("= '{0}'", "=");            
        }
    }

    /// <summary>
    /// Holds the ordered list of tokens. OnFilterChanged fires after each change made through its
    /// methods or UseORStatement. ReadSerializeString is the exception: it rebuilds the list
    /// without raising the event.
    /// </summary>
    public class FilterHolder
    {
        private readonly List<FilterToken> _lst;        
        private bool _useORStatement = false;

        public event EventHandler OnFilterChanged;
        private void RaiseFilterChangedEvent()
        {
            // The null check lets changes be made when no handler is attached.
            if (OnFilterChanged != null) OnFilterChanged(this, new EventArgs());
        }
        
        public FilterHolder()
        {
            _lst = new List<FilterToken>();            
        }

        public void AddToken(FilterToken token)
        {
            _lst.Add(token);
            RaiseFilterChangedEvent();
        }

        /// <summary>
        /// Raises the event only when the token was actually in the list.
        /// </summary>
        public void RemoveToken(FilterToken token)
        {
            if (_lst.IndexOf(token) >= 0)
            {
                _lst.Remove(token);
                RaiseFilterChangedEvent();
            }
        }

        /// <summary>
        /// A null old token means an append, and a null new token means a removal. If the old token
        /// is not in the list, the new one is appended rather than dropped. Otherwise it keeps the
        /// old token's position.
        /// </summary>
        public void ReplaceToken(FilterToken oldToken, FilterToken newToken)
        {
            if (oldToken == null) { AddToken(newToken); return; }
            if (newToken == null) { RemoveToken(oldToken); return; }
            int index = _lst.IndexOf(oldToken);
            if (index < 0) AddToken(newToken);
            else
            {
                _lst[index] = newToken;
                RaiseFilterChangedEvent();
            }
        }

        public void Clear()
        {
            _lst.Clear();
            RaiseFilterChangedEvent();
        }

        public int Count
        {
            get { return _lst.Count; }
        }

        #region Styles
        /// <summary>
        /// The setter raises OnFilterChanged even when the value does not change.
        /// </summary>
        public bool UseORStatement
        {
            get { return _useORStatement; }
            set
            {
                _useORStatement = value;
                RaiseFilterChangedEvent();
            }
        }        
        #endregion

        public FilterToken this[int index]
        { 
            get { return _lst[index]; }
        }

        /// <summary>
        /// For example, the tokens "A = 1" and "B &gt; 2" give "A = 1 AND B &gt; 2", or OR when
        /// UseORStatement is set. The separator is skipped while the builder is still empty, so
        /// leading tokens without an act, which build empty text, add no separator.
        /// </summary>
        public string ProduceExpression()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < _lst.Count; i++)
            {                
                if (sb.Length == 0) sb.Append(_lst[i].TokenString);
                else
                {                    
                    if (_useORStatement) sb.Append(" OR ");
                       else sb.Append(" AND ");
                    sb.Append(_lst[i].TokenString);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Uses column captions rather than names, and joins with localized words for OR and AND.
        /// Each value is wrapped in single quotes whatever the act. Every token must have an Act.
        /// </summary>
        public string GetDisplayString(bool columnNameShow)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Count; i++)
            {
                if (sb.Length > 0)
                    if (this.UseORStatement) sb.Append(" ИЛИ ");
                        else sb.Append(" И ");
                if (columnNameShow)
                {
                    sb.Append(this[i].ColumnCaption);
                    sb.Append(" ");
                }
                sb.Append(this[i].Act.DisplayString);
                sb.Append(" '");
                sb.Append(this[i].FilteringExpression);
                sb.Append("'");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes each token as ColumnName|NativeString|DisplayString|Expression and joins the
        /// tokens with ";". For example, "Price|&gt;= {0}|&gt;=|10;Name|= '{0}'|=|Ab".
        /// </summary>
        public string GetSerializeString()
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < _lst.Count; i++)
            {
                FilterToken token = _lst[i];                                     
                result.Append(token.ColumnName);
                result.Append("|");
                result.Append(token.Act.NativeString);
                result.Append("|");
                result.Append(token.Act.DisplayString);
                result.Append("|");
                result.Append(token.FilteringExpression);
                if (i < _lst.Count - 1)
                    result.Append(";");
            }
            return result.ToString();
        }

        /// <summary>
        /// Resolves column names against the given table, so the filter types come from that
        /// table's columns. Entries that do not split into exactly four fields, or that name a
        /// missing column, are skipped without notice.
        /// </summary>
        public void ReadSerializeString(System.Data.DataTable table, string serializeString)
        {
            _lst.Clear();
            if (String.IsNullOrEmpty(serializeString)) return;
            // RemoveEmptyEntries drops empty segments, such as the one after a trailing ";".
            string[] tokens = serializeString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string token in tokens)
            {
                string[] properties = token.Split(new char[] { '|' }, StringSplitOptions.None);
                if (properties.Length == 4)
                {
                    int index = table.Columns.IndexOf(properties[0]);
                    if (index >= 0)
                    {
                        FilterToken newToken = new FilterToken(table.Columns[index]);
                        FilterAct newAct = new FilterAct(properties[1], properties[2]);
                        newToken.Act = newAct;
                        newToken.FilteringExpression = properties[3];
                        _lst.Add(newToken);
                    }
                }
            }
        }
    }
}
