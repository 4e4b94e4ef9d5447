/*
 * Posts a document's rows into a register. It reads the document rows and their CIS code rows with
 * select commands, clears the register entries for the document, and then writes register records
 * on one connection. A transaction is used when the connector supports one. A row that has codes
 * gets one record per code, and the number of codes must equal the row's quantity. A row without
 * codes gets as many records as its quantity. After a successful write it runs the command that
 * marks the document as registered and reloads the optional stock service.
 */
using System;
using System.Data;
using System.Linq;
namespace GingerCore {
	[GingerCore.Config.ConfigDescription("Исполняемый компонент документа для распределения записей по регистру проведения")]
	public class FillRegisterComponent : GingerComponentBase, IGingerDocumentExecutableComponent {
		/// <summary>
		/// Returned by ExecuteContext; this class never adds anything to it.
		/// </summary>
		private GingerContext _execContext = new GingerContext();
		public IGingerDocument Document { get; private set; }
		public GingerContext ExecuteContext { get { return _execContext; } }
		public bool ExecuteResult { get; private set; }
		#region Settings
		[GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigCommand))]
		[GingerCore.Config.ConfigCommandMethod(GingerCore.CommandMethod.select)]
		[GingerCore.PropertyDisplayName("Команда получения записей")]
		[GingerCore.PropertyDescription("Получение записей документа.")]
		public int GetRowsCommandID {
			get;
			set;
		}
		[GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigCommand))]
		[GingerCore.Config.ConfigCommandMethod(GingerCore.CommandMethod.execute)]
		[GingerCore.PropertyDisplayName("Команда очистки регистра")]
		[GingerCore.PropertyDescription("Предварительная команда очистки в регистре записей этого документа")]
		public int ClearBeforeCommandID {
			get;
			set;
		}
		[GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigCommand))]
		[GingerCore.Config.ConfigCommandMethod(GingerCore.CommandMethod.execute)]
		[GingerCore.PropertyDisplayName("Команда добавления БЕЗ CIS")]
		[GingerCore.PropertyDescription("Команда добавления записи в регистр без CIS")]
		public int AddRegistryCommandID {
			get;
			set;
		}
		[GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigCommand))]
		[GingerCore.Config.ConfigCommandMethod(GingerCore.CommandMethod.execute)]
		[GingerCore.PropertyDisplayName("Команда добавления C CIS")]
		[GingerCore.PropertyDescription("Команда добавления записи в регистр с указанием CIS")]
		public int AddRegistryWithCISCommandID {
			get;
			set;
		}
		[GingerCore.Config.Configurable]
		[GingerCore.PropertyDisplayName("Параметр - код записи")]
		public string ContextRowID {
			get;
			set;
		}
		[GingerCore.Config.Configurable]
		[GingerCore.PropertyDisplayName("Поле - количество")]
		public string ContextQuantaty {
			get;
			set;
		}
		[GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigCommand))]
		[GingerCore.Config.ConfigCommandMethod(GingerCore.CommandMethod.execute)]
		[GingerCore.PropertyDisplayName("Команда отметки проведения")]
		[GingerCore.PropertyDescription("Устанавливает отметку проведено на документ")]
		public int SetRegisteredDocumentCommandID {
			get;
			set;
		}
		[GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigCommand))]
		[GingerCore.Config.ConfigCommandMethod(GingerCore.CommandMethod.select)]
		[GingerCore.PropertyDisplayName("Команда получения CIS")]
		[GingerCore.PropertyDescription("Получить CIS привязанные к документу")]
		public int GetCISByDocCommandID {
			get;
			set;
		}
		[GingerCore.Config.Configurable]
		[GingerCore.PropertyDisplayName("Поле - CIS")]
		public string ContextCIS {
			get;
			set;
		}
		[GingerCore.Config.Configurable]
		[GingerCore.PropertyDisplayName("Поле - Код записи родителя CIS")]
		public string ContextCISParentRowID {
			get;
			set;
		}
		[GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigService))]
		[GingerCore.Config.SelectType(typeof(GingerCore.IStorService))]
		[GingerCore.PropertyDisplayName("Сервис склада")]
		[GingerCore.PropertyDescription("Производит презагрузку данных склада после проведения")]
		[GingerCore.Config.ConfigOptional]
		[GingerCore.Config.ConfigDisposable(0)]
		public int StorServiceID {
			get;
			set;
		}
		[GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigCommand))]
		[GingerCore.Config.ConfigCommandMethod(GingerCore.CommandMethod.select)]
		[GingerCore.PropertyDisplayName("Команда обновления склада")]
		[GingerCore.PropertyDescription("Рекомендуемая команада получения записей регистра для обновления данных сервиса склада только для товаров связанных с документом")]
		public int StorServiceReloadCommandID {
			get;
			set;
		}
		[GingerCore.Config.Configurable]
		[GingerCore.PropertyDefaultValue(false)]
		public bool LockOnRegistered {
			get;
			set;
		}
		#endregion
		/// <summary>
		/// ExecuteResult starts false and becomes true only through the final mark-registered
		/// command. Every early return therefore leaves it false.
		/// </summary>
		public void Execute() {
			this.ExecuteResult = false;
			DataTable docRows = AppManager.ExecuteSelectCommand(this.GetRowsCommandID, this.Document.ValuesController.GetContext());
			// The codes table is read before the rows result is checked, so both select commands
			// run even when the first one returns null.
			DataTable docRowsCIS = AppManager.ExecuteSelectCommand(GetCISByDocCommandID, this.Document.ValuesController.GetContext());
			if (docRows == null)
				return;
			// All four configured columns are checked before anything is written. A missing column
			// reports a configuration error and stops before the clear command.
			if (docRows.Columns.IndexOf(this.ContextRowID) < 0) {
				AppManager.SendConfigurationError("Поле '" + this.ContextRowID + "' не найдено в таблице записей");
				return;
			}
			if (docRows.Columns.IndexOf(this.ContextQuantaty) < 0) {
				AppManager.SendConfigurationError("Поле '" + this.ContextQuantaty + "' не найдено в таблице записей");
				return;
			}
			if (docRowsCIS == null)
				return;
			if (docRowsCIS.Columns.IndexOf(this.ContextCIS) < 0) {
				AppManager.SendConfigurationError("Поле '" + this.ContextCIS + "' не найдено в таблице записей кодов");
				return;
			}
			if (docRowsCIS.Columns.IndexOf(this.ContextCISParentRowID) < 0) {
				AppManager.SendConfigurationError("Поле '" + this.ContextCISParentRowID + "' не найдено в таблице записей кодов");
				return;
			}
			// The clear command must succeed before any records are added, so a second posting
			// doesn't duplicate entries from an earlier one.
			if (!AppManager.ExecuteCommand(this.ClearBeforeCommandID, this.Document.ValuesController.GetContext(), (IDbConnection)null))
				return;
			// The connection and transaction come from AddRegistryCommandID's connector.
			// AddRegistryWithCISCommandID is run on the same connection, so both commands must
			// target that data source.
			IDataConnector connector = AppManager.GetDataConnectorOfCommand(this.AddRegistryCommandID);
			if (connector == null) {
				AppManager.SendConfigurationError("Не найден коннектор для команды записи в регистр");
				return;
			}
			using (IDbConnection transConnection = connector.GetConnection()) {
				transConnection.Open();
				if (connector.TransactionSupported) {
					using (IDbTransaction transaction = transConnection.BeginTransaction()) {
						for (int i = 0; i < docRows.Rows.Count; i++) {
							// ValueUtils.ValueAsInteger is given 0 as its second argument. A
							// quantity read as 0 or less adds no records in the branch without
							// codes.
							int quantaty = ValueUtils.ValueAsInteger(docRows.Rows[i][this.ContextQuantaty], 0);
							int rowId = ValueUtils.ValueAsInteger(docRows.Rows[i][this.ContextRowID], 0);
							
							// Builds a DataTable filter expression such as "ParentRowID = 17".
							// rowId is an int, so the expression is always a plain numeric
							// comparison.
							DataRow[] cisRows = docRowsCIS.Select(this.ContextCISParentRowID + " = " + rowId.ToString());
							if(cisRows.Length > 0)
							{
								// For example, a row with quantity 3 and three code rows gives
								// three records, each built from one code row's context. With two
								// code rows, the branch below rejects the whole document instead.
								if (cisRows.Length.Equals(quantaty))
								{
									for (int j = 0; j < cisRows.Length; j++)
									{
										if(!AppManager.ExecuteCommand(this.AddRegistryWithCISCommandID, new GingerContext(cisRows[j]), transaction))
										{
											// A failed insert rolls back every record written for
											// the document so far, and the in-memory tables are
											// emptied before returning.
											transaction.Rollback();
											transConnection.Close();
											DataUtils.EmptyDataTable(docRows);
											DataUtils.EmptyDataTable(docRowsCIS);
											return;
										}
									}
								}
								else
								{
									//ошибка несоответствия количества и количества кодов в перечне документа
									AppManager.SendMessage("Запись " + rowId.ToString() + " количество кодов=" + cisRows.Length.ToString() + " количество в накладной=" + quantaty.ToString(), this.GetDisplayName(), MessageLevel.critical, false, false);
									transaction.Rollback();
									transConnection.Close();
									transConnection.Dispose();
									DataUtils.EmptyDataTable(docRows);
									DataUtils.EmptyDataTable(docRowsCIS);
									return;
								}
							}
							else
							{
								// With no codes, the same command runs quantity times with the
								// document row as context. Quantity 3 gives three identical insert
								// calls.
								for (int j = 0; j < quantaty; j++)
								{
									if(!AppManager.ExecuteCommand(this.AddRegistryCommandID, new GingerContext(docRows.Rows[i]), transaction))
									{
										transaction.Rollback();
										transConnection.Close();
										DataUtils.EmptyDataTable(docRows);
										DataUtils.EmptyDataTable(docRowsCIS);
										return;
									}
								}
							}
						}
						// Committed only after every row has been processed; the mark-registered
						// command below runs outside this transaction.
						transaction.Commit();
					}
				}
				else
				{
					// This branch repeats the transactional logic but passes the connection to
					// each command, so nothing is rolled back when a command fails or a count
					// doesn't match.
					for (int i = 0; i < docRows.Rows.Count; i++)
					{
						int quantaty = ValueUtils.ValueAsInteger(docRows.Rows[i][this.ContextQuantaty], 0);
						int rowId = ValueUtils.ValueAsInteger(docRows.Rows[i][this.ContextRowID], 0);
						DataRow[] cisRows = docRowsCIS.Select(this.ContextCISParentRowID + " = " + rowId.ToString());
						if(cisRows.Length > 0)
						{
							if (cisRows.Length.Equals(quantaty))
							{
								for (int j = 0; j < cisRows.Length; j++)
								{
									if(!AppManager.ExecuteCommand(this.AddRegistryWithCISCommandID, new GingerContext(cisRows[j]), transConnection))
									{
										transConnection.Close();
										DataUtils.EmptyDataTable(docRows);
										DataUtils.EmptyDataTable(docRowsCIS);
										return;
									}
								}
							}
							else
							{
								//ошибка несоответствия количества и количества кодов в перечне документа
								AppManager.SendMessage("Запись " + rowId.ToString() + " количество кодов=" + cisRows.Length.ToString() + " количество в накладной=" + quantaty.ToString(), this.GetDisplayName(), MessageLevel.critical, false, false);
								transConnection.Close();
								transConnection.Dispose();
								DataUtils.EmptyDataTable(docRows);
								DataUtils.EmptyDataTable(docRowsCIS);
								return;
							}
							
						}
						else
						{
							for (int j = 0; j < quantaty; j++)
							{
								if(!AppManager.ExecuteCommand(this.AddRegistryCommandID, new GingerContext(docRows.Rows[i]), transConnection))
								{
									transConnection.Close();
									DataUtils.EmptyDataTable(docRows);
									DataUtils.EmptyDataTable(docRowsCIS);
									return;
								}
							}
						}
						
					}
				}
				transConnection.Close();
			}
			DataUtils.EmptyDataTable(docRows);
			DataUtils.EmptyDataTable(docRowsCIS);
			// The result reflects only this command. The stock reload below runs whether it
			// succeeded or not.
			this.ExecuteResult = AppManager.ExecuteCommand(this.SetRegisteredDocumentCommandID, this.Document.ValuesController.GetContext(), (IDbConnection)null);
			// The stock service is optional. When StorServiceReloadCommandID exists, only the data
			// selected by that command is reloaded; otherwise the whole service reloads.
			if (AppManager.ConfigManager.Services.Exists(this.StorServiceID)) {
				IStorService storService = AppManager.GetService(this.StorServiceID) as IStorService;
				if (storService != null) {
					if (AppManager.ConfigManager.Commands.Exists(this.StorServiceReloadCommandID))
						storService.LoadByCommand(this.StorServiceReloadCommandID, this.Document.ValuesController.GetContext());
					else
						storService.Load();
				}
			}
		}
		public void SetDocument(IGingerDocument value) {
			this.Document = value;
		}
		protected override bool InitInstanceProperties() {
			return true;
		}
	}
}
