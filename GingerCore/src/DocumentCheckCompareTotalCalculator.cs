/*
 * Holds per-item reconciliation lines and totals balances over a list of reconciliation documents.
 * Each DocumentItemCheckCompare attaches itself to its owner's Items when it is constructed. The
 * calculator sums each document's Balance into a total and, for selected documents, into a checked
 * total, then raises Calculated and offers both totals as formatted strings.
 */
using GingerCore.Config;
using System;

namespace GingerCore
{
    public class DocumentItemCheckCompare
    {
        public DocumentCheckCompare Owner { get; private set; }
        public string DocumentItemName { get; private set; }
        public int Quantaty { get; private set; }
        public decimal Price { get; private set; }
        public decimal BalancePrice { get; private set; }
        /// <summary>
        /// Line amount before any exchange rate: quantity 3 at price 10.50 gives 31.50.
        /// BalancePrice is stored separately and is not derived from this value.
        /// </summary>
        public decimal Summa
        {
            get { return ((decimal)Quantaty) * Price; }
        }

        public DocumentItemCheckCompare(
            DocumentCheckCompare owner, string itemName, 
            int qty, decimal price, decimal balancePrice
            )
        {
            Owner = owner;
            // Construction registers the item with its owner, so owner must not be null, and
            // building the same line twice adds it twice.
            Owner.Items.Add(this);
            DocumentItemName = itemName;
            Quantaty = qty;
            Price = price;
            BalancePrice = balancePrice;
        }
    }

    public class DocumentCheckCompareTotalCalculator : ITotalCalculator
    {
        DocumentCheckCompareList _checkList;
        decimal _checkedSum;
        decimal _totalSum;

        /// <summary>
        /// Matches the two strings that GetTotalStrings returns.
        /// </summary>
        public int Count { get { return 2; } }

        public bool Enable { get; set; }
        public event EventHandler Calculated;

        /// <summary>
        /// Both sums are reset on every run. Balances of 100 (selected) and -40 (not selected) give
        /// a checked sum of 100 and a total of 60.
        /// </summary>
        public void Calculate()
        {
            _checkedSum = 0;
            _totalSum = 0;
            foreach (DocumentCheckCompare doc in _checkList)
            {
                decimal balance = doc.Balance;
                if (doc.Selected)
                {
                    _checkedSum += balance;
                }
                _totalSum += balance;
            }
            if (Calculated != null)
            {
                Calculated(this, new EventArgs());
            }
        }

        public string[] GetTotalStrings()
        {
            return new string[]
            {
                String.Format("Итоговый баланс по отмеченным документам: {0}", _checkedSum.ToString("### ### ##0.00"))
                , String.Format("Итоговый баланс по всеи документам: {0}", _totalSum.ToString("### ### ##0.00"))
            };
        }

        /// <summary>
        /// Recalculates on every call, so each call also raises Calculated.
        /// </summary>
        public decimal GetCheckedSum()
        {
            Calculate();
            return _checkedSum;
        }

        public DocumentCheckCompareTotalCalculator(DocumentCheckCompareList list)
        {
            _checkList = list;
        }
    }

}
