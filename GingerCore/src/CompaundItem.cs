using System;
using System.Collections;
using System.Collections.Generic;

namespace GingerCore
{
    /// <summary>
    /// Элемент выпадающего списка (класс разработан для отображения в визуальных объектах)
    /// </summary>
    public class CompaundItem
    {
        private string GetDisplayValue()
        {
            if (string.IsNullOrEmpty(_displayName))
            {
                return _keyValue == null ? string.Empty : _keyValue.ToString();
            }
            return _displayName + " (" + _keyValue.ToString() + ")";
        }

        private string GetDisplayNameValue()
        {
            if (String.IsNullOrEmpty(_displayName))
            {
                return _keyValue == null ? string.Empty : _keyValue.ToString();
            }
            return _displayName;
        }

        private bool GetIsEmpty()
        {
            if (Key == null)
            {
                return true;
            }

            if (Key.Equals(DBNull.Value))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Создание пустого объета
        /// </summary>
        public CompaundItem()
        {
            _keyValue = DBNull.Value;
        }

        /// <summary>
        /// Создание объекта
        /// </summary>
        /// <param name="keyValue">Ключ(Id) объекта</param>
        public CompaundItem(object keyValue)
        {
            if (keyValue == null)
            {
                _keyValue = DBNull.Value;
            }
            else
            {
                _keyValue = keyValue;
            }

        }

        /// <summary>
        /// Создание объекта
        /// </summary>
        /// <param name="keyValue">Ключ объекта</param>
        /// <param name="displayValue">Отображаемое значение</param>
        public CompaundItem(object keyValue, string displayValue)
        {
            if (keyValue == null)
            {
                _keyValue = DBNull.Value;
            }
            else
            {
                _keyValue = keyValue;
            }
            _displayName = displayValue;
        }

        /// <summary>
        /// Создание объекта
        /// </summary>
        /// <param name="keyValue">Ключ объекта</param>
        /// <param name="displayValue">Отображаемое значение</param>
        /// <param name="notion">Пометка</param>
        public CompaundItem(object keyValue, string displayValue, string notion)
        {
            if (keyValue == null)
            {
                _keyValue = DBNull.Value;
            }
            else
            {
                _keyValue = keyValue;
            }
            _displayName = displayValue;
            Notion = notion;
        }
        
        /// <summary>
        /// Создание объекта
        /// </summary>
        /// <param name="item">Данные для объекта</param>
        /// <param name="key">Сопоставляемое данным ключу(Id) объекта</param>
        /// <param name="display">Сопоставляемое названию объекта</param>
        public CompaundItem(IGingerData item, DataField key, DataField display)
        {
            _keyValue = item.GetValue(key);
            _displayName = ValueUtils.ValueToString(item.GetValue(display));
        }

        /// <summary>
        /// Создание объекта
        /// </summary>
        /// <param name="item">Данные для объекта</param>
        /// <param name="notion">Пометка</param>
        public CompaundItem(IGingerItem item,string notion = null)
        {
            _keyValue = item.ItemID;
            _displayName = item.ItemName;
            Notion = notion;
        }

        /// <summary>
        /// Ключ(Id) данных объекта
        /// </summary>
        public object Key => _keyValue;

        /// <summary>
        /// Отображаемое название объекта задается при создании объекта
        /// </summary>
        public string Display => GetDisplayValue();
        public string DisplayName => GetDisplayNameValue();

        /// <summary>
        /// Пометка объекта необходима для того чтобы определить можно ли удалять данный объет из списка
        /// </summary>
        public string Notion { get; set; }

        /// <summary>
        /// Определяет пустой ли описываемый объект
        /// </summary>
        public bool IsEmpty => GetIsEmpty();

        /// <summary>
        /// Создание пустого элемента
        /// </summary>
        /// <returns>Элемент данных</returns>
        public static CompaundItem EmptyItem()
        {
            return new CompaundItem(DBNull.Value, "<...>");
        }

        private readonly object _keyValue;
        private readonly string _displayName;
    }

    /// <summary>
    /// Компьятор для сравнения объектов класса CampaundItem по отображаемому значению и дальнейшей их сортировке для отображения
    /// </summary>
    public class CompaundItemNameCompare : IComparer<CompaundItem>
    {
        public int Compare(CompaundItem x, CompaundItem y)
        {
            return x.Display.CompareTo(y.Display);
        }
    }

}
