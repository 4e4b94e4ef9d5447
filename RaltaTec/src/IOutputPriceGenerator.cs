/*
 * Keeps tiered markup rules, each keyed by a minimum input price, and applies the tier that
 * matches a given input price. Each OutputPriceGenerator turns an input price into input × (1 +
 * PercentOver/100) + SumOver and can pass the result through an IOutputPriceRounder.
 * OutputPriceManager holds the generators sorted ascending by MinPrice and rejects a second
 * generator with the same MinPrice. GetOutputPrice then picks the highest tier whose MinPrice does
 * not exceed the input. Tiers can be saved and rebuilt either as text or as a DataTable. In the
 * text form, each generator writes its values in hundredths as a GingerContext CSV string, and the
 * manager joins these strings with SerializeDelimeter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GingerCore;
using System.Data;

namespace RaltaTec
{

    #region IOutputPriceGenerator

    /// <summary>
    /// OutputPriceManager uses Equals to skip duplicate tiers and IComparable to sort them, so an
    /// implementation's Equals and CompareTo define what counts as the same tier and what order
    /// tiers take.
    /// </summary>
    public interface IOutputPriceGenerator : IComparable<IOutputPriceGenerator>, IEquatable<IOutputPriceGenerator>
    {
        /// <summary>
        /// Входная цена от поставщика
        /// </summary>
        decimal MinPrice { get; set; }

        /// <summary>
        /// Процентная наценка
        /// </summary>
        decimal PercentOver { get; set; }

        /// <summary>
        /// Цена в абсолютном номинале с овеременной надбавкой
        /// </summary>
        decimal SumOver { get; set; }

        /// <summary>
        /// Округлитель
        /// </summary>
        IOutputPriceRounder Rounder { get; set; }

        /// <summary>
        /// Рассчитывает цену на выходе из входной цены по условиям наценки 
        /// </summary>
        /// <param name="inputPrice">Входная цена</param>
        /// <returns>Выходная цена</returns>
        decimal GetOutputPrice(decimal inputPrice);

        /// <summary>
        /// Получает сериализованную строку
        /// </summary>        
        /// <returns></returns>
        string GetSerializeString();

        /// <summary>
        /// Устанавливает параметры по сериализованной строке
        /// </summary>
        /// <param name="value"></param>
        void SetSerializeString(string value);
    }

    /// <summary>
    /// Базовый класс для математических операций с ценами при экспорте/импорте
    /// </summary>
    public class OutputPriceGenerator : IOutputPriceGenerator
    {
        #region IOutputPriceGenerator Members
        
        /// <summary>
        /// Lower bound of input prices this tier covers inside OutputPriceManager; it is also the
        /// only key used for ordering and equality.
        /// </summary>
        public decimal MinPrice { get; set; }
        
        public decimal PercentOver { get; set; }
        
        public decimal SumOver { get; set; }

        /// <summary>
        /// Null means the computed price is returned unrounded; OutputPriceManager.SetRounder
        /// assigns one shared instance to every tier.
        /// </summary>
        public IOutputPriceRounder Rounder { get; set; }

        #endregion

        #region IComparable<IOutputPriceGenerator> Members

        /// <summary>
        /// Compares by MinPrice alone, so tiers with the same threshold but different markups
        /// compare as 0; a null other throws NullReferenceException.
        /// </summary>
        public int CompareTo(IOutputPriceGenerator other)
        {
            return MinPrice.CompareTo(other.MinPrice);
        }

        #endregion

        #region IEquatable<IOutputPriceGenerator> Members

        /// <summary>
        /// Equality is by MinPrice only, so the manager's Add, Contains and Remove treat any
        /// generator with the same threshold as the same item.
        /// </summary>
        public bool Equals(IOutputPriceGenerator other)
        {
            return MinPrice.Equals(other.MinPrice);
        }

        #endregion

        #region IOutputPriceGenerator Members



        /// <summary>
        /// The percentage is applied first, then the absolute surcharge, and the rounder sees the
        /// final sum; for example, input 200 with PercentOver 10 and SumOver 5 gives 200 × 1.1 + 5
        /// = 225.
        /// </summary>
        public decimal GetOutputPrice(decimal inputPrice)
        {
            if (Rounder == null)
                return (inputPrice * (1 + (PercentOver / 100))) + SumOver;
            else
                return Rounder.Round((inputPrice * (1 + (PercentOver / 100))) + SumOver);
        }

        /// <summary>
        /// Each value is multiplied by 100 and cast to int, so only two decimal places survive and
        /// further digits are cut toward zero. For example, PercentOver 12.345 is stored as 1234
        /// and reads back as 12.34. A value above about 21474836.47 makes the cast throw
        /// OverflowException, and Rounder is not written.
        /// </summary>
        public string GetSerializeString()
        {
            GingerContext context = new GingerContext();
            context.Add("MinPrice", (int)(MinPrice * 100));
            context.Add("PercentOver", (int)(PercentOver * 100));
            context.Add("SumOver", (int)(SumOver * 100));
            return context.GetCsvString();
        }

        /// <summary>
        /// Reverses GetSerializeString by dividing each stored integer by 100m. A key that is
        /// absent or does not parse as int leaves that property at its current value, and Rounder
        /// is left untouched.
        /// </summary>
        public void SetSerializeString(string value)
        {
            GingerContext context = new GingerContext();
            context.ReadCsvString(value, true);
            int storedMinPrice = 0;
            if (context.Contains("MinPrice") && int.TryParse(context["MinPrice"].ToString(), out storedMinPrice))
                MinPrice = storedMinPrice / 100m;

            int storedPercentOver = 0;
            if (context.Contains("PercentOver") && int.TryParse(context["PercentOver"].ToString(), out storedPercentOver))
                PercentOver = storedPercentOver / 100m;

            int storedSumOver = 0;
            if (context.Contains("SumOver") && int.TryParse(context["SumOver"].ToString(), out storedSumOver))
                SumOver = storedSumOver / 100m;
        }
        #endregion


        #region Статические методы формирования коллекции

        /// <summary>
        /// Clears the manager, then creates one generator per non-empty piece between delimiters.
        /// Because manager.Add drops repeats, the first piece with a given MinPrice wins. An empty
        /// string yields an empty manager, and a null string throws.
        /// </summary>
        public static void FillManager(OutputPriceManager manager, string serializeString)
        {
            manager.Clear();
            string[] strings = serializeString.Split(new string[] { OutputPriceManager.SerializeDelimeter }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < strings.Length; i++)
            {
                OutputPriceGenerator gen = new OutputPriceGenerator();
                gen.SetSerializeString(strings[i]);
                manager.Add(gen);
            }
        }


        /// <summary>
        /// Reads columns by position 0, 1 and 2, which is the layout CreateSerializeTable produces,
        /// passing zero as the fallback value; rows with a repeated MinPrice collapse into the
        /// first one.
        /// </summary>
        public static void FillManager(OutputPriceManager manager, DataTable table)
        {            
            manager.Clear();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                OutputPriceGenerator gen = new OutputPriceGenerator();
                gen.MinPrice = ValueUtils.ValueAsDecimal(table.Rows[i][0], decimal.Zero);
                gen.PercentOver = ValueUtils.ValueAsDecimal(table.Rows[i][1], decimal.Zero);
                gen.SumOver = ValueUtils.ValueAsDecimal(table.Rows[i][2], decimal.Zero);
                manager.Add(gen);
            }
        }

        public static DataTable CreateSerializeTable()
        {
            DataTable serTable = new DataTable();
            serTable.Columns.Add("MinPrice", typeof(decimal));
            serTable.Columns.Add("PercentOver", typeof(decimal));
            serTable.Columns.Add("SumOver", typeof(decimal));
            // Making MinPrice the primary key makes the table reject two rows with the same
            // threshold, matching the uniqueness rule that OutputPriceManager.Add applies.
            serTable.PrimaryKey = new DataColumn[] { serTable.Columns[0] };
            return serTable;
        }
        public static DataTable GetSerializeTable(OutputPriceManager manager)
        {
            DataTable serTable = CreateSerializeTable();
            foreach (IOutputPriceGenerator generator in manager)
            {
                // Only concrete OutputPriceGenerator instances are written; other
                // IOutputPriceGenerator implementations in the manager are skipped.
                OutputPriceGenerator gen = generator as OutputPriceGenerator;
                if (gen != null)
                {
                    DataRow row = serTable.NewRow();
                    row[0] = gen.MinPrice;
                    row[1] = gen.PercentOver;
                    row[2] = gen.SumOver;
                    serTable.Rows.Add(row);
                }
            }
            // Marks every added row as unchanged, so the returned table starts with no pending
            // edits.
            serTable.AcceptChanges();
            return serTable;
        }
        #endregion
    }
    #endregion

    #region OutputPriceManager
    /// <summary>
    /// Collection of tiers kept in ascending MinPrice order with no two tiers sharing a MinPrice;
    /// GetOutputPrice and GetNextMinPrice depend on that order.
    /// </summary>
    public class OutputPriceManager : ICollection<IOutputPriceGenerator>
    {
        /// <summary>
        /// Used both to join tiers in GetSerializeString and to split them in FillManager, so
        /// changing it at runtime breaks reading of strings written earlier.
        /// </summary>
        public static string SerializeDelimeter = "||";

        #region ICollection<IOutputPriceGenerator> Members

        public int Count
        {
            get { return _list.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// A linear scan rejects a generator whose MinPrice is already present, then the list is
        /// re-sorted on every insert. This keeps the list ascending for the lookups that depend on
        /// it.
        /// </summary>
        public void Add(IOutputPriceGenerator item)
        {
            foreach (IOutputPriceGenerator generator in _list)
            {
                if (generator.Equals(item))
                    return;
            }
            _list.Add(item);
            _list.Sort();
        }

        public void Clear()
        {
            _list.Clear();
        }

        public bool Contains(IOutputPriceGenerator item)
        {
            return _list.Contains(item);
        }

        public void CopyTo(IOutputPriceGenerator[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public IEnumerator<IOutputPriceGenerator> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        public bool Remove(IOutputPriceGenerator item)
        {
            return _list.Remove(item);
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion

        #region OutputPriceManager members

        /// <summary>
        /// Scans from the highest threshold down and uses the first tier whose MinPrice is at or
        /// below the input. For example, with tiers 0, 100 and 1000, an input of 250 uses tier 100.
        /// An input below the lowest MinPrice, or an empty manager, returns the input unchanged.
        /// </summary>
        public decimal GetOutputPrice(decimal inputPrice)
        {
            if (Count == 0)
                return inputPrice;
            for (int i = _list.Count - 1; i >= 0; i--)
            {
                if (inputPrice >= _list[i].MinPrice)
                    return _list[i].GetOutputPrice(inputPrice);
            }
            return inputPrice;
        }

        /// <summary>
        /// Puts the delimiter only between items, so the result splits back into exactly one piece
        /// per tier.
        /// </summary>
        public string GetSerializeString()
        {

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < _list.Count; i++)
            {
                if (i > 0)
                    sb.Append(SerializeDelimeter);
                sb.Append(_list[i].GetSerializeString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Needed after a tier's MinPrice is changed in place, because the list is otherwise
        /// re-sorted only inside Add.
        /// </summary>
        public void Sort()
        {
            _list.Sort();
        }

        public IOutputPriceGenerator GetItem(int index)
        {
            return _list[index];
        }

        /// <summary>
        /// Returns the threshold of the next tier up, which is the upper bound of item's range; for
        /// the top tier it returns item's own MinPrice. The lookup matches by MinPrice. An item
        /// that is not found gives index -1, so the first tier's MinPrice is returned, or
        /// item.MinPrice when the list is empty.
        /// </summary>
        public decimal GetNextMinPrice(IOutputPriceGenerator item)
        {
            int i = _list.IndexOf(item);
            if (i >= _list.Count - 1)
                return item.MinPrice;
            return _list[i + 1].MinPrice;
        }

        /// <summary>
        /// Overwrites the rounder only on tiers already present; generators added later keep
        /// whatever rounder they carry.
        /// </summary>
        public void SetRounder(IOutputPriceRounder rounder)
        {
            for (int i = 0; i < _list.Count; i++)
            {                
                _list[i].Rounder = rounder;
            }
        }
        private List<IOutputPriceGenerator> _list = new List<IOutputPriceGenerator>();
        #endregion
    }
    #endregion

    #region Предопределенные округлители

    public class Rounder2Decimal : IOutputPriceRounder
    {

        public string DisplayName
        {
            get { return "До 2 знаков"; }            
        }

        /// <summary>
        /// Math.Round with no mode uses banker's rounding, so 2.345 becomes 2.34 and 2.355 becomes
        /// 2.36.
        /// </summary>
        public decimal Round(decimal value)
        {
            return Math.Round(value, 2);
        }
    }

    public class RounderZeroDecimalHigh : IOutputPriceRounder
    {
        public string DisplayName
        {
            get { return "До большего целого"; }
        }

        public decimal Round(decimal value)
        {
            return Math.Ceiling(value);
        }
    }

    public class RounderZeroDecimalLow : IOutputPriceRounder
    {
        public string DisplayName
        {
            get { return "До меньшего целого"; }
        }

        public decimal Round(decimal value)
        {
            return Math.Floor(value);
        }
    }

    public class RounderTenInt : IOutputPriceRounder
    {
        public string DisplayName
        {
            get { return "До десятков"; }
        }

        public decimal Round(decimal value)
        {
            // Divides by 10, rounds half to even, casts to int, then multiplies back; 125 becomes
            // 120 and 135 becomes 140. A quotient beyond int range throws OverflowException.
            return (int)Math.Round(value / 10) * 10;            
        }
    }
    #endregion
}
