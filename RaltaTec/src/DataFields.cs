/*
 * Defines grid data fields that show offer data next to document rows: a partner name lookup, a
 * "price - partner" lookup, a per-record total over a list of offers, and two differences between
 * a compared price and an offer price. Each value is computed for a context, and the DataRow
 * overloads wrap the row in a GingerDataRowContext so they take the same path.
 * DataFieldArrayOffers gets its offers only by raising OfferRowsListNeed, so a subscriber must
 * fill OffersList or its totals, and any difference built on them, come out as 0. The difference
 * fields read other fields, which must be assigned before values are asked for.
 */
using System;
using GingerCore;
using System.Data;
using GingerCore.Config;
using GingerCore.Data;
using System.Collections.Generic;
namespace RaltaTec
{
    /// <summary>
    /// Lookup field that shows the partner name of the offer row found for a record; sorting is
    /// locked, filtering is left open, and values are plain strings.
    /// </summary>
    public class DataFieldLookupOfferPartner: DataFieldLookupOffer
    {
        protected override bool GetLockSorting()
        { return true; }
        protected override bool GetLockFiltering()
        { return false; }

        protected override GingerValueType GetValueType()
        { return GingerValueType.String; }

        //	///////////////////////////////////////////////////////////////////////
        //	//

        public override object GetValue(DataRow row)
        {
            // The row is wrapped in a context, so this overload finds the offer exactly as the
            // context overload below does.
            IOfferRow ofr = GetOfferRow(new GingerDataRowContext(row));
            if (ofr == null)
            {
                // A record with no offer yields an empty string rather than null, so display and
                // filtering always get a string here.
                return string.Empty;
            }
            return ofr.Document.PartnerName;
        }

        public override object GetValue(IGingerValuesContext context)
        {
            IOfferRow ofr = GetOfferRow(context);
            if (ofr == null)
            {
                return string.Empty;
            }
            return ofr.Document.PartnerName;
        }

        public override object GetValue(ValueControllerSet vcs)
        {
            // Reads the stored value from the controller set by FieldName instead of looking up an
            // offer, converting it to a string with empty as the fallback.
            if (vcs.Contains(FieldName))
            {
                return ValueUtils.ValueAsString(vcs[FieldName].Value, string.Empty);
            }
            else { return 0; }
        }

        //	///////////////////////////////////////////////////////////////////////
        //	//

        public override object GetKeyValue(object val)
        { return val; }
    }

    /// <summary>
    /// Lookup field whose display text joins the offer price and partner name, while its value is
    /// the offer row object itself; rows sort by the numeric offer price.
    /// </summary>
    public class DataFieldLookupOfferCompaund : DataFieldLookupOffer
    {
        /// <summary>
        /// Display pattern of formatted price, then partner name: if the formatter renders the
        /// price as 12.50 and the partner is Alpha, the text is "12.50 - Alpha".
        /// </summary>
        private static string FORMAT_VALUE = "{0} - {1}";
        /// <summary>
        /// One formatter per field instance, used only for the price part of the display text.
        /// </summary>
        private DecimalFormatter _priceFormatter = new DecimalFormatter();

        protected override GingerValueType GetValueType()
        { return GingerValueType.String; }

        protected override bool GetIsCompaund()
        { return true; }

        protected override bool GetLockSorting()
        { return false; }

        ///////////////////////////////////////////////////////////////////////
        //

        public override string GetDisplayValueFromContext(IGingerValuesContext context)
        {
            IOfferRow ofr = GetOfferRow(context);
            if (ofr == null)
            {
                return string.Empty;
            }
            return string.Format(FORMAT_VALUE,
                _priceFormatter.GetDisplayValue(ofr.Price),
                ofr.Document.PartnerName);
        }

        public override string GetDisplayValueFromRow(System.Data.DataRow row)
        {
            IOfferRow ofr = GetOfferRow(new GingerDataRowContext(row));
            if (ofr == null)
            {
                return string.Empty;
            }
            return string.Format(FORMAT_VALUE,
                _priceFormatter.GetDisplayValue(ofr.Price),
                ofr.Document.PartnerName
                );
        }

        public override object GetValue(IGingerValuesContext context)
        {
            // The value is the IOfferRow itself, or null when none is found, not a string; text
            // for display comes from the two display methods above.
            return GetOfferRow(context);
        }

        public override object GetValue(System.Data.DataRow row)
        {
            return GetOfferRow(new GingerDataRowContext(row));
        }

        ///////////////////////////////////////////////////////////////////////
        //

        public override int Compare(System.Data.DataRow x, System.Data.DataRow y)
        {
            // Ordering uses the numeric price rather than the display text, so "100 - X" sorts
            // after "90 - Y".
            return GetPriceValue(x).CompareTo(GetPriceValue(y));
        }

        ///////////////////////////////////////////////////////////////////////
        //

        public override object GetKeyValue(object val)
        { return val; }
    }

    ///////////////////////////////////////////////////////////////////////////
    //
    public class OfferRowsListWithContextEventArgs : System.EventArgs
    {
        /// <summary>
        /// Handlers read Context to learn which record is asked about and set OffersList; every
        /// subscriber gets this same instance, so the last handler that assigns the list wins.
        /// </summary>
        public OfferRowsListWithContextEventArgs(IGingerValuesContext cntxt)
        {
            Context = cntxt;
        }

        public IGingerValuesContext Context { get; }
        /// <summary>
        /// Stays null unless a handler sets it; the field treats null as having no offers.
        /// </summary>
        public List<IOfferRow> OffersList { get; set; }
    }

    /// <summary>
    /// Virtual, context-dependent field that reduces the offer list of a record to one number
    /// chosen by TotalRowType; its data and value types are integer for sum and decimal for the
    /// other totals.
    /// </summary>
    public class DataFieldArrayOffers : DataField
    {
        /// <summary>
        /// Averages only positive prices: for prices 10, 0 and 20 the sum is 30 over 2 counted
        /// offers, giving 15. With no positive price it returns 0 instead of dividing by zero.
        /// </summary>
        decimal GetAvgPrice(List<IOfferRow> lst)
        {
            decimal summ = 0, counter = 0;
            foreach (var offer in lst)
            {
                if (offer.Price > 0)
                {
                    summ += offer.Price;
                    counter = counter + 1;

                }
            }
            if (counter == 0) { return 0; }
            return summ / counter;
        }

        /// <summary>
        /// Internal so DataFieldArrayOffersDifference can use the raw decimal without formatting. A
        /// null or empty list gives 0.
        /// </summary>
        internal decimal GetInternalValue(IGingerValuesContext context)
        {
            var ol = GetOffersList(context);
            if (ol == null) { return 0; }

            if (ol.Count == 0) { return 0; }

            switch (TotalRowType)
            {
                case TotalType.sum:
                    // For sum the result is the number of offers in the list, which matches the
                    // Int32 data type reported for this mode.
                    return ol.Count;
                case TotalType.avg:
                    return GetAvgPrice(ol);
                case TotalType.min:
                    // min and max take the first and last elements, so they depend on the
                    // subscriber supplying the list ordered by ascending price.
                    return ol[0].Price;
                case TotalType.max:
                    return ol[ol.Count - 1].Price;
                default:
                    // Any other TotalType yields 0.
                    return 0;
            }
        }

        ///////////////////////////////////////////////////////////////////////
        //

        protected override Type GetDataType()
        {
            if (TotalRowType == TotalType.sum)
            {
                return typeof(Int32);
            }
            else
            {
                return typeof(decimal);
            }
        }

        protected override bool GetIsVirtual()
        { return true; }

        protected override bool GetContextRequied()
        { return true; }

        protected override GingerValueType GetValueType()
        {
            if (TotalRowType == TotalType.sum)
            {
                return GingerValueType.Integer;
            }
            else
            {
                return GingerValueType.Decimal;
            }
        }

        protected override bool GetIsFormatable()
        {
            // Only the price totals go through the decimal formatter; the sum count is shown as a
            // plain integer.
            if (TotalRowType == TotalType.avg || TotalRowType == TotalType.min
                || TotalRowType == TotalType.max)
            {
                return true;
            }
            return false;
        }

        protected override bool GetIsComparer()
        { return true; }

        protected override bool GetLockSorting()
        { return false; }

        ///////////////////////////////////////////////////////////////////////
        //

        [ConfigurableAttribute]
        public string KeyDataPropertyName { get; set; }

        public event EventHandler<OfferRowsListWithContextEventArgs> OfferRowsListNeed;

        /// <summary>
        /// Вернет список предложений для данных контекста(от текущей строки данных)
        /// </summary>
        /// <param name="context">контекст (строка данных)</param>
        /// <returns>отсортированный по цене список предложений или null при ошибке</returns>
        protected List<IOfferRow> GetOffersList(IGingerValuesContext context)
        {
            // A new args object is made for each call; with no subscriber the invoke is skipped
            // and OffersList stays null, which GetInternalValue turns into 0.
            OfferRowsListWithContextEventArgs ea = new OfferRowsListWithContextEventArgs(context);
            OfferRowsListNeed?.Invoke(this, ea);
            return ea.OffersList;
        }

        ///////////////////////////////////////////////////////////////////////
        //

        public TotalType TotalRowType { get; set; }

        DecimalFormatter _formatterPrice = new DecimalFormatter();

        ///////////////////////////////////////////////////////////////////////
        //

        public override object GetValue(DataRow row)
        {
            return GetInternalValue(new GingerDataRowContext(row));
        }

        public override object GetValue(IGingerValuesContext context)
        {
            return GetInternalValue(context);
        }
        public override int Compare(DataRow x, DataRow y)
        {
            // Each comparison raises OfferRowsListNeed once for each of the two rows, so sorting a
            // grid requests offer lists many times.
            return GetInternalValue(new GingerDataRowContext(x)).CompareTo(
                GetInternalValue(new GingerDataRowContext(y)));
        }

        ///////////////////////////////////////////////////////////////////////
        //

        protected override IGingerFormatter GetFormatter()
        { return _formatterPrice; }

        ///////////////////////////////////////////////////////////////////////
        //

        public override object GetKeyValue(object val)
        { return 0; }
    }

    /// <summary>
    /// Virtual decimal field equal to the compared price minus the price of the offer that a lookup
    /// field finds for the same record.
    /// </summary>
    public class DataFieldOffersDifference : DataField
    {
        public DataField ComparedPriceField { get; set; }
        public DataFieldLookupOffer OfferPriceField { get; set; }

        /// <summary>
        /// Returns 0 when either source field is unset or either price is 0, so a missing price
        /// never shows up as a full-size difference. For example, a compared price of 100 and an
        /// offer of 80 give 20, while 100 and an offer of 0 give 0.
        /// </summary>
        private decimal GetDifferenceValue(IGingerValuesContext context)
        {
            if (ComparedPriceField == null)
            {
                return 0;
            }
            if (OfferPriceField == null)
            {
                return 0;
            }

            // A value that does not convert to a decimal becomes 0, so the check below also turns
            // the result into 0.
            decimal comparedPrice = ValueUtils.ValueAsDecimal(
                ComparedPriceField.GetValue(context), 0);

            // зависит от контекста выбранной записи

            decimal offerPrice = OfferPriceField.GetPriceValue(context);

            if (comparedPrice.Equals(decimal.Zero) || offerPrice.Equals(decimal.Zero))
            {
                return 0;
            }

            return comparedPrice - offerPrice;
        }

        ///////////////////////////////////////////////////////////////////////

        private decimal GetDifferenceValue(System.Data.DataRow row)
        {
            return GetDifferenceValue(new GingerDataRowContext(row));
        }

        ///////////////////////////////////////////////////////////////////////
        //

        protected override bool GetIsVirtual()
        { return true; }

        protected override bool GetContextRequied()
        { return true; }

        protected override GingerValueType GetValueType()
        { return GingerValueType.Decimal; }

        DecimalFormatter _formatter = new DecimalFormatter();
        protected override bool GetIsFormatable()
        { return true; }

        protected override IGingerFormatter GetFormatter()
        { return _formatter; }

        protected override bool GetLockSorting()
        { return false; }

        ///////////////////////////////////////////////////////////////////////
        //

        public override object GetValue(IGingerValuesContext context)
        {
            return GetDifferenceValue(context);
        }

        public override object GetValue(System.Data.DataRow row)
        {
            return GetDifferenceValue(row);
        }

        ///////////////////////////////////////////////////////////////////////

        public override int Compare(DataRow x, DataRow y)
        {
            // Each row gets its own context, so every comparison recomputes both prices.
            return GetDifferenceValue(x).CompareTo(
                GetDifferenceValue(y)
                );
        }

        public override object GetKeyValue(object val)
        { return val; }
    }

    /// <summary>
    /// Works like DataFieldOffersDifference but subtracts the total of a DataFieldArrayOffers
    /// field, so the result follows that field's TotalRowType; it is also marked as a condition
    /// field.
    /// </summary>
    public class DataFieldArrayOffersDifference : DataField
    {
        public DataField ComparedPriceField { get; set; }
        public DataFieldArrayOffers OfferPriceField { get; set; }

        private decimal GetDifference(IGingerValuesContext context)
        {
            if (ComparedPriceField == null)
            {
                return 0;
            }
            if (OfferPriceField == null)
            {
                return 0;
            }

            decimal comparedPrice = ValueUtils.ValueAsDecimal(
                ComparedPriceField.GetValue(context), 0);


            // Uses the unformatted total; a null or empty offer list gives 0, which the check
            // below turns into a difference of 0.
            decimal offerPrice = OfferPriceField.GetInternalValue(context);

            if (comparedPrice.Equals(decimal.Zero) || offerPrice.Equals(decimal.Zero))
            {
                return 0;
            }

            return comparedPrice - offerPrice;
        }

        private decimal GetDifference(DataRow row)
        {
            return GetDifference(new GingerDataRowContext(row));
        }

        ///////////////////////////////////////////////////////////////////////
        //

        protected override bool GetIsVirtual()
        { return true; }

        protected override bool GetContextRequied()
        { return true; }

        protected override GingerValueType GetValueType()
        { return GingerValueType.Decimal; }

        DecimalFormatter _formatter = new DecimalFormatter();
        protected override bool GetIsFormatable()
        { return true; }

        protected override IGingerFormatter GetFormatter()
        { return _formatter; }

        protected override bool GetLockSorting()
        { return false; }

        /// <summary>
        /// Of the fields here, only this one reports itself as a condition field.
        /// </summary>
        protected override bool GetIsConditionField()
        { return true; }

        ///////////////////////////////////////////////////////////////////////
        //

        public override object GetValue(IGingerValuesContext context)
        {
            return GetDifference(context);
        }

        public override object GetValue(System.Data.DataRow row)
        {
            return GetDifference(row);
        }

        ///////////////////////////////////////////////////////////////////////

        public override int Compare(DataRow x, DataRow y)
        {
            return GetDifference(x).CompareTo(
                GetDifference(y)
                );
        }

        public override object GetKeyValue(object val)
        { return val; }
    }
}
