/*
 * Table controller that, after its normal load, writes the values of child rows into their parent
 * rows as delimited text. It reads the field names from its configurable properties and leaves the
 * folding to WPUtils.SetChildValuesInlineParent.
 */
using System;
using GingerCore.Data;
using GingerCore;
using GingerCore.Config;

namespace DataServices
{
    [ConfigHidden(true)]
    [ConfigDisplayName("Таблица с командами WordPress")]
    [ConfigDescription("Специализированная таблица записывающя значения из дочерних строк в поле строки родителя как текст с разделителем")]
    public class TableControllerCommandsWP : TableControllerCommands
    {
        [Configurable]
        [PropertyDisplayName("Поля со значениями")]
        [PropertyDescription("Одно или несколько названий полей (разделитель запятая) для получения дочерних значений и записи всех в строку в родителя")]
        public string FieldsValues { get; set; }

        [Configurable]
        [PropertyDisplayName("Поле идентификатора")]
        [PropertyDescription("Название поля с уникальным идентификатором")]
        public string FieldID { get; set; }

        [Configurable]
        [PropertyDisplayName("Поле родителя")]
        [PropertyDescription("Название поля со ссылкой на идентификатор родителя. Строка с пустым значением считается родителем")]
        public string FieldParent { get; set; }

        [Configurable]
        [PropertyDisplayName("Разделитель")]
        [PropertyDescription("Разделитель для записи значений в строку")]
        public string Delimeter { get; set; }

        /// <summary>
        /// The fold runs even when base.LoadData reports false, and the base result is returned
        /// unchanged. FieldsValues is split on commas with empty entries dropped, so "title,,tags"
        /// gives ["title","tags"]. Spaces are not trimmed, so "a, b" yields the name " b".
        /// </summary>
        public override bool LoadData()
        {
            bool result = base.LoadData();
            string[] fields = FieldsValues.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
            WPUtils.SetChildValuesInlineParent(Table, FieldID, FieldParent, fields, Delimeter);
            return result;
        }
    }
}
