/*
 * Defines a virtual decimal field that shows a product's average price at one configured
 * warehouse, fetched from a multi-warehouse service instead of read from stored row data. The
 * service is looked up by StorServiceID through the owning FieldSet's AppManager the first time it
 * is needed, then cached. Every value, calculation and comparison path calls InsureStorService
 * first and falls back to zero when no service is available. One DecimalFormatter instance handles
 * both the format string and the display text.
 */
using System;
using System.Linq;
using System.Data;

using GingerCore.Config;
using GingerCore.Data;

namespace GingerCore {
	[ConfigDisplayName("Склад (цена мульти)")]
	[ConfigDescription("Виртуальное поле для отображения средней цены из сервиса склада на отдельном складе")]
	public class DataFieldMultiStorPriceMid:DataField {
		private MultiStorService _storService;
		private DecimalFormatter _formatter = new DecimalFormatter();

		protected override string GetFormat() {
			return _formatter.FormatString;
		}

		/// <summary>
		/// Returns false while the field is not yet attached to a FieldSet, or while the lookup
		/// yields something other than a MultiStorService. Nothing is cached in that case, so the
		/// next call tries the lookup again.
		/// </summary>
		private bool InsureStorService() {
			if (_storService == null && this.FieldSet != null) {
				_storService = FieldSet.AppManager.GetService(StorServiceID) as MultiStorService;
			}
			return _storService != null;
		}

		protected override bool GetIsFormatable() {
			return true;
		}
		protected override IGingerFormatter GetFormatter() {
			return _formatter;
		}

		/// <summary>
		/// Идентификатор сервиса доступа к складу
		/// </summary>
		[Configurable(typeof(ConfigService))]
		[SelectType(typeof(MultiStorService))]
		[PropertyDisplayName("Сервис склада")]
		public int StorServiceID {
			get;
			set;
		}

		/// <summary>
		/// Идентификатор склада
		/// </summary>
		[Configurable]
		[PropertyDisplayName("Идентификатор склада")]
		public int StorID {
			get;
			set;
		}

		/// <summary>
		/// Формат выводимого значения
		/// </summary>
		[Configurable]
		public string Format {
			// Format reads and writes the shared formatter's FormatString, so the configured
			// format also drives GetDisplayValue and GetFormat.
			get { return GetFormat(); }
			set { _formatter.FormatString = value; }
		}

		protected override bool GetIsVirtual() {
			return true;
		}

		protected override bool GetIsCustomCalculated() {
			return true;
		}

		protected override bool GetContextRequied() {
			return true;
		}

		/// <summary>
		/// Метод для вычисляемых полей DataFieldController.CalcValue(context).
		/// Получает значение выражением или предустановленным кодом.
		/// </summary>
		public override object GetCalculatedValue(GingerContext context) {
			if (InsureStorService()) {
				return _storService.GetProductMidPrice(context, this.StorID);
			}
			return 0;
		}
		protected override Type GetDataType() {
			return typeof(decimal);
		}
		protected override GingerValueType GetValueType() {
			return GingerValueType.gDecimal;
		}
		public override object GetValue(IGingerValuesContext context) {
			if (InsureStorService()) {
				return _storService.GetProductMidPrice(context, StorID);
			}
			return 0;
		}
		public override object GetValue(DataRow row) {
			if (InsureStorService()) {
				return _storService.GetProductMidPrice(new GingerContext(row), StorID);
			}
			return 0;
		}
		/// <summary>
		/// The product id is read from the value controller named by the service's
		/// ContextNameProductID and converted with ValueAsInteger. If that controller is absent,
		/// the result is zero even when the service exists.
		/// </summary>
		public override object GetValue(ValueControllerSet vcs) {
			if (vcs == null) {
				return decimal.Zero;
			}
			if (InsureStorService() && vcs.Contains(_storService.ContextNameProductID)) {
				return _storService.GetProductMidPrice(vcs[_storService.ContextNameProductID].ValueAsInteger(), this.StorID);
			}
			return decimal.Zero;
		}

		protected override bool GetIsNumeric() {
			return true;
		}

		/// <summary>
		/// A null value becomes an empty string rather than a formatted zero, so a missing price
		/// shows blank.
		/// </summary>
		public override string GetDisplayValue(object val) {
			if (val == null) {
				return string.Empty;
			}
			return _formatter.GetDisplayValue(val);
		}

		protected override object GetDefaultValue() {
			return decimal.Zero;
		}
		/// <summary>
		/// Each comparison asks the service for two prices, one per row. Without a service, every
		/// pair of rows compares as equal.
		/// </summary>
		public override int Compare(DataRow x, DataRow y) {
			if (InsureStorService()) {
				return _storService.GetProductMidPrice(new GingerDataRowContext(x), StorID).CompareTo(_storService.GetProductMidPrice(new GingerDataRowContext(y), StorID));
			}
			return 0;
		}
	}
}
