/*
 * Defines computed data fields whose values are not stored but produced on request. The base
 * virtual field raises ValueNeed with the given context and returns the handler's Value only when
 * the handler reports success through ExecResult; otherwise it returns null. A DataRow is wrapped
 * in a GingerDataRowContext, so both GetValue overloads reach the same GetVirtualValue path. The
 * difference field overrides that path to subtract its second configured property from its first
 * as decimals, and it sorts rows and items by that same difference.
 */
using GingerCore.Config;
using GingerCore.Data;
using System;
using System.Linq;

namespace GingerCore {
    [ConfigHiddenAttribute(true)]
    public abstract class DataFieldVirtual : DataField {

        public event EventHandler<GingerValueWithContextEventArgs> ValueNeed;

        protected virtual object GetVirtualValue(IGingerValuesContext context) {
            GingerValueWithContextEventArgs args = new GingerValueWithContextEventArgs(context);
            // Handlers fill args. Value is used only when a handler sets ExecResult, so with no
            // subscriber the result depends on what the args constructor leaves there.
            ValueNeed?.Invoke(this, args);
            if (args.ExecResult)
                return args.Value;
            else
                return null;
        }

        protected override bool GetIsVirtual() {
            return true;
        }

        /// <summary>
        /// The value is computed from other values in the context, so a context is always needed.
        /// </summary>
        protected override bool GetContextRequied() {
            return true;
        }

        public override object GetValue(IGingerValuesContext context) {
            return GetVirtualValue(context);
        }

        public override object GetValue(System.Data.DataRow row) {
            return GetVirtualValue(new GingerDataRowContext(row));
        }
    }

    [ConfigHidden(false)]
    [ConfigDisplayName("Разница")]
    [ConfigDescription("Вычисляемое поле с разницей между другими полями (decimal)")]
    public class DataFieldVirtualDifference : DataFieldVirtual {
        protected override bool GetLockSorting() {
            return false;
        }

        [Configurable]
        public string DataPropertyFirst { get; set; }
        [Configurable]
        public string DataPropertySecond { get; set; }

        /// <summary>
        /// A missing property counts as 0, and so does a value ValueAsDecimal cannot convert. For
        /// example, first = 10 with second missing gives 10 - 0 = 10.
        /// </summary>
        private decimal GetFirstValue(IGingerValuesContext context) {
            if (context.Contains(DataPropertyFirst))
                return ValueUtils.ValueAsDecimal(context[DataPropertyFirst], 0M);
            return 0M;
        }

        private decimal GetSecondValue(IGingerValuesContext context) {
            if (context.Contains(DataPropertySecond))
                return ValueUtils.ValueAsDecimal(context[DataPropertySecond], 0M);
            return 0M;
        }

        private decimal GetFirstValue(System.Data.DataRow row) {
            return GetFirstValue(new GingerDataRowContext(row));
        }

        private decimal GetSecondValue(System.Data.DataRow row) {
            return GetSecondValue(new GingerDataRowContext(row));
        }

        protected override bool GetIsComparer() {
            return true;
        }

        protected override bool GetLockFiltering() {
            return false;
        }

        protected override GingerValueType GetValueType() {
            return GingerValueType.gDecimal;
        }

        /// <summary>
        /// Replaces the ValueNeed path, so ValueNeed handlers are not raised for this field.
        /// </summary>
        protected override object GetVirtualValue(IGingerValuesContext context) {
            return GetFirstValue(context) - GetSecondValue(context);
        }

        /// <summary>
        /// Compares the values the items report for this field, with unconvertible values treated
        /// as 0.
        /// </summary>
        public override int Compare(IGingerData x, IGingerData y) {
            return ValueUtils.ValueAsDecimal(x.GetValue(this), 0M).CompareTo(ValueUtils.ValueAsDecimal(y.GetValue(this), 0M));
        }

        /// <summary>
        /// Recomputes the difference from each row rather than reading a stored value. For example,
        /// row x with 5 - 2 = 3 and row y with 4 - 4 = 0 give a positive result.
        /// </summary>
        public override int Compare(System.Data.DataRow x, System.Data.DataRow y) {
            return (GetFirstValue(x) - GetSecondValue(x)).CompareTo(GetFirstValue(y) - GetSecondValue(y));
        }
    }
}
