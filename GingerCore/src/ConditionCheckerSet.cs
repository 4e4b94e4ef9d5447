/*
 * Stores the condition checkers used to highlight data rows, in two places: a case-insensitive map
 * from a data property name to the checkers filed under it, and a flat list kept in order of
 * addition. AddCondition writes to both stores. RemoveCondition takes a checker out of both and
 * drops any map key whose list becomes empty. The two Check overloads look up the checkers filed
 * under a property and return the first one whose condition value resets and whose test passes.
 * The flat list drives Count, the indexer and XML serialization, and SetSerializeString rebuilds
 * both stores through AddCondition.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace GingerCore
{
    /// <summary>
    /// Класс для хранения набора условий
    /// </summary>
    public class ConditionCheckerSet
    {
        /// <summary>
        /// словарь: ключ - имя условного поля, значения - списки обработчиков каждый из которых определяет свой знак и набор фоновых и цветов текста для выделения строки в DataGrid
        /// </summary>
        private Dictionary<string, List<ConditionChecker>> _dict = new Dictionary<string, List<ConditionChecker>>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Every AddCondition call appends here, so adding the same checker twice puts it in the
        /// list twice, and serialization writes it twice.
        /// </summary>
        private List<ConditionChecker> _lst = new List<ConditionChecker>();

        /// <summary>
        /// Добавляет условие
        /// </summary>
        /// <param name="dataProperty"></param>
        /// <param name="checker"></param>
        public void AddCondition(string dataProperty, ConditionChecker checker)
        {
            // The checker records the name it is filed under. SetSerializeString later reads this
            // name back to file a restored checker again. A checker added a second time under a
            // different name keeps its entry in the first list but remembers only the later name.
            checker.DataPropertyName = dataProperty;

            // The display name falls back to the property name only when it is null or empty, so a
            // display name set earlier is kept.
            if (String.IsNullOrEmpty(checker.DataPropertyDisplayName))
                checker.DataPropertyDisplayName = dataProperty;

            // The map compares keys ignoring case in the current culture, so "Amount" and "amount"
            // share one list. The first checker added under a name creates that list.
            if (_dict.ContainsKey(dataProperty))
                _dict[dataProperty].Add(checker);
            else
            {
                List<ConditionChecker> lst = new List<ConditionChecker>();
                lst.Add(checker);
                _dict.Add(dataProperty, lst);
            }
            _lst.Add(checker);
        }

        /// <summary>
        /// Builds a checker by reflection from a type name. Type.GetType resolves a name that is
        /// not assembly-qualified only against the calling assembly and mscorlib. The call silently
        /// adds nothing when the type is not found or the new instance is not a ConditionChecker.
        /// The colors are passed on as plain int values.
        /// </summary>
        public void AddCondition(string dataProperty, string conditionCheckerType, string conditionTemplate, int backColor, int foreColor)
        {
            Type type = Type.GetType(conditionCheckerType);
            if (type == null) return;
            ConditionChecker checker = type.GetConstructor(new Type[] { }).Invoke(null) as ConditionChecker;
            if (checker == null) return;
            checker.ConditionTemplate = conditionTemplate;
            checker.ForeColorValue = foreColor;
            checker.BackColorValue = backColor;
            AddCondition(dataProperty, checker);
        }

        /// <summary>
        /// Удаляет условие
        /// </summary>
        /// <param name="checker"></param>
        public void RemoveCondition(ConditionChecker checker)
        {
            // Emptied keys are gathered first and removed afterwards, because removing a key from
            // a Dictionary while its Keys are being enumerated throws InvalidOperationException.
            List<string> removals = new List<string>();

            foreach (string name in _dict.Keys)
            {
                if (_dict[name].Contains(checker))
                    _dict[name].Remove(checker);
                if (_dict[name].Count == 0)
                    removals.Add(name);
            }
            foreach (string s in removals)
                _dict.Remove(s);
            // List.Remove drops only the first occurrence, so a checker that was added twice still
            // has one entry left in the list.
            if (_lst.IndexOf(checker) >= 0)
                _lst.Remove(checker);
        }

        /// <summary>
        /// Проверяет данные на соответствие условию и определяет требуемые цвета для отображения
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dataPropertyName"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool Check(IGingerValuesContext context, string dataPropertyName, out ConditionChecker result)
        {
            // Checkers are tried in the order they were registered, and the first one that passes
            // wins. If no checkers are filed under the property, the method returns false and
            // result stays null.
            result = null;
            if (!_dict.ContainsKey(dataPropertyName)) return false;
            foreach (ConditionChecker checker in _dict[dataPropertyName])
            {
                // If a checker's value property is missing from the context, the whole search ends
                // with false, even when later checkers could still match.
                if (!context.Contains(checker.CheckValueDataProperty)) 
                    return false;

                // A checker that needs context gets a GingerContext built from the same values;
                // otherwise it gets null. When ResetConditionValue returns false, only this
                // checker is skipped.
                if (checker.ContextRequied)
                {
                    if (!checker.ResetConditionValue(new GingerContext(context))) continue;
                }
                else
                {
                    if (!checker.ResetConditionValue(null)) continue;
                }

                // The tested value comes from the checker's own CheckValueDataProperty, not from
                // dataPropertyName. For example, checkers filed under "Status" can test the
                // "Amount" value.
                if (checker.Check(context[checker.CheckValueDataProperty]))
                {
                    result = checker;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Проверяет данные на соответствие условию и определяет требуемые цвета для отображения
        /// </summary>
        /// <param name="row"></param>
        /// <param name="dataPropertyName"></param>
        /// <returns></returns>
        public bool Check(DataRow row, string dataPropertyName, out ConditionChecker result)
        {
            // The DataRow overload follows the same steps. A missing value source is detected by a
            // column index below zero in the row's table.
            result = null;
            if (!_dict.ContainsKey(dataPropertyName)) return false;
            foreach (ConditionChecker checker in _dict[dataPropertyName])
            {
                if (row.Table.Columns.IndexOf(checker.CheckValueDataProperty) < 0)
                    return false;

                if (checker.ContextRequied)
                {
                    if (!checker.ResetConditionValue(new GingerContext(row))) continue;
                }
                else
                {
                    if (!checker.ResetConditionValue(null)) continue;
                }

                if (checker.Check(row[checker.CheckValueDataProperty]))
                {
                    result = checker;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts entries in the flat list, so a checker added twice counts twice.
        /// </summary>
        public int Count { get { return _lst.Count; } }

        public ConditionChecker this[int index] { get { return _lst[index]; } }

        #region IXmlSerializer members
        /// <summary>
        /// Produces a "Conditions" root with one "Checker" element for each list entry. Each
        /// element holds the assembly-qualified type name, which lets Type.GetType find the type in
        /// any loaded assembly on reload, followed by the properties marked with
        /// PropertySerializableAttribute.
        /// </summary>
        public string GetSerializeString()
        {
            System.Xml.XmlDocument doc = new XmlDocument();
            XmlElement dataNode = doc.CreateElement("Conditions");
            doc.AppendChild(dataNode);

            
            for (int i = 0; i < _lst.Count; i++)
            {
                XmlElement innerNode = doc.CreateElement("Checker");
                ConditionChecker cc = _lst[i];

                XmlElement node;
                //checker type
                node = doc.CreateElement("CheckerType");
                node.InnerText  = cc.GetType().AssemblyQualifiedName;
                innerNode.AppendChild(node);

                //checker properties
                ReflectionUtils.FillXMLNodeChildProperties(innerNode, cc, typeof(PropertySerializableAttribute));
                
                dataNode.AppendChild(innerNode);
            }

            return doc.OuterXml;
        }

        public void SetSerializeString(string text)
        {
            // Both stores are cleared before parsing, so a null, empty or malformed string leaves
            // the set empty. An XML load failure is swallowed.
            _dict.Clear();
            _lst.Clear();
            if (String.IsNullOrEmpty(text)) return;

            XmlDocument xd = new XmlDocument();
            try
            {
                xd.LoadXml(text);
            }
            catch
            {
                return;
            }
            // GetElementsByTagName matches "Checker" elements at any depth, not only direct
            // children of the root.
            XmlNodeList xmlNodeList = xd.GetElementsByTagName("Checker");

            for (int i = 0; i < xmlNodeList.Count; i++)
            {
                //check one checker
                XmlNode node = xmlNodeList[i];
                
                Type checkerType = null;
                // Only the first direct child named "CheckerType" is read. A Checker element
                // without one, or with a type that does not resolve, is skipped.
                for (int j = 0; j < node.ChildNodes.Count; j++)
                {
                    if (node.ChildNodes[j].Name.Equals("CheckerType"))
                    {
                        checkerType = Type.GetType(node.ChildNodes[j].InnerText);
                        break;
                    }
                }
                if (checkerType != null)
                {
                    ConditionChecker cc = checkerType.GetConstructor(new Type[] { }).Invoke(null) as ConditionChecker;
                    ReflectionUtils.SetPropertiesFromXML(cc, node, typeof(PropertySerializableAttribute));
                    // The restored checker is filed under whatever DataPropertyName the property
                    // restore left on it.
                    AddCondition(cc.DataPropertyName, cc);
                }
            }
        }
        #endregion

        /// <summary>
        /// True as soon as any property has at least one checker.
        /// </summary>
        public bool Enabled { get { return _dict.Count > 0; } }

        public bool ContainsCheckData(string dataProperty) { return _dict.ContainsKey(dataProperty); }

        /// <summary>
        /// Looks the field up by its FieldName, with the same case-insensitive matching as the
        /// string overload.
        /// </summary>
        public bool ContainsCheckData(DataField df) { return _dict.ContainsKey(df.FieldName); }
    }
}
