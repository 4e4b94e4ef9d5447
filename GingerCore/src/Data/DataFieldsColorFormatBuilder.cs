/*
 * Keeps, for each formatting field, an ordered list of condition-based colour formatters, and
 * saves or restores them as an XML string. The constructor calls SetDataFields, which splits the
 * field set into fields that may be coloured and fields that may serve as conditions.
 * SetSerializeString resolves stored names only against these two lists, so it must run after
 * them. Add and Remove edit the per-field lists and raise ColorFormatterChanged, while parsing or
 * validation problems are reported through ErrorOccured instead of exceptions. Check walks a
 * field's list in order and returns the colours of the first formatter whose token accepts the
 * checked value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

namespace GingerCore.Data
{
    public class DataFieldsColorFormatBuilder
    {
        #region Fields
        
        /// <summary>
        /// Keyed by the field being coloured; list order is evaluation order in Check, so the first
        /// matching formatter for a field wins.
        /// </summary>
        Dictionary<DataField, List<TokenColorFormatter>> _dictColorFormatters = new Dictionary<DataField, List<TokenColorFormatter>>();

        /// <summary>
        /// Filled only by SetDataFields; the same field can sit in both lists.
        /// </summary>
        List<DataField> _availableFormatingFields = new List<DataField>();
        List<DataField> _availableCheckerFields = new List<DataField>();
        
        /// <summary>
        /// Element names of the saved XML; SetSerializeString compares child names with the literal
        /// "Field", which matches NODE_FIELD.
        /// </summary>
        static string NODE_FIELD = "Field";
        static string NODE_TOKEN = "Token";

        /// <summary>
        /// Attribute names of each Token element; GetSerializeString and SetSerializeString must
        /// use the same names for saved strings to load again.
        /// </summary>
        const string ATR_FORMAT_FIELD_NAME = "FormattingFieldName";
        const string ATR_CHECK_FIELD_NAME = "CheckingField";
        const string ATR_METHOD = "Method";
        const string ATR_FORE_COLOR = "ForeColor";
        const string ATR_BACK_COLOR = "BackColor";
        const string ATR_FORE_DEFAULT = "ForeDefault";
        const string ATR_BACK_DEFAULT = "BackDefault";
        const string ATR_FONT_STYLE = "FontStyle";
        #endregion

        #region Help_functions
        /// <summary>
        /// Linear search by name, case-insensitive under the current culture; returns the first
        /// match, or null, which makes SetSerializeString skip the stored entry.
        /// </summary>
        private DataField FindAvailableFormatingField(string fieldName)
        {
            foreach (var item in _availableFormatingFields)
            {
                if (item.FieldName.Equals(fieldName, StringComparison.CurrentCultureIgnoreCase)) 
                    return item;
            }
            return null;
        }

        private DataField FindAvailableCheckerField(string fieldName)
        {
            foreach (var item in _availableCheckerFields)
            {
                if (item.FieldName.Equals(fieldName, StringComparison.CurrentCultureIgnoreCase))
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds a formatter from saved values and returns null when the check field has no
        /// token type, the method name is unknown for it, or the condition text fails to parse. The
        /// default flags pick the constructor: both default gives a style-only formatter (a plain
        /// one for normal style), default back only gives a fore-colour formatter, and neither
        /// default gives both colours. The remaining combination, default fore with a custom back
        /// colour, also returns null, so such an entry is dropped on load.
        /// </summary>
        private TokenColorFormatter CreateFormatter(
            DataField checkField, 
            string methodName, 
            string checkValue, 
            int foreColor, 
            int backColor, 
            bool defaultFore, 
            bool defaultBack,
            StyleFont style)
        {
            var token = TokenBase.Create(checkField);
            if (token == null) return null;
            token.SetSelectedMethod(methodName);
            if (token.SelectedMethod == null) return null;
            if (!token.Parse(checkValue)) return null;

            if (defaultFore && defaultBack)
            {
                if (style == StyleFont.normal)
                {
                    return new TokenColorFormatter(token);
                }
                else
                {
                    return new TokenColorFormatter(token, style);
                }
            }
            else if (defaultBack)
            {
                return new TokenColorFormatter(token, foreColor, style);
            }
            else if (!defaultFore && !defaultBack)
            {
                return new TokenColorFormatter(token, foreColor, backColor, style);
            }
            return null;
        }
        #endregion

        #region Events

        /// <summary>
        /// Raised after each change to the formatter lists, including each single formatter added
        /// while loading from XML.
        /// </summary>
        public event EventHandler ColorFormatterChanged;
        /// <summary>
        /// Carries a message text; the builder reports failures here and returns rather than
        /// throwing.
        /// </summary>
        public event EventHandler<StringEventArgs> ErrorOccured;

        #endregion

        #region Methods
        public DataFieldsColorFormatBuilder(DataFieldSet dfs)
        {
            SetDataFields(dfs);
        }

        /// <summary>
        /// Drops all formatters but keeps the available field lists, so new formatters can still be
        /// added.
        /// </summary>
        public void Clear()
        {

            _dictColorFormatters.Clear();
        }

        public bool Contains(DataField df)
        {
            return _dictColorFormatters.ContainsKey(df);
        }

        public DataField[] GetAvailableFormatingFields()
        {
            return _availableFormatingFields.ToArray();
        }

        public DataField[] GetAvailableCheckerFields()
        {
            return _availableCheckerFields.ToArray();
        }

        /// <summary>
        /// When the field already has formatters and allwaysNew is false, the first one whose token
        /// is Similar to the new one is replaced at the same index, keeping its place in evaluation
        /// order; otherwise the formatter is appended. Either way ColorFormatterChanged fires
        /// exactly once.
        /// </summary>
        public void Add(DataField formatingField, TokenColorFormatter colorFormatter, bool allwaysNew = false)
        {
            if (_dictColorFormatters.ContainsKey(formatingField))
            {
                var formatters = _dictColorFormatters[formatingField];

                if (!allwaysNew)
                {
                    for (int i = 0; i < formatters.Count; i++)
                    {
                        if (formatters[i].Token.Similar(colorFormatter.Token))
                        {
                            formatters[i] = colorFormatter;
                            ColorFormatterChanged?.Invoke(this, new EventArgs());
                            return;
                        }
                    }
                }

                formatters.Add(colorFormatter);
            }
            else
            {
                var formatters = new List<TokenColorFormatter>();
                formatters.Add(colorFormatter);
                _dictColorFormatters.Add(formatingField, formatters);
            }
            ColorFormatterChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Builds a token for checkerField from the method type and condition text, then adds it
        /// through the overload above with replacement of a similar token allowed. An unsupported
        /// method or an unparseable value raises ErrorOccured and adds nothing.
        /// </summary>
        public void Add(
            DataField formatingField, 
            DataField checkerField, 
            FilteringMethodType methodType, 
            string checkValue, 
            ColorsValue colors, 
            bool defaultBack)
        {
            
            var token = TokenBase.Create(checkerField);
            token.SetSelectedMethod(methodType);
            if (token.SelectedMethod == null)
            {
                ErrorOccured?.Invoke(this, new StringEventArgs(string.Format("Метод '{0}' не поддерживается для поля '{1}'", methodType, checkerField.FieldName)));
                return;
            }
            if (!token.Parse(checkValue))
            {
                ErrorOccured?.Invoke(this, new StringEventArgs("Значение условия недопустимо"));
                return;
            }
            // With defaultBack only the fore colour is passed, so Check keeps the background given
            // by the caller's default colours.
            if (defaultBack)
            {
                Add(
                    formatingField, 
                    new TokenColorFormatter(
                        token, 
                        colors.ForeColorValue),
                    false);
            }
            else
            {
                Add(
                    formatingField,
                    new TokenColorFormatter(
                        token,
                        colors.ForeColorValue,
                        colors.BackColorValue),
                    false);
            }
        }

        /// <summary>
        /// Matches by Equals, removes the formatter and deletes a field entry whose list becomes
        /// empty; the event fires only if a formatter was removed.
        /// </summary>
        public void Remove(TokenColorFormatter colorFormatter)
        {
            bool isRemoved = false;
            foreach (var item in _dictColorFormatters.Keys)
            {
                for (int i = 0; i < _dictColorFormatters[item].Count; i++)
                {
                    if (_dictColorFormatters[item][i].Equals(colorFormatter))
                    {
                        _dictColorFormatters[item].Remove(colorFormatter);
                        isRemoved = true;
                        break;
                    }
                }
                if (_dictColorFormatters[item].Count == 0)
                {
                    _dictColorFormatters.Remove(item);
                    break;
                }
            }
            if (isRemoved)
            {
                ColorFormatterChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Drops every formatter of the field; the event fires only when the field had an entry.
        /// </summary>
        public void Remove(DataField formattingField)
        {
            if (_dictColorFormatters.ContainsKey(formattingField))
            {
                _dictColorFormatters[formattingField].Clear();
                _dictColorFormatters.Remove(formattingField);
                ColorFormatterChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Produces a string shaped like &lt;UserColorFormat&gt;&lt;Field
        /// FormattingFieldName="A"&gt;&lt;Token CheckingField="B" Method="..." ForeColor="..."
        /// ...&gt;condition&lt;/Token&gt;&lt;/Field&gt;&lt;/UserColorFormat&gt;. Fields with an
        /// empty list are not written, and formatters whose token has no selected method are left
        /// out.
        /// </summary>
        public string GetSerializeString()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("UserColorFormat");

            foreach (var field in _dictColorFormatters.Keys)
            {
                if (_dictColorFormatters[field].Count > 0)
                {
                    XmlNode fieldNode = doc.CreateNode(XmlNodeType.Element, NODE_FIELD, string.Empty);
                    XmlAttribute atrFormatField = doc.CreateAttribute(ATR_FORMAT_FIELD_NAME);
                    atrFormatField.Value = field.FieldName;
                    fieldNode.Attributes.Append(atrFormatField);

                    for (int i = 0; i < _dictColorFormatters[field].Count; i++)
                    {
                        var cformatter = _dictColorFormatters[field][i];
                        if (cformatter.Token.SelectedMethod != null)
                        {
                            // A null condition value is written as empty inner text.
                            string token = cformatter.Token.ConditionValue == null ? string.Empty : cformatter.Token.ConditionValue.ToString();

                            XmlNode tokenNode = doc.CreateNode(XmlNodeType.Element, NODE_TOKEN, string.Empty);

                            XmlAttribute atrCheckField = doc.CreateAttribute(ATR_CHECK_FIELD_NAME);
                            atrCheckField.Value = cformatter.Token.Field.FieldName;
                            tokenNode.Attributes.Append(atrCheckField);

                            XmlAttribute atrMethod = doc.CreateAttribute(ATR_METHOD);
                            // The method is saved by its type name; on load CreateFormatter passes
                            // this string back to SetSelectedMethod.
                            atrMethod.Value = cformatter.Token.SelectedMethod.Type.ToString();
                            tokenNode.Attributes.Append(atrMethod);

                            XmlAttribute atrForeColor = doc.CreateAttribute(ATR_FORE_COLOR);
                            atrForeColor.Value = cformatter.Colors.ForeColorValue.ToString();
                            tokenNode.Attributes.Append(atrForeColor);

                            XmlAttribute atrBackColor = doc.CreateAttribute(ATR_BACK_COLOR);
                            atrBackColor.Value = cformatter.Colors.BackColorValue.ToString();
                            tokenNode.Attributes.Append(atrBackColor);

                            XmlAttribute atrForeDefault = doc.CreateAttribute(ATR_FORE_DEFAULT);
                            atrForeDefault.Value = cformatter.ForeDefault.ToString();
                            tokenNode.Attributes.Append(atrForeDefault);

                            XmlAttribute atrBackDefault = doc.CreateAttribute(ATR_BACK_DEFAULT);
                            atrBackDefault.Value = cformatter.BackDefault.ToString();
                            tokenNode.Attributes.Append(atrBackDefault);

                            XmlAttribute atrFontStyle = doc.CreateAttribute(ATR_FONT_STYLE);
                            atrFontStyle.Value = cformatter.Colors.Style.ToString();
                            tokenNode.Attributes.Append(atrFontStyle);

                            tokenNode.InnerText = token;

                            fieldNode.AppendChild(tokenNode);
                        }
                    }

                    root.AppendChild(fieldNode);
                }
            }


            doc.AppendChild(root);
            return doc.OuterXml;
        }

        /// <summary>
        /// Replaces the whole formatter set with the content of the string. Existing formatters are
        /// cleared first, so null or whitespace input leaves the builder empty, and malformed XML
        /// raises ErrorOccured and also leaves it empty.
        /// </summary>
        public void SetSerializeString(string value)
        {
            _dictColorFormatters.Clear();


            if (string.IsNullOrWhiteSpace(value)) return;

            XmlDocument doc = new XmlDocument();

            try
            {
                doc.LoadXml(value);
            }
            catch (Exception e)
            {

                ErrorOccured?.Invoke(this, new StringEventArgs(e.Message));
                return;
            }

            // Only Field elements whose FormattingFieldName resolves to an available formatting
            // field are read; others are skipped silently, as are tokens whose check field is not
            // available.
            foreach (XmlNode child in doc.DocumentElement.ChildNodes)
            {
                if (child.Name != "Field") continue;
                var formatingFieldName = child.Attributes.GetNamedItem(ATR_FORMAT_FIELD_NAME).Value;
                var formatingField = FindAvailableFormatingField(formatingFieldName);
                if (formatingField == null) continue;
                
                foreach (XmlNode token in child.ChildNodes)
                {
                    var tokenFieldName = token.Attributes.GetNamedItem(ATR_CHECK_FIELD_NAME).Value;
                    var tokenField = FindAvailableCheckerField(tokenFieldName);
                    if (tokenField == null) continue;
                    
                    string method = token.Attributes.GetNamedItem(ATR_METHOD).Value;

                    // Defaults used when an attribute value does not parse: colours 0, both
                    // default flags true and normal style, which makes CreateFormatter build a
                    // plain formatter for the token.
                    int foreColor = 0;
                    int backColor = 0;
                    bool foreDefault = true;
                    bool backDefault = true;
                    StyleFont style = StyleFont.normal;
                    int parsedColor;
                    if (Int32.TryParse(token.Attributes.GetNamedItem(ATR_FORE_COLOR).Value, out parsedColor))
                    {
                        foreColor = parsedColor;
                    }

                    if (Int32.TryParse(token.Attributes.GetNamedItem(ATR_BACK_COLOR).Value, out parsedColor))
                    {
                        backColor = parsedColor;
                    }

                    bool parsedForeDefault;
                    if (Boolean.TryParse(token.Attributes.GetNamedItem(ATR_FORE_DEFAULT).Value, out parsedForeDefault))
                    {
                        foreDefault = parsedForeDefault;
                    }

                    bool parsedBackDefault;
                    if (Boolean.TryParse(token.Attributes.GetNamedItem(ATR_BACK_DEFAULT).Value, out parsedBackDefault))
                    {
                        backDefault = parsedBackDefault;
                    }

                    // FontStyle may be absent; a missing or unparseable value leaves normal style.
                    var tokenStyle = token.Attributes.GetNamedItem(ATR_FONT_STYLE);

                    if (tokenStyle != null)
                    {
                        if (Enum.TryParse(tokenStyle.Value, out StyleFont st))
                        {
                            style = st;
                        }
                    }

                    TokenColorFormatter tokenFormatter = CreateFormatter(
                        tokenField,
                        method,
                        token.InnerText,
                        foreColor,
                        backColor,
                        foreDefault,
                        backDefault,
                        style);

                    if (tokenFormatter != null)
                    {
                        // allwaysNew is true, so every stored token is appended in file order even
                        // when two are Similar, which keeps the saved evaluation order.
                        Add(formatingField, tokenFormatter, true);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds both available lists from the field set, and action fields are never included.
        /// A field goes to the formatting list unless LockColorFormatting is set, and to the
        /// checker list only if it is a comparer and LockColorFormattingCondition is not set.
        /// Existing formatters are left as they are.
        /// </summary>
        public void SetDataFields(DataFieldSet dfs)
        {
            _availableFormatingFields.Clear();
            _availableCheckerFields.Clear();
            for (int i = 0; i < dfs.Count; i++)
            {
                if (dfs[i].IsAction == true)
                    continue; // skip actions
                if (!dfs[i].LockColorFormatting)
                {
                   _availableFormatingFields.Add(dfs[i]);
                }

                if (!dfs[i].LockColorFormattingCondition && dfs[i].IsComparer)
                {
                    _availableCheckerFields.Add(dfs[i]);
                }
            }
        }

        /// <summary>
        /// Returns false with formatingColors equal to defaultColors when the field has no
        /// formatters or none matches. On the first match it builds new colours: fore and back each
        /// come from the formatter unless its default flag is set, in which case they are copied
        /// from defaultColors, and style falls back to normal. For example, a formatter with a
        /// custom fore colour and default back yields its own fore colour over the default
        /// background.
        /// </summary>
        public bool Check(DataField formattingField, DataRow row, ColorsValue defaultColors, out ColorsValue formatingColors)
        {
            formatingColors = defaultColors;
            if (!_dictColorFormatters.ContainsKey(formattingField)) return false;

            for (int i = 0; i < _dictColorFormatters[formattingField].Count; i++)
            {
                var formatter = _dictColorFormatters[formattingField][i];
                TokenBase token = formatter.Token;
                
                // The tested value is read from the row through the token's own check field, not
                // the formatting field, so a cell can be coloured by another column's value.
                if (token.CheckValue(token.Field.GetValue(row)))
                {
                    formatingColors = new ColorsValue();
                    if (!formatter.ForeDefault)
                    {
                        formatingColors.ForeColorValue = formatter.Colors.ForeColorValue;
                    }
                    else
                    {
                        formatingColors.ForeColorValue = defaultColors.ForeColorValue;
                    }


                    if (!formatter.BackDefault)
                    {
                        formatingColors.BackColorValue = formatter.Colors.BackColorValue;
                    }
                    else
                    {
                        formatingColors.BackColorValue = defaultColors.BackColorValue;
                    }

                    if (!formatter.FontStyleDefault)
                    {
                        formatingColors.Style = formatter.Colors.Style;
                    }
                    else
                    {
                        formatingColors.Style = StyleFont.normal;
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same first-match rule as the DataRow overload, with the value taken from data through
        /// the token's field. Here the new ColorsValue receives only the parts the formatter
        /// overrides; parts with default flags are not copied from defaultColors.
        /// </summary>
        public bool Check(DataField formattingField, IGingerData data, ColorsValue defaultColors, out ColorsValue formatingColors)
        {
            formatingColors = defaultColors;
            if (!_dictColorFormatters.ContainsKey(formattingField)) return false;

            for (int i = 0; i < _dictColorFormatters[formattingField].Count; i++)
            {
                var formatter = _dictColorFormatters[formattingField][i];
                TokenBase token = formatter.Token;

                if (token.CheckValue(data.GetValue(token.Field)))
                {
                    formatingColors = new ColorsValue();
                    if (!formatter.ForeDefault)
                    {
                        formatingColors.ForeColorValue = formatter.Colors.ForeColorValue;
                    }
                    
                    if (!formatter.BackDefault)
                    {
                        formatingColors.BackColorValue = formatter.Colors.BackColorValue;
                    }

                    if (!formatter.FontStyleDefault)
                    {
                        formatingColors.Style = formatter.Colors.Style;
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns copies, so callers cannot change the internal lists through them; an unknown
        /// field yields an empty array.
        /// </summary>
        public DataField[] GetKeyFields()
        {
            return _dictColorFormatters.Keys.ToArray();
        }

        public TokenColorFormatter[] GetFormatters(DataField df)
        {
            if (_dictColorFormatters.ContainsKey(df))
            {
                return _dictColorFormatters[df].ToArray();
            }
            return new TokenColorFormatter[0];
        }
        #endregion

    }


}
