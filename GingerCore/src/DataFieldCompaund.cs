/*
 * Describes a field whose value is an integer key paired with display text held under another
 * name, DisplayFieldName, in the same row, value set or context. Display, prefix search and
 * sorting use that companion text when it is present. Otherwise they fall back to the raw value or
 * to the base DataField behaviour. Cloning detaches the copy from its field set. Jumping opens the
 * document given by CardID and passes it the current value.
 */
using System;
using System.Linq;
using System.Data;
using GingerCore.Config;

namespace GingerCore
{
    /// <summary>
    /// Поле возвращающее значение целочисленного типа полученное элементом управления выбора значения.
    /// Первое целочисленное значение является значением поля.
    /// Второе текстовое зачение берется из контекста выполнения под именем указанным в <see cref="DataFieldCompaund.DisplayFieldName"/>.
    /// Конфигурация для поля определяется объектом типа <see cref="ConfigDataField"/>
    /// <seealso cref="GingerAppManager.CreateDataField"/>
    /// </summary>
    [ConfigDisplayName("Составное целочисленное")]
    [ConfigDescription("Объединяет два значения из текущего контекста ключ число и отображаемое имя строка.")]
    public class DataFieldCompaund : DataField
    {
        protected override GingerValueType GetValueType()
        {
            return GingerValueType.gCompaund;
        }

        protected override bool GetIsCompaund()
        {
            // The field counts as compound only when DisplayFieldName has visible text, so a name
            // of spaces only gives false.
            if (String.IsNullOrWhiteSpace(DisplayFieldName))
                return false;
            return true;
        }

        protected override DataField GetClone()
        {
            // MemberwiseClone copies every field, so FieldSet is cleared to keep the copy from
            // staying attached to the original's set.
            DataFieldCompaund r = this.MemberwiseClone() as DataFieldCompaund;
            r.FieldSet = null;
            return r;
        }

        protected override DataFieldEditRule GetEditRule()
        {
            // Order matters: a key field always gets isIdent, even when Notion is set. For other
            // fields an empty Notion means direct entry and a filled one means selection from the
            // notion.
            if (this.IsKey)
                return DataFieldEditRule.isIdent;
            if (string.IsNullOrEmpty(Notion))
                return DataFieldEditRule.valueDirect;
            else
                return DataFieldEditRule.notionSelect;
        }

        protected override bool GetIsContextSender()
        {
            // Both the AppContextSender flag and a nonzero context entity ID are needed, so when
            // the final line is reached it always returns true.
            if (AppContextSender == false)
                return false;
            if (this.GetContextEntityID() == 0)
                return false;
            return AppContextSender;
        }


        protected override bool GetIsFinderInList()
        {
            return true;
        }

        public DataFieldCompaund()
            : base()
        { }

        [Configurable]
        public CompaundSelectType SelectType { get; set; }
        /// <summary>
        /// Имя поля с отображаемым значением.
        /// </summary>
        [Configurable]
        public string DisplayFieldName { get; set; }
        /// <summary>
        /// Документ
        /// </summary>
        [Configurable(typeof(ConfigDocument)), ConfigDisposable(0), ConfigOptional(), PropertyDescription("Детальный документ")]
        public int CardID { get; set; }

        [Configurable(), PropertyDisplayName("Контекст приложения"), PropertyDescription("Данные этого поля обновляют текущий контекст приложения")]
        public bool AppContextSender { get; set; }
        /// <summary>
        /// Получить простое поле данных для указанной дескриптором разновидности составного поля.
        /// Простые значения - gInteger, gString, gEntity, gNote
        /// Составные значения - gComplex, gCompaund
        /// Таблица значений - gTable
        /// </summary>
        /// <returns></returns>
        public DataField ToSimpleDataField()
        {
            // Creates a new plain field of the Ginger type mapped from DataType and loads this
            // field's Config into it. The result carries the same configuration without the
            // compound type.
            DataField r = GingerAppManager.CreateDataField(ConfigurationManager.GetGingerTypeOfType(DataType));
            r.RetrieveConfigField(this.Config);
            return r;
        }
        /// <summary>
        /// Получение отображаемого значения
        /// </summary>
        /// <param name="row">Строка таблицы</param>
        /// <param name="value">Значение искомого поля</param>
        /// <returns></returns>
        public string GetCompaundDisplayValue(DataRow row, object value)
        {
            // IndexOf gives -1 when the table has no column with the display name. In that case
            // the value's own text is shown, and null or DBNull shows as an empty string.
            if (row.Table.Columns.IndexOf(this.DisplayFieldName) < 0)
            {
                if (ValueUtils.IsNullOrDBNull(value))
                    return String.Empty;
                return value.ToString();
            }
            return row[this.DisplayFieldName].ToString();
        }

        public string GetCompaundDisplayValue(ValueControllerSet vs, object value)
        {
            // Same rule as the row overload: a value-set entry under DisplayFieldName wins, and
            // its DisplayValue is used instead of the raw value.
            if (vs.Contains(this.DisplayFieldName))
            {
                return vs[this.DisplayFieldName].DisplayValue;
            }
            if (ValueUtils.IsNullOrDBNull(value))
                return String.Empty;
            return value.ToString();
        }

        public override CompaundSelectType GetCompaundSelectorType()
        {
            return SelectType;
        }

        public override object GetDefaultValue(GingerAppManager appManager)
        {
            // The default always has key 0 and placeholder text. Its third part is FieldName when
            // Notion is empty and Notion otherwise.
            if (String.IsNullOrEmpty(Notion))
                return new CompaundItem(0, "<..>", FieldName);
            else
                return new CompaundItem(0, "<...>", Notion);
        }

        protected override bool GetCanJump()
        {
            // Jumping is offered only for a positive CardID; the default of 0 means no detail
            // document.
            return this.CardID > 0;
        }

        public override bool ExecuteJump(GingerAppManager appManager, object val, IGingerValuesContext context)
        {
            // The document must exist in the configuration. The field value is handed to
            // OpenDocument unchanged.
            if (appManager.ConfigManager.Documents.Exists(CardID))
            {
                appManager.OpenDocument(CardID, val);
                return true;
            }
            return false;
        }

        public override string GetDisplayValueFromContext(IGingerValuesContext context)
        {
            if (context == null)
                return String.Empty;
            // A null context yields an empty string. An entry under DisplayFieldName takes
            // priority over the base lookup.
            if (context.Contains(DisplayFieldName))
                return context[DisplayFieldName].ToString();
            return base.GetDisplayValueFromContext(context);
        }

        public override string GetDisplayValueFromRow(DataRow row)
        {
            int ind = row.Table.Columns.IndexOf(DisplayFieldName);
            if (ind < 0)
                return base.GetDisplayValueFromRow(row);
            return row[ind].ToString();
        }

        public override int FindInList(IGingerDataObjectsCollection collection, string pattern, int startIndex = 0)
        {
            // Scans from startIndex and skips entries whose display text is blank. It returns the
            // first text that starts with the pattern, ignoring case in the current culture, so
            // "ab" matches "Abc". It returns -1 when nothing matches or when startIndex is at or
            // past Count.
            for (int i = startIndex; i < collection.Count; i++)
            {
                string txt = GetDisplayValueFromContext(collection.GetContext(i));
                if (string.IsNullOrWhiteSpace(txt))
                    continue;
                if (txt.StartsWith(pattern, StringComparison.CurrentCultureIgnoreCase))
                    return i;
            }
            return -1;
        }

        public override int Compare(DataRow x, DataRow y)
        {
            // The base comparison is used unless both rows' tables contain the display column.
            // Otherwise the display texts are compared as strings, so "10" sorts before "9".
            if (string.IsNullOrEmpty(DisplayFieldName) || x.Table.Columns.IndexOf(DisplayFieldName) < 0 || y.Table.Columns.IndexOf(DisplayFieldName) < 0)
                return base.Compare(x, y);
            return ValueUtils.ValueToString(x[DisplayFieldName]).CompareTo(ValueUtils.ValueToString(y[DisplayFieldName]));
        }
    }
}
