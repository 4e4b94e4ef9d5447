/*
 * Defines a virtual integer field that shows a product's stock remains at one configured
 * warehouse, pulled on demand from a multi-warehouse service instead of from stored row data. The
 * service is looked up by StorServiceID through the FieldSet's AppManager when first needed, then
 * cached. Each value, calculation and comparison method calls InsureStorService first and yields 0
 * when it fails. StorID is passed with every service request to select the warehouse.
 */
using System;
using System.Linq;
using System.Data;

using GingerCore.Config;
using GingerCore.Data;

namespace GingerCore {
	[ConfigDisplayName("Склад (мультисклады)")]
	[ConfigDescription("Виртуальное поле для отображения остатков из сервиса складов (мультисклад)")]
	public class DataFieldMultiStorRemains:DataField {
		private MultiStorService _storService;

		/// <summary>
		/// The lookup only happens once a FieldSet is attached. A failed lookup leaves the field
		/// null, so the next call retries.
		/// </summary>
		private bool InsureStorService() {
			if (_storService == null && this.FieldSet != null) {
				_storService = FieldSet.AppManager.GetService(StorServiceID) as MultiStorService;
			}
			return _storService != null;
		}

		/// <summary>
		/// Идентификатор сервиса доступа к складу
		/// </summary>
		[Configurable(typeof(ConfigService))]
		[SelectType(typeof(MultiStorService))]
		[PropertyDisplayName("Сервис складов")]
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
				return _storService.GetProductRemains(context, StorID);
			}
			return 0;
		}

		protected override Type GetDataType() {
			return typeof(int);
		}
		protected override GingerValueType GetValueType() {
			return GingerValueType.gInt;
		}
		public override object GetValue(IGingerValuesContext context) {
			if (InsureStorService()) {
				return _storService.GetProductRemains(context, StorID);
			}
			return 0;
		}
		public override object GetValue(DataRow row) {
			if (InsureStorService()) {
				return _storService.GetProductRemains(new GingerDataRowContext(row), StorID);
			}
			return 0;
		}
		/// <summary>
		/// The product id is taken from the value controller named by ContextNameProductID and
		/// converted with ValueAsInteger. A null set or a missing controller gives 0.
		/// </summary>
		public override object GetValue(ValueControllerSet vcs) {
			if (vcs == null) {
				return 0;
			}
			if (InsureStorService() && vcs.Contains(_storService.ContextNameProductID)) {
				return _storService.GetProductRemains(vcs[_storService.ContextNameProductID].ValueAsInteger(), StorID);
			}
			return 0;
		}

		protected override bool GetIsNumeric() {
			return true;
		}

		protected override object GetDefaultValue() {
			return 0;
		}
		/// <summary>
		/// Rows are ordered by remains fetched live for each row, so every comparison costs two
		/// service calls. With no service, all rows compare equal.
		/// </summary>
		public override int Compare(DataRow x, DataRow y) {
			if (InsureStorService()) {
				return _storService.GetProductRemains(new GingerDataRowContext(x), StorID).CompareTo(_storService.GetProductRemains(new GingerDataRowContext(y), StorID));
			}
			return 0;
		}

	}
}
