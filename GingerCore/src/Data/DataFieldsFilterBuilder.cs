/*
 * Call SetDataFields first. Restoring from XML looks fields up only among the available fields it
 * records. Conditions are added with Add or AddEqualityToken or restored by SetSerializeString,
 * and quick-filter words are kept apart from tokens. Each change raises FilterChanged, except
 * Clear(true). Two evaluation paths exist: GetFilterString builds a RowFilter expression with LIKE
 * for the quick words, while Check evaluates tokens and words in memory through CheckAll. Rule
 * problems are reported through ErrorOccured rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;

namespace GingerCore.Data
{
    /// <summary>
    /// Фильтр списка по условиям на поля данных (токены TokenBase) и быстрый фильтр по словам.
    /// Все условия объединяются через И. Строка фильтра (GetFilterString) служит RowFilter для
    /// DataView и DataTable.Select, Check проверяет по тем же правилам строку или объект данных.
    /// </summary>
    public class DataFieldsFilterBuilder : IGingerFilterEngine
    {
        #region Fields

        /// <summary>
        /// Exposed through FilterableData only if the owner implements IFilterable. Otherwise that
        /// property is null.
        /// </summary>
        readonly object _owner;

        /// <summary>
        /// Kept in insertion order. Add keeps at most one token with a method for each pair that
        /// Similar matches.
        /// </summary>
        List<TokenBase> _tokens = new List<TokenBase>();

        List<DataField> _availableFields = new List<DataField>();

        /// <summary>
        /// A subset of _availableFields flagged for quick filtering.
        /// </summary>
        List<DataField> _quickFields = new List<DataField>();

        /// <summary>
        /// Поле быстрого фильтра; null - все поля с быстрым фильтром
        /// </summary>
        DataField _quickField;

        /// <summary>
        /// Never null, because Clear and QuickFilter always assign an array.
        /// </summary>
        string[] _quickConditions = new string[0];

        const string NODE_ROOT = "UserFilter";
        const string NODE_TOKEN = "Token";
        const string ATR_CHECK_FIELD_NAME = "CheckingField";
        const string ATR_METHOD = "Method";
        const string ATR_QUICK = "Quick";
        const string ATR_QUICK_FIELD_NAME = "QuickField";
        #endregion

        #region Help_functions
        private DataField FindAvailableField(string fieldName)
        {
            foreach (var item in _availableFields)
            {
                // Names match ignoring case under the current culture.
                if (item.FieldName.Equals(fieldName, StringComparison.CurrentCultureIgnoreCase))
                    return item;
            }
            return null;
        }

        private DataField[] GetQuickFields()
        {
            // A chosen quick field overrides the whole quick-field list.
            if (_quickField != null)
                return new DataField[] { _quickField };
            return _quickFields.ToArray();
        }

        /// <summary>
        /// Экранирование значения для LIKE в RowFilter
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                // Example: "50%*a'b" becomes "50[%][*]a''b". LIKE wildcards are bracketed, and the
                // quote is doubled for the string literal.
                if (c == '*' || c == '%' || c == '[' || c == ']')
                    sb.Append('[').Append(c).Append(']');
                else if (c == '\'')
                    sb.Append("''");
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        private string GetQuickFilterString()
        {
            DataField[] fields = GetQuickFields();
            // With no quick fields there is no quick part in the expression.
            if (fields.Length == 0)
                return string.Empty;
            List<string> parts = new List<string>();
            foreach (string condition in _quickConditions)
            {
                string pattern = EscapeLikeValue(condition);
                // Example: fields Name and Code with words "ab" and "cd" give "(Convert(Name,
                // 'System.String') LIKE '%ab%' OR Convert(Code, 'System.String') LIKE '%ab%') AND
                // (…'%cd%'…)". Each word must hit some field.
                parts.Add("(" + string.Join(" OR ", fields.Select(f => "Convert(" + f.FieldName + ", 'System.String') LIKE '%" + pattern + "%'")) + ")");
            }
            return string.Join(" AND ", parts);
        }

        /// <summary>
        /// Каждое слово быстрого фильтра должно содержаться хотя бы в одном из полей
        /// </summary>
        private bool CheckQuick(Func<DataField, object> getValue)
        {
            // With no words the quick part passes.
            if (_quickConditions.Length == 0)
                return true;
            DataField[] fields = GetQuickFields();
            foreach (string condition in _quickConditions)
            {
                // Matching is a case-insensitive substring search on each field's value as text.
                if (!fields.Any(f => ValueUtils.ValueToString(getValue(f)).IndexOf(condition, StringComparison.CurrentCultureIgnoreCase) >= 0))
                    return false;
            }
            return true;
        }

        private bool CheckAll(Func<DataField, object> getValue)
        {
            foreach (var token in _tokens)
            {
                // Tokens with no chosen method take no part in the in-memory check.
                if (token.SelectedMethod == null)
                    continue;
                // The first failing token stops the check. Quick words are tested last.
                if (!token.CheckValue(getValue(token.Field)))
                    return false;
            }
            return CheckQuick(getValue);
        }
        #endregion

        #region Events
        public event EventHandler FilterChanged;

        public event EventHandler<StringEventArgs> ErrorOccured;
        #endregion

        #region Methods
        public DataFieldsFilterBuilder()
        {
        }

        public DataFieldsFilterBuilder(object owner)
        {
            _owner = owner;
        }

        public IFilterable FilterableData
        {
            get { return _owner as IFilterable; }
        }

        /// <summary>
        /// Поля, доступные для фильтрации: не действия, не виртуальные, без запрета фильтрации
        /// и с типом значения, для которого есть условие.
        /// </summary>
        public void SetDataFields(DataFieldSet dfs)
        {
            _availableFields.Clear();
            _quickFields.Clear();
            if (dfs == null)
                return;
            for (int i = 0; i < dfs.Count; i++)
            {
                // Actions, virtual fields and fields locked against filtering are left out.
                if (dfs[i].IsAction || dfs[i].IsVirtual || dfs[i].LockFiltering)
                    continue;
                // A token is created only as a probe. A field whose type has no condition token is
                // excluded, and the token is discarded.
                if (TokenBase.Create(dfs[i]) == null)
                    continue;
                _availableFields.Add(dfs[i]);
                if (dfs[i].IsQuickFiltering)
                    _quickFields.Add(dfs[i]);
            }
        }

        public void SetDataFields(IDataTableController controller)
        {
            SetDataFields(controller.DataFields);
        }

        public void InvokeFilterChanged()
        {
            FilterChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Добавляет условие; условие того же поля и метода заменяется.
        /// </summary>
        public void Add(TokenBase token)
        {
            // The builder is attached before insertion, whether the token is appended or replaces
            // one.
            token.Builder = this;
            int index = -1;
            // Tokens without a method never replace anything. They are always appended.
            if (token.SelectedMethod != null)
                index = _tokens.FindIndex(t => t.SelectedMethod != null && t.Similar(token));
            if (index < 0)
                _tokens.Add(token);
            else
                _tokens[index] = token;
            InvokeFilterChanged();
        }

        public void Clear(bool noChangeEvent = false)
        {
            // Builder links are cut before the tokens are dropped.
            foreach (var token in _tokens)
                token.Builder = null;
            _tokens.Clear();
            _quickField = null;
            _quickConditions = new string[0];
            // Clear(true) lets SetSerializeString rebuild the filter and raise a single event at
            // the end.
            if (!noChangeEvent)
                InvokeFilterChanged();
        }

        public void QuickFilter(DataField df, string[] conditions)
        {
            _quickField = df;
            // Example: ["a", "", "b"] becomes ["a", "b"]. Null input gives an empty array, and
            // whitespace-only words are kept.
            _quickConditions = conditions == null ? new string[0] : conditions.Where(c => !string.IsNullOrEmpty(c)).ToArray();
            InvokeFilterChanged();
        }

        public void QuickFilter(string[] conditions)
        {
            // A null field means all quick fields are searched.
            QuickFilter(null, conditions);
        }

        public void AddEqualityToken(DataField df, object value)
        {
            // Each failure below is reported through ErrorOccured, and the filter is left
            // unchanged with no FilterChanged.
            TokenBase token = TokenBase.Create(df);
            if (token == null)
            {
                ErrorOccured?.Invoke(this, new StringEventArgs(string.Format("Фильтрация по полю '{0}' не поддерживается", df.Caption)));
                return;
            }
            token.SetSelectedMethod(FilteringMethodType.equal);
            if (token.SelectedMethod == null)
            {
                ErrorOccured?.Invoke(this, new StringEventArgs(string.Format("Метод '{0}' не поддерживается для поля '{1}'", FilteringMethodType.equal, df.FieldName)));
                return;
            }
            if (!token.TryToSetConditionValue(value))
            {
                ErrorOccured?.Invoke(this, new StringEventArgs("Значение условия недопустимо"));
                return;
            }
            // An existing equality token on the same field is replaced when Similar matches.
            Add(token);
        }

        public void RemoveEqualityToken(DataField df)
        {
            // Every equality token on the field is removed. The event fires only if at least one
            // was.
            int removed = _tokens.RemoveAll(t => t.Field.Equals(df) && t.SelectedMethod != null && t.SelectedMethod.Type == FilteringMethodType.equal);
            if (removed > 0)
                InvokeFilterChanged();
        }

        public DataField[] GetAvailableFields()
        {
            return _availableFields.ToArray();
        }

        public DataField[] GetFilteredFields()
        {
            // Each filtered field appears once, in order of first use.
            return _tokens.Select(t => t.Field).Distinct().ToArray();
        }

        public bool FilterExists
        {
            // Tokens count here even when they have no method.
            get { return _tokens.Count > 0 || FilterIsQuick; }
        }

        public bool FilterIsQuick
        {
            get { return _quickConditions.Length > 0; }
        }

        public string FilterQuickString
        {
            // Words are joined by spaces, and SetSerializeString splits on spaces, so a word
            // containing spaces comes back as several words.
            get { return string.Join(" ", _quickConditions); }
        }

        public string CurrentFilterDescription
        {
            get
            {
                List<string> parts = _tokens.Select(t => t.DisplayText).ToList();
                if (FilterIsQuick)
                    parts.Add("Содержит: " + FilterQuickString);
                return string.Join(" И ", parts);
            }
        }

        /// <summary>
        /// Сохраненных профилей фильтра нет: набор пуст.
        /// </summary>
        public IEnumerable<IGingerFilterProfile> GetProfiles(GingerAppManager appManager, int configID)
        {
            // Always an empty array. SetProfile ignores its argument.
            return new IGingerFilterProfile[0];
        }

        public void SetProfile(IGingerFilterProfile profile)
        {
        }

        /// <summary>
        /// Строка для RowFilter: условия через AND, пустая строка если фильтра нет
        /// </summary>
        public string GetFilterString()
        {
            List<string> parts = new List<string>();
            foreach (var token in _tokens)
            {
                // Empty token expressions are skipped so the joined string has no empty AND
                // operands.
                string s = token.GetFilterString();
                if (!string.IsNullOrEmpty(s))
                    parts.Add(s);
            }
            string quick = GetQuickFilterString();
            if (!string.IsNullOrEmpty(quick))
                parts.Add(quick);
            // Example: tokens A and B plus quick words give "A AND B AND (…)". No conditions give
            // an empty string, which RowFilter treats as no filter.
            return string.Join(" AND ", parts);
        }

        public bool Check(IGingerData data)
        {
            // Values come from the data object for each field. The DataRow overload reads them
            // through the field instead.
            return CheckAll(df => data.GetValue(df));
        }

        public bool Check(DataRow row)
        {
            return CheckAll(df => df.GetValue(row));
        }

        /// <summary>
        /// &lt;UserFilter Quick="слова" QuickField="поле"&gt;&lt;Token CheckingField="A" Method="contains"&gt;значение&lt;/Token&gt;&lt;/UserFilter&gt;
        /// </summary>
        public string GetSerializeString()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement(NODE_ROOT);
            // The quick attributes are written only when words exist. QuickField is written only
            // for a chosen field.
            if (FilterIsQuick)
            {
                root.SetAttribute(ATR_QUICK, FilterQuickString);
                if (_quickField != null)
                    root.SetAttribute(ATR_QUICK_FIELD_NAME, _quickField.FieldName);
            }
            foreach (var token in _tokens)
            {
                // Tokens with no chosen method are not saved.
                if (token.SelectedMethod == null)
                    continue;
                XmlElement tokenNode = doc.CreateElement(NODE_TOKEN);
                tokenNode.SetAttribute(ATR_CHECK_FIELD_NAME, token.Field.FieldName);
                tokenNode.SetAttribute(ATR_METHOD, token.SelectedMethod.Type.ToString());
                // The value is saved with ToString, with null as empty text, and read back through
                // token.Parse.
                tokenNode.InnerText = token.ConditionValue == null ? string.Empty : token.ConditionValue.ToString();
                root.AppendChild(tokenNode);
            }
            doc.AppendChild(root);
            return doc.OuterXml;
        }

        /// <summary>
        /// Заменяет фильтр сохраненным; условия полей, которых нет среди доступных, пропускаются.
        /// </summary>
        public void SetSerializeString(string ser)
        {
            // Clearing without an event keeps the notifications to the single one at the end.
            Clear(true);
            if (!string.IsNullOrWhiteSpace(ser))
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(ser);
                }
                catch (Exception e)
                {
                    // On malformed XML the error is reported, the filter stays cleared, and
                    // FilterChanged is still raised.
                    ErrorOccured?.Invoke(this, new StringEventArgs(e.Message));
                    InvokeFilterChanged();
                    return;
                }
                string quick = doc.DocumentElement.GetAttribute(ATR_QUICK);
                if (!string.IsNullOrEmpty(quick))
                {
                    string quickFieldName = doc.DocumentElement.GetAttribute(ATR_QUICK_FIELD_NAME);
                    // A saved quick field that is not available becomes null, so all quick fields
                    // are searched.
                    _quickField = string.IsNullOrEmpty(quickFieldName) ? null : FindAvailableField(quickFieldName);
                    _quickConditions = quick.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                }
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    if (node.Name != NODE_TOKEN) continue;
                    // Fields not among the available fields are skipped, which is why
                    // SetDataFields must come first.
                    DataField field = FindAvailableField(((XmlElement)node).GetAttribute(ATR_CHECK_FIELD_NAME));
                    if (field == null) continue;
                    // No null check is needed here, because SetDataFields admits only fields for
                    // which Create returns a token.
                    TokenBase token = TokenBase.Create(field);
                    // An unrecognised method name leaves SelectedMethod null, and the token is
                    // skipped.
                    token.SetSelectedMethod(((XmlElement)node).GetAttribute(ATR_METHOD));
                    if (token.SelectedMethod == null) continue;
                    if (!token.Parse(node.InnerText)) continue;
                    token.Builder = this;
                    // Restored tokens are appended directly, bypassing Add's replacement, so
                    // duplicates in the XML are kept and no event fires per token.
                    _tokens.Add(token);
                }
            }
            // One change event is raised, even for empty input.
            InvokeFilterChanged();
        }
        #endregion
    }
}
