/*
 * Opens a perfume-offer wizard for the data row it is given, and when the wizard applies a choice
 * it writes the chosen aroma to the selected offers and refreshes the matching table rows.
 * SetAppManager must succeed before Execute is called, because it stores the application manager
 * and the configuration, applies the configured property values and finds the ParfumService that
 * Execute uses. Execute finds the wizard document for this configuration or creates and shows one,
 * then passes it the offer. The wizard's OnModelApply event drives the write-back. Release (also
 * reached through Dispose) detaches that handler and clears AppManager.
 */
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;
using RaltaTec;
using RaltaTec.Models;
using PMLibWinForms.CustomControls;

namespace PMLibWinForms
{
	/// <summary>Стартер определителя ароматов фрагрантики из таблицы БД</summary>
	[ConfigDescription("Стартер определителя ароматов фрагрантики из таблицы БД")]
	public class ParfumServiceAromatDefineDataRowsComponent : IGingerExecutableDataRowComponent
	{
		/// <summary>
		/// Created once per instance and exposed through ExecuteContext; nothing in this class adds
		/// to it.
		/// </summary>
		private GingerContext _executeContext = new();
		private ConfigGingerComponent _config = null;
		private ParfumService _parfumService = null;

		/// <summary>Поле с именем товара в источнике</summary>
		[Configurable]
		[PropertyDefaultValue("NativeName")]
		[PropertyDescription("Поле с именем товара в источнике")]
		public string SourceFieldName { get; set; }

		/// <summary>Поле поставщика в источнике</summary>
		[Configurable]
		[PropertyDescription("Поле поставщика в источнике")]
		public string SourceSupplyFieldName { get; set; }

		/// <summary>Команда записи аромата в строку источника</summary>
		[Configurable(typeof(ConfigCommand))]
		[ConfigCommandMethod(CommandMethod.Pack)]
		[PropertyDisplayName("Команда записи")]
		[PropertyDescription("Команда записи аромата в строку источника")]
		public int UpdateSourceCommandID { get; set; }

		/// <summary>Таблица выполнения команды</summary>
		public IDataTableController TableController { get; set; }

		/// <summary>Строка данных для работы команды</summary>
		public DataRow Row { get; set; }

		/// <summary>Контекст выполнения</summary>
		public GingerContext ExecuteContext => _executeContext;

		/// <summary>Результат выполнения компонента</summary>
		public bool ExecuteResult { get; private set; }

		/// <summary>Идентификатор конфигурации</summary>
		public int ConfigID => _config?.ID ?? 0;

		/// <summary>Менеджер приложения</summary>
		public GingerAppManager AppManager { get; private set; }

		/// <summary>Высвобождение ресурсов при прекращении использования приложения</summary>
		public void Dispose()
		{
			// Dispose does no cleanup of its own, so detaching the handler and clearing AppManager
			// happen the same way on either path.
			Release();
		}

		/// <summary>Выполнение компонента</summary>
		public void Execute()
		{
			// Reset first so that every early return below reports failure.
			ExecuteResult = false;

			if (Row is null)
			{
				return;
			}

			// A primary key that cannot be read as an integer becomes -1 before the lookup; a null
			// result ends the call.
			RaltaTec.IOfferRow offer = _parfumService.OfferService.FindOfferRow(ValueUtils.ValueAsInteger(DataUtils.PrimaryKeyValue(Row), -1));
			if (offer is null)
			{
				return;
			}

			// The ConfigID key ties the wizard document to this configuration, and Release
			// searches with the same key, so both reach the same wizard.
			GingerContext context = new();
			context.Add("ConfigID", ConfigID);

			ParfumServiceOfferWizard wizardOfferRow = AppManager.VisualComponentsManager.FindVisualElement(typeof(ParfumServiceOfferWizard), VisualElementLocation.ToolDocumentsView, context) as ParfumServiceOfferWizard;
			// The handler is subscribed only when a new wizard is created, so running Execute
			// again against an already open wizard does not attach it twice.
			if (wizardOfferRow is null)
			{
				wizardOfferRow = new();
				// If the new wizard cannot take the manager and configuration, it is neither shown
				// nor subscribed, and ExecuteResult stays false.
				if (!wizardOfferRow.SetAppManager(AppManager, _config))
				{
					return;
				}

				AppManager.VisualComponentsManager.Show(wizardOfferRow, VisualElementLocation.ToolDocumentsView);
				wizardOfferRow.OnModelApply += new System.EventHandler(WizardOfferRow_OnModelApply);
			}
			// An existing wizard and a new one both get the current offer here.
			wizardOfferRow.SetOffer(offer);

			ExecuteResult = true;
		}

		/// <summary>Событие по применению определения ароматов</summary>
		private void WizardOfferRow_OnAccept(object sender, System.EventArgs e)
		{
			if (sender is not ParfumServiceOfferWizard2 wizardOfferRow)
			{
				return;
			}
			if (wizardOfferRow.SelectedAromatID == 0)
			{
				return;
			}

			HashSet<int> tableRows = new();
			foreach (ParfumServiceOfferModel offerModel in wizardOfferRow.SelectedOfferModels)
			{
				offerModel.AromatID = wizardOfferRow.SelectedAromatID;
				if (wizardOfferRow.ParfumService.PostOfferIdent(offerModel.OfferRow, offerModel.GetIdent()))
				{
					tableRows.Add(offerModel.OfferRow.GetRowID());
				}
			}
			foreach (int tableRowID in tableRows)
			{
				DataRow row = TableController.Table.Rows.Find(tableRowID);
				if (row != null)
				{
					TableController.RefreshRow(row);
				}
			}
		}

		/// <summary>Событие по применению определения ароматов</summary>
		private void WizardOfferRow_OnModelApply(object sender, System.EventArgs e)
		{
			if (sender is not ParfumServiceOfferWizard wizardOfferRow)
			{
				return;
			}
			// Zero means no aroma has been chosen, so nothing is posted.
			if (wizardOfferRow.SelectedAromatID == 0)
			{
				return;
			}

			// The set collects each row ID once, so several models for the same row lead to a
			// single refresh.
			HashSet<int> tableRows = new();
			foreach (ParfumServiceOfferModel offerModel in wizardOfferRow.SelectedOfferModels)
			{
				offerModel.AromatID = wizardOfferRow.SelectedAromatID;
				// AromatID is set before GetIdent is called, so the posted identity carries the
				// chosen aroma; only rows whose post succeeds are queued for refresh.
				if (wizardOfferRow.Service.PostOfferIdent(offerModel.OfferRow, offerModel.GetIdent()))
				{
					tableRows.Add(offerModel.OfferRow.GetRowID());
				}
			}
			foreach (int tableRowID in tableRows)
			{
				// Rows.Find searches by the table's primary key; IDs not present in the loaded
				// table are skipped.
				DataRow row = TableController.Table.Rows.Find(tableRowID);
				if (row != null)
				{
					TableController.RefreshRow(row);
				}
			}
			// After the rows are refreshed, the wizard returns to its first step for the next
			// choice.
			wizardOfferRow.BackToBegin();
		}

		/// <summary>Событие по применению определения ароматов</summary>
		private void Control_Apply(object sender, System.EventArgs e)
		{
			ParfumServiceAromatDefimeControl control = sender as ParfumServiceAromatDefimeControl;

			// Локальная таблица ароматов не доступна
			ParfumLineDataTableAdapter localTable = _parfumService.LocalAromatAdapter;
			if (localTable is null)
			{
				return;
			}

			// Определение идентификатора аромата
			int aromatLocalID = localTable.GetLocalID(control.GetSelectedLine());
			if (aromatLocalID <= 0)
			{
				AppManager.SendMessage("Не удалось найти или создать аромат в локальной базы данных", GetDisplayName(), MessageLevel.Warning, false, false);
				return;
			}

			// Список идентификаторов таблиц
			IEnumerable<int> keyIDs = control.GetSelectedSourcesID();
			AppManager.WaitBegin("Запись новых значений");
			foreach (int keyID in keyIDs)
			{
				AppManager.ExecuteInplaceEdit(UpdateSourceCommandID, keyID, aromatLocalID);
			}
			AppManager.WaitEnd();
		}

		/// <summary>Получение описания компонента</summary>
		/// <returns>Описание</returns>
		public string GetDescription()
		{
			return _config?.Description ?? string.Empty;
		}

		/// <summary>Отображаемое имя</summary>
		/// <returns>Имя экранное</returns>
		public string GetDisplayName()
		{
			return _config?.DisplayName ?? string.Empty;
		}

		/// <summary>Высвобождение ресурсов при прекращении использования приложения</summary>
		public void Release()
		{
			// After the first call AppManager is null, so calling Release again does nothing.
			if (AppManager != null)
			{
				GingerContext context = new();
				context.Add("ConfigID", ConfigID);
				if (AppManager.VisualComponentsManager.FindVisualElement(typeof(ParfumServiceOfferWizard), VisualElementLocation.ToolDocumentsView, context) is ParfumServiceOfferWizard wizardOfferRow)
				{
					// A new delegate instance can remove the handler because delegates compare
					// equal when their target and method match.
					wizardOfferRow.OnModelApply -= new System.EventHandler(WizardOfferRow_OnModelApply);
				}
				AppManager = null;
			}
		}

		/// <summary>Способ установки менеджера приложения</summary>
		/// <param name="value">Менеджер приложения</param>
		/// <param name="config">Конфигурация элемента</param>
		/// <returns>Результат выполнения операции</returns>
		public bool SetAppManager(GingerAppManager value, ConfigItem config)
		{
			// AppManager is assigned before the checks, so it stays set even when this method
			// later returns false.
			AppManager = value;
			if (AppManager is null)
			{
				return false;
			}
			_config = config as ConfigGingerComponent;
			if (_config is null)
			{
				AppManager.SendConfigurationError(this, config);
				return false;
			}

			// Copies the extended configuration values onto this component's properties.
			_config.GetExtendedConfigProperties().Apply(this);

			// Поиск сервиса фрагрантики
			_parfumService = AppManager.GetService(typeof(ParfumService)) as ParfumService;
			if (_parfumService is null)
			{
				AppManager?.SendConfigurationError("Не найден сервис парфюмерии");
				return false;
			}
			return true;
		}
	}
}
