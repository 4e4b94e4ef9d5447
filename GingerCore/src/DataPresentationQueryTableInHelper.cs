using System;
using System.Collections.Generic;
using System.Data;
using GingerCore.Config;
using GingerCore.Data;

namespace GingerCore
{
    /// <summary>
    /// Выполняет получение данных для подсказки при исполнении экранной формы.
    /// </summary>
    [ConfigDisplayName("Запрос к БД в подсказке")]
    public class DataPresentationQueryTableInHelper : DataPresentationQueryTable
    {
        /// <summary>
        /// Устанавливает контекст для выполнения селекта без загрузки данных
        /// </summary>
        /// <param name="context">Контекст</param>
        public override void SetSelectContext(IGingerValuesContext context)
        {
            _table.Rows.Clear();
            _table.AcceptChanges();
            RaiseListChanged();
            _selectContext.Join(context, true);
        }

        /// <summary>
        /// Перезагружает данные из источника.
        /// </summary>
        /// <param name="parametersContext">Контекст с параметрами</param>
        public override void ReloadSource(GingerContext parametersContext = null)
        {
            if (parametersContext != null)
            {
                SetSelectContext(parametersContext);
            }
            LoadData();
        }

        /// <summary>
        /// Запрашивает данные из источника для заполнения таблицы.
        /// </summary>
        /// <returns>ДА/НЕТ</returns>
        public override bool LoadData()
        {
            if (_table.Rows.Count > 0)
            {
                _table.Rows.Clear();
                _table.AcceptChanges();
            }
            IDataReader dr = AppManager.ExecuteReader(SelectCommandID, GetSelectContext());
            if (dr == null)
            {
                return false;
            }
            try
            {
            DataLoaded = true;
            Dictionary<DataField, int> reals = new Dictionary<DataField, int>();
            List<DataField> virts = new List<DataField>();
            List<DataField> load_virts = new List<DataField>();
            foreach (DataField field in DataFields)
            {
                if (field.IsVirtual)
                {
                    virts.Add(field);
                    if (_table.Columns.IndexOf(field.FieldName) < 0)
                    {
                        // Виртуальное поле без колонки - значение не вычисляется.
                        load_virts.Add(field);
                    }
                    continue;
                }
                try
                {
                    int dri = dr.GetOrdinal(field.FieldName);
                    if (dri >= 0)
                    {
                        reals.Add(field, dri);
                    }
                }
                catch (System.IndexOutOfRangeException)
                {
                    // Запрос не вернул поле
                }
            }
            while (dr.Read())
            {
                DataRow row = _table.NewRow();
                foreach (DataField field in reals.Keys)
                {
                    row[field.FieldName] = dr.GetValue(reals[field]);
                }
                _table.Rows.Add(row);
                foreach (DataField field in virts)
                {
                    // Вычисление для полей, у которых есть свои колонки в таблице.
                    if (load_virts.Contains(field) == false)
                    {
                        // Контекст вычисления - вся строка.
                        row[field.FieldName] = field.GetValue(row);
                    }
                }
            }
            }
            finally
            {
                dr.Dispose();
            }
            _table.AcceptChanges();
            ResetList();
            return DataLoaded;
        }
    }
}
