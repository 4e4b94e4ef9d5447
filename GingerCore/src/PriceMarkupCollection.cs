#region using

using System;
using System.Collections.Generic;
using System.Data;

#endregion

namespace GingerCore
{
    /// <summary> Отдельное правило прайс ценник</summary>
    public class PriceNarkupRule
    {
        /// <summary> поиск максимальной цены</summary> 
        private decimal GetMaxPrice()
        {
            // если не задана коллекция, то ограничения сверху нет
            if (_collection == null)
                return decimal.MaxValue;
            // определяет позицию текущего правила в колекции
            int index = _collection.IndexOf(this);
            // если правило не найдено, то ограничения сверху нет
            if (index < 0)
                return decimal.MaxValue;
            // если правило последнее, то ограничения сверху нет
            if (index == _collection.Count - 1)
                return decimal.MaxValue;
            return _collection[index + 1].MinPrice - 0.01m;
        }

        private int _minPrice;

        /// <summary> Коллекция правил</summary>
        private PriceMarkupCollection _collection;

        /// <summary> Минимальная цена объявленная в правиле в множителе ценника записанном в БД</summary> 
        internal int IntMinPrice { get { return _minPrice; } }
        /// <summary> Минимальная цена для применения правила</summary>
        public decimal MinPrice { get; private set; }
        /// <summary> Максимальная цена для применения правила</summary> 
        public decimal MaxPrice { get { return GetMaxPrice(); } }
        /// <summary> Наценка в процентах</summary>
        public decimal Percent { get { return GetPercent(); } set { SetPercent(value); } }
        /// <summary> Количество умножения</summary> 
        public decimal Koefficient { get; set; }
        /// <summary> Наценка</summary>
        public decimal Extra { get; set; }
        /// <summary> Пересчет цены совместим с SQL. Новая цена = Старая цена * Коэффицент + Наценка</summary>
        /// <param name="price">Старая цена</param>
        /// <returns>Новая цена умножена на коэффициент добавлена наценка</returns>
        public decimal CalculateKoefThenAver(decimal price)
        {
            return price * Koefficient + Extra;
        }
        /// <summary> Пересчет цены в .Net. Новая цена = (Старая цена + Наценка) * Коэффициент</summary>
        /// <param name="price">Старая цена</param>
        /// <returns>Новая цена (сумма цены и наценки, умноженная на коэффициент)</returns>
        public decimal CalculateAverThenKoef(decimal price)
        {
            return (price + Extra) * Koefficient;
        }

        private void ResetProperties()
        {
            MinPrice = (decimal)_minPrice / 100.0m;
        }
        private decimal GetPercent()
        {
            return (Koefficient - 1m) * 100.0m;
        }
        private void SetPercent(decimal value)
        {
            Koefficient = 1.0m + value / 100.0m;
        }

        private void SetDBValues(int minPrice, decimal koef, decimal aver)
        {
            _minPrice = minPrice;
            Koefficient = koef;
            Extra = aver;
            ResetProperties();
        }

        public PriceNarkupRule(PriceMarkupCollection rules)
        {
            _collection = rules;
            SetDBValues(0, 1.0m, 0.0m);
        }

        public PriceNarkupRule(int mPrice, PriceMarkupCollection rules)
        {
            _collection = rules;
            SetDBValues(mPrice, 1.0m, 0.0m);
        }

        public PriceNarkupRule(int mPrice, decimal koef, decimal aver, PriceMarkupCollection rules)
        {
            _collection = rules;
            SetDBValues(mPrice, koef, aver);
        }

        public void UpdateValuesDB(decimal koef, decimal aver)
        {
            Koefficient = koef;
            Extra = aver;
        }

        public void UpdateValuesUser(decimal percent, decimal aver)
        {
            Koefficient = 1.0m + percent / 100.0m;
            Extra = aver;
        }

    }

    /// <summary> Правила первоначального прайса в прайс ценник</summary>
    public class PriceMarkupCollection : List<PriceNarkupRule>
    {
        #region Выбор порядка

        /// <summary> Порядок применения наценки</summary>
        public enum CalculateFirst
        {
            /// <summary>Умножить на коэффициент и прибавить наценку</summary>
            Koefficient = 0,
            /// <summary> Наценку прибавить и умножить на коэффициент</summary> 
            Average = 1
        }

        #endregion

        private DataTable CreateTableDB()
        {
            return new DataTable()
            {
                Columns = { { "IntMinPrice", typeof(int) },
                            {"Koefficient", typeof(decimal) },
                            {"Extra", typeof(decimal) }
                }
            };
        }

        public PriceMarkupCollection.CalculateFirst Order { get; set; }

        public string RulesName { get; set; }

        public PriceMarkupCollection()
        {
            /// Первоначальное правило для минимально цены
            Add(new PriceNarkupRule(this));
        }

        public void Clear()
        {
            base.Clear();
            // Всегда содержит правило с минимальной ценой
            base.Add(new PriceNarkupRule(this));
        }

        public void Add(PriceNarkupRule rule)
        {
            for (int indPrice = 0; indPrice < this.Count; indPrice++)
                if (this[indPrice].IntMinPrice == rule.IntMinPrice)
                {/// если уже есть ставка. то пересохраняем
                    this[indPrice] = rule;
                    return;
                }
            /// значит ставки нет и надо добавлять
            base.Add(rule);
            _sorted = false;
        }

        private bool _sorted = false;
        public void Add(int mp, decimal koef, decimal extra)
        {
            PriceNarkupRule newRule = new PriceNarkupRule(mp, koef, extra, this);
            Add(newRule);
        }
        private int CompareRules(PriceNarkupRule a1, PriceNarkupRule a2)
        {
            return a1.IntMinPrice.CompareTo(a2.IntMinPrice);
        }

        public void Sort()
        {
            this.Sort(CompareRules);
            _sorted = true;
        }
        /// <summary> Проверяет, отсортирована ли коллекция по возрастанию минимальных цен</summary>
        public bool Sorted { get { return _sorted; } }

        public decimal Calculate(decimal price, CalculateFirst order)
        {
            if (!_sorted)
                Sort();
            /// отрицательные цены считаем правильно но знак "-" сохраняем
            if (price < 0)
                return Calculate(price * -1.0m, order) * -1.0m;
            for (int indexRule = 0; indexRule < Count; indexRule++)
            {/// находим правило которое подходит для расчета новой цены
                if (price >= this[indexRule].MinPrice && (indexRule == Count - 1 || price < this[indexRule + 1].MinPrice))
                {/// далее новая цена расчитывается или с учетом множителя или без
                    switch (order)
                    {
                        case CalculateFirst.Koefficient:
                            {/// Казначейкие правила
                                return this[indexRule].CalculateKoefThenAver(price);
                            }
                        case CalculateFirst.Average:
                        default:
                            {
                                return this[indexRule].CalculateAverThenKoef(price);
                            }
                    }
                }
            }
            // Подходящее правило не найдено
            return decimal.MaxValue;
        }

        public decimal Calculate(decimal price)
        {
            return Calculate(price, this.Order);
        }
    }
}
