using System;
using System.Collections.Generic;

namespace RaltaTec
{
    // Состоит из ? строк OfferRow и ? столбцов OfferColumn.
    public class OfferGrid
    {
        public OfferGrid()
        {

        }

        private readonly List<OfferColumn> _columnsList = new List<OfferColumn>();
        private readonly List<OfferRow> _rowsList = new List<OfferRow>();

        // Загружает в себя исходные данные
        // которые представляют из себя двумерный массив строк
        public void LoadSource(string[][] sourceArrayString)
        {
            _rowsList.Clear();
            _columnsList.Clear();

            // строки
            for (int i = 0; i < sourceArrayString.Length; i++)
            {
                string[] stringsArray = sourceArrayString[i];

                // столбцы
                // увеличиваем, в случае если в новой строке большее число столбцов чем в предыдущих
                int columnCount = stringsArray == null ? 0 : stringsArray.Length;
                while (_columnsList.Count < columnCount)
                {
                    _columnsList.Add(new OfferColumn(_columnsList.Count));
                }

                OfferRow newRow = new OfferRow(this, stringsArray);
                _rowsList.Add(newRow);
            }
        }
        // Установка соответствия стоб -> тип
        public bool SetProductNameColumn(OfferColumn existColumn)
        {
            int columnIndex = _columnsList.IndexOf(existColumn);
            if (columnIndex < 0)
                return false;

            _columnsList[columnIndex] = new OfferColumnProductName(existColumn.Index);
            ValidateAll();
            ColumnMapingChange?.Invoke(this, new EventArgs());
            return true;
        }
        // Установка соответствия стоб -> тип
        public bool SetNativePriceColumn(OfferColumn existColumn)
        {
            int columnIndex = _columnsList.IndexOf(existColumn);
            if (columnIndex < 0)
                return false;
            int oldpriceindex = IndexOfNativePriceColumn();
            if (oldpriceindex >= 0)
            {
                SetColumnDefault(oldpriceindex);
            }

            _columnsList[columnIndex] = new OfferColumnNativePrice(existColumn.Index);
            ValidateAll();
            ColumnMapingChange?.Invoke(this, new EventArgs());
            return true;
        }
        // Сброс соответствия (стоб -> тип) на дефолтное значение
        // происходит при переразметке (при приходе нового прайса)
        // либо при указании соответствия другого типа 
        public void SetColumnDefault(int idx)
        {
            for (int i = 0; i < _columnsList.Count; i++)
            {
                if (_columnsList[i].Index == idx)
                {
                    _columnsList[i] = new OfferColumn(idx);
                    break;
                }
            }

            ColumnMapingChange?.Invoke(this, new EventArgs());
        }

        // индекс столбца с номер встречается 1 раз в каждой разметке => значит не может
        // быть идентификатора более чем одного столбца с таким типом
        private int IndexOfNativePriceColumn()
        {
            for (int i = 0; i < _columnsList.Count; i++)
            {
                if (_columnsList[i].ColumnType == OfferColumnType.nativePrice)
                    return _columnsList[i].Index;
            }
            return -1;
        }
        // список индетификаторов столбцов == к-ву столбцов с текстом
        private int[] IndexOfProductNameColumns()
        {
            List<int> rez = new List<int>();
            for (int i = 0; i < _columnsList.Count; i++)
            {
                if (_columnsList[i].ColumnType == OfferColumnType.nativeName)
                    rez.Add(_columnsList[i].Index);
            }
            return rez.ToArray();
        }

        // принудительная свалидация строк - при указании соответствия для столбца переменился тип
        private void ValidateAll()
        {
            for (int i = 0; i < _rowsList.Count; i++)
                _rowsList[i].Validate();
        }

        // Событие изменения разметки столбцов
        public event EventHandler ColumnMapingChange;

        // к-во строк
        public int RowCount => _rowsList.Count;
        // столбец с ценами
        public int ColumnNativePriceIndex => IndexOfNativePriceColumn();
        // масиив столбцов с текстом
        public int[] ColumnsProductNameIndexes => IndexOfProductNameColumns();
    }
}
