/*
 * Defines a virtual, calculated decimal field whose value is a product's mean price fetched from a
 * store service. The service is looked up lazily through FieldSet.AppManager using StorServiceID,
 * then cached. Every value overload and Compare go through InsureStorService and fall back to zero
 * when the service is absent. Display goes through a DecimalFormatter whose format string is the
 * configurable Format property.
 */
#region using
using GingerCore.Config;
using System;

#endregion using

namespace GingerCore
{
    /// <summary> Расчетное поле</summary> 
    [ConfigDisplayName("Склад (цена)")]
    [ConfigDescription("Виртуальное поле для отображения средней цены из сервиса склада")]
    public class DataFieldStroePriceMid: DataField
    {

        DecimalFormatter _formatter = new DecimalFormatter();

        protected override string GetFormat()
        {
            return _formatter.FormatString;
        }

        private IStorService _storService;

        /// <summary>
        /// Retries on each call until the service is found; once cached, it is kept even if
        /// StorServiceID changes later. Returns false while FieldSet is null or while the id does
        /// not resolve to an IStorService.
        /// </summary>
        private bool InsureStorService()
        {
            if (_storService == null)
                if (FieldSet != null)
                    _storService = FieldSet.AppManager.GetService(StorServiceID) as IStorService;
            return _storService != null; 
        }

        protected override bool GetIsFormatable()
        {
            return true;
        }

        protected override IGingerFormatter GetFormatter()
        {
            return _formatter;
        }

        #region Конфигурация
        /// <summary> ID Сервиса склада</summary>
        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(IStorService))]
        [PropertyDisplayName("Сервис склада")]
        public int StorServiceID { get; set; }

        [Configurable]
        public string Format { get { return GetFormat(); } set { _formatter.FormatString = value; } }
        #endregion

        #region Перекрытие методов

        protected override bool GetIsVirtual()
        {
            return true;
        }

        protected override bool GetIsCustomCalculated()
        {
            return true;
        }

        protected override bool GetContextRequied()
        {
            return true; 
        }

        public override object GetCalculatedValue(GingerContext context)
        {
            if (InsureStorService())
                return _storService.GetProductMidPrice(context);
            return 0; 
        }

        protected override Type GetDataType()
        {
            return typeof(decimal);
        }

        protected override GingerValueType GetValueType()
        {
            return GingerValueType.gDecimal;
        }

        public override object GetValue(IGingerValuesContext context)
        {
            if (InsureStorService())
                return _storService.GetProductMidPrice(context);
            return 0; 
        }

        public override object GetValue(System.Data.DataRow row)
        {
            // The row is wrapped in a GingerContext so that the same service call as the context
            // overload can be used.
            if (InsureStorService())
                return _storService.GetProductMidPrice(new GingerContext(row)); 
            return 0; 
        }

        public override object GetValue(ValueControllerSet vcs)
        {
            // A null set, or one lacking the service's product-id entry, yields decimal zero.
            // Otherwise that entry is read as an integer product id.
            if (vcs == null)
                return decimal.Zero;
            if (InsureStorService())
                if (vcs.Contains(_storService.ContextNameProductID))
                    return _storService.GetProductMidPrice(vcs[_storService.ContextNameProductID].ValueAsInteger()); 
            return decimal.Zero; 
        }

        #endregion

        protected override bool GetIsNumeric()
        {
            return true;
        }

        public override string GetDisplayValue(object val)
        {
            // Only null is turned into empty text here; DBNull and all other values go to the
            // formatter.
            if (val == null)
                return string.Empty;

            return _formatter.GetDisplayValue(val);
        }

        protected override object GetDefaultValue()
        {
            return decimal.Zero;
        }

        #region Реализация IComparer
        public override int Compare(System.Data.DataRow x, System.Data.DataRow y)
        {
            // Rows are ordered by each row's mean price, asked of the service separately for x and
            // for y. With no service, every pair compares equal.
            if (InsureStorService())
                return _storService.GetProductMidPrice(new GingerCore.Data.GingerDataRowContext(x))
                    .CompareTo(_storService.GetProductMidPrice(new GingerCore.Data.GingerDataRowContext(y)));
            return 0;
        }
        #endregion
    }
}
