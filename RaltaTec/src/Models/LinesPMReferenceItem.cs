using System;
using System.Collections;
using GingerCore;

namespace RaltaTec.Models
{
    /// <summary>
    /// Элемент справочника линий ZenlaTo
    /// Применяется для заполнения комбо бокса в области регистрации слов
    /// </summary>
    public class LinesPMReferenceItem : GingerCore.IReferenceItem
    {
        #region data
        private LinePM _line;
        private IReferenceBook _owner;
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="line">Сопоставленная линия</param>
        public LinesPMReferenceItem(IReferenceBook owner, LinePM line)
        {
            _owner = owner;
            _line = line;
        }
        #endregion
        #region interface IReferenceItem
        /// <summary>
        /// Ключ - линия
        /// </summary>
        public object KeyValue
        {
            get { return _line.id; }
        }

        /// <summary>
        /// Строка для отображения
        /// </summary>
        public string DisplayValue
        {
            get { return _line.name; }
        }

        /// <summary>
        /// Справочник, которому пренадлежит строка
        /// </summary>
        public IReferenceBook ReferenceBook
        {
            get { return _owner; }
        }

        /// <summary>
        /// Получить имя поля
        /// </summary>
        /// <returns></returns>
        public string GetKeyPropertyName()
        {
            return "LinePMID";
        }

        /// <summary>
        /// Получить значение по имени
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public object GetPropertyValue(string propertyName)
        {
            return _line.GetValue(propertyName);
        }
        /// <summary>
        /// Получить значение по определению поля
        /// </summary>
        /// <param name="df"></param>
        /// <returns></returns>
        public object GetPropertyValue(DataField df)
        {
            return _line.GetValue(df);
        }
        #endregion
        #region ganeral
        /// <summary>
        /// Линия ZenlaTo
        /// </summary>
        public LinePM Line
        {
            get { return _line; }
        }
        #endregion
    }
    /// <summary>
    /// Сравнитель по имени линии
    /// </summary>
    public class LinesPMReferenceItemComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            LinesPMReferenceItem c1 = x as LinesPMReferenceItem;
            LinesPMReferenceItem c2 = y as LinesPMReferenceItem;
            if (c1 == null && c2 == null)
                return 0;
            if (c1 == null && c2 != null)
                return -1;
            if (c1 != null && c2 == null)
                return 1;
            if (c1.Line.ItemID == c2.Line.ItemID)
                return 0;
            return c1.Line.ItemID.CompareTo(c2.Line.ItemID);
        }
    }
}
