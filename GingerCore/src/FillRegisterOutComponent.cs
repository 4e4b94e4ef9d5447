/*
 * Posts an outgoing document by drawing free register entries from a StorService. It reloads the
 * service, checks stock for every product against the running total ordered, and rejects the
 * document with a list of shortages. When stock is sufficient, it takes one free register id per
 * unit ordered and writes a record linking that id to the document row. A transaction is used when
 * the connector supports one. It then marks the document as registered and reloads the service
 * again so that its data reflect the new records.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
namespace GingerCore {
	[GingerCore.Config.ConfigDescription("Исполняемый компонент документа для распределения записей по регистру проведения c использование StorService")]
	public class FillRegisterOutComponent : GingerComponentBase, IGingerDocumentExecutableComponent {
		private GingerContext _execContext = new GingerContext();
		public IGingerDocument Document { get; private set; }
		public GingerContext ExecuteContext { get { return _execContext; } }
		public bool ExecuteResult { get; private set; }
		#region Settings
		[GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigCommand))]
		[GingerCore.Config.ConfigCommandMethod(GingerCore.CommandMethod.select)]
		[GingerCore.PropertyDisplayName("Команда получения записей")]
		[GingerCore.PropertyDescription("Получение записей документа.")]
		public int GetDocumentRows
        {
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
		[GingerCore.Config.Configurable]
		[GingerCore.PropertyDisplayName("Поле - код номенклатуры")]
        public string ContextProductID
        {
            get;
            set;
        }
		[GingerCore.Config.Configurable]
		[GingerCore.PropertyDisplayName("Поле - название номенклатуры")]
		public string ContextProductName {
			get;
			set;
		}
		[GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigService))]
		[GingerCore.Config.SelectType(typeof(StorService))]
		[GingerCore.PropertyDisplayName("Сервис склада")]
		[GingerCore.PropertyDescription("Производит презагрузку данных склада до и после проведения")]
		[GingerCore.Config.ConfigOptional]
		[GingerCore.Config.ConfigDisposable(0)]
		public int StorServiceID {
			get;
			set;
		}
		[GingerCore.Config.Configurable(typeof(GingerCore.Config.ConfigCommand))]
		[GingerCore.Config.ConfigCommandMethod(GingerCore.CommandMethod.execute)]
		[GingerCore.PropertyDisplayName("Команда записи в регистр")]
		public int AddRegistryCommandID {
			get;
			set;
		}
		[GingerCore.Config.Configurable]
		[GingerCore.PropertyDisplayName("Параметр - код записи регистра")]
		public string ContextRegistryID {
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
		/// Reloads through StorServiceReloadCommandID with the document context when that command
		/// is configured, and otherwise calls the full Load.
		/// </summary>
		private void ReloadStorService(IStorService srv) {
			if (AppManager.ConfigManager.Commands.Exists(this.StorServiceReloadCommandID))
				srv.LoadByCommand(this.StorServiceReloadCommandID, this.Document.ValuesController.GetContext());
			else srv.Load();
		}
		public void Execute() {
			this.ExecuteResult = false;
			DataTable docRows = AppManager.ExecuteSelectCommand(this.GetDocumentRows, this.Document.ValuesController.GetContext());
			if (docRows == null) return;
			if (!AppManager.ExecuteCommand(this.ClearBeforeCommandID, this.Document.ValuesController.GetContext(),(IDbConnection)null)) return;
			// Without a StorService under StorServiceID the method returns before any check or
			// write, and ExecuteResult stays false.
			StorService storService = AppManager.GetService(this.StorServiceID) as StorService;
			if (storService == null) return;
			// Reloaded before checking remains, so the stock comparison uses current data.
			this.ReloadStorService(storService);
			List<string> shortageLines = new List<string>();
			// Running total per product id across rows, so several rows for the same product are
			// checked against the stock together.
			Dictionary<int, int> productTotals = new Dictionary<int, int>();
			
			for (int i = 0; i < docRows.Rows.Count; i++) {
                int productId = ValueUtils.ValueAsInteger(docRows.Rows[i][this.ContextProductID], 0);
                int quantaty = ValueUtils.ValueAsInteger(docRows.Rows[i][this.ContextQuantaty], 0);
				int productTotal;
				// TryGetValue leaves productTotal at 0 for a product seen for the first time.
				productTotals.TryGetValue(productId, out productTotal);
				productTotal += quantaty;
				productTotals[productId] = productTotal;
				// For example, rows for product 5 with quantities 4 and 3 and stock 6: the first
				// row's total of 4 passes; the second's total of 7 exceeds 6 and adds a line
				// showing 7 ordered and 6 in stock.
				if (storService.GetProductRemains(productId) < productTotal) {
					shortageLines.Add(docRows.Rows[i][this.ContextProductName].ToString() + " выписано: " + productTotal.ToString() + " шт., в наличии: " 
						+ storService.GetProductRemains(productId).ToString() + "шт.");
				}
			}
			// Any shortage stops the posting before the register is touched. All shortage lines
			// are sent together in one critical message, separated by CRLF.
			if (shortageLines.Count > 0) {
				StringBuilder msg = new StringBuilder();
				msg.Append("Не хватает: \r\n");
				for (int ii = 0; ii < shortageLines.Count; ii++) {
					if (ii > 0) msg.Append("\r\n");
					msg.Append(shortageLines[ii]);
				}
				AppManager.SendMessage(msg.ToString(), this.GetDisplayName(), MessageLevel.critical,false, false);
				DataUtils.EmptyDataTable(docRows);
				docRows.Dispose();
				return;
			}
			IDataConnector connector = AppManager.GetDataConnectorOfCommand(this.AddRegistryCommandID);
			using (IDbConnection transConnection = connector.GetConnection()) {
				transConnection.Open();
				if (connector.TransactionSupported) {
					using (IDbTransaction transaction = transConnection.BeginTransaction()) {
						for (int i = 0; i < docRows.Rows.Count; i++) {
							int productId = ValueUtils.ValueAsInteger(docRows.Rows[i][this.ContextProductID], 0);
                            int quantaty = ValueUtils.ValueAsInteger(docRows.Rows[i][this.ContextQuantaty], 0);
                            int rowId = ValueUtils.ValueAsInteger(docRows.Rows[i][this.ContextRowID], 0);
							// Each unit ordered needs its own register id, so quantity 3 takes
							// three ids from OutFreeRegistryID, one per loop pass.
							for (int j = 0; j < quantaty; j++) {
								long regId = storService.OutFreeRegistryID(productId);
								// A register id of 0 means no free entry was found; the
								// transaction is rolled back and the service is reloaded.
								if (regId == 0) {
									AppManager.SendMessage("Не удалось определить свободный элемент", this.GetDisplayName(), MessageLevel.critical, false, false);
									transaction.Rollback();
									this.ReloadStorService(storService);
									transConnection.Close();
									transConnection.Dispose();
									DataUtils.EmptyDataTable(docRows);
									docRows.Dispose();
									return;
								}
								// A fresh context per unit carries only the register id and the
								// row id. Other document row fields are not passed to the insert
								// command.
								GingerContext context = new GingerContext();
								context.Add(this.ContextRegistryID, regId);
								context.Add(this.ContextRowID, rowId);
								if (!AppManager.ExecuteCommand(this.AddRegistryCommandID, context, transaction)) {
									AppManager.SendMessage("Не удалось записать свободный элемент", this.GetDisplayName(), MessageLevel.critical, false, false);
									transaction.Rollback();
									this.ReloadStorService(storService);
									transConnection.Close();
									transConnection.Dispose();
									DataUtils.EmptyDataTable(docRows);
									docRows.Dispose();
									return;
								}
							}
						}
						// The commit covers every register record of the document. The
						// mark-registered command runs afterwards on its own connection.
						transaction.Commit();
					}
				} else {
					// Without transaction support, each command runs on the connection alone and
					// nothing is rolled back on failure. In this branch the service is not
					// reloaded before returning.
					for (int i = 0; i < docRows.Rows.Count; i++) {
                        int productId = ValueUtils.ValueAsInteger(docRows.Rows[i][this.ContextProductID], 0);
						int quantaty = ValueUtils.ValueAsInteger(docRows.Rows[i][this.ContextQuantaty], 0);
                        int rowId = ValueUtils.ValueAsInteger(docRows.Rows[i][this.ContextRowID], 0);
						for (int j = 0; j < quantaty; j++) {
							long regId = storService.OutFreeRegistryID(productId);
							if (regId == 0) {
								AppManager.SendMessage("Не удалось определить свободный элемент", this.GetDisplayName(), MessageLevel.critical, false, false);
								transConnection.Close();
								transConnection.Dispose();
								DataUtils.EmptyDataTable(docRows);
								docRows.Dispose();
								return;
							}
							GingerContext context = new GingerContext();
							context.Add(this.ContextRegistryID, regId);
							context.Add(this.ContextRowID, rowId);
							if (!AppManager.ExecuteCommand(this.AddRegistryCommandID, context, transConnection)) {
								AppManager.SendMessage("Не удалось записать свободный элемент", this.GetDisplayName(), MessageLevel.critical, false, false);
								transConnection.Close();
								transConnection.Dispose();
								DataUtils.EmptyDataTable(docRows);
								docRows.Dispose();
								return;
							}
						}
					}
				}
				transConnection.Close();
				transConnection.Dispose();
			}
			DataUtils.EmptyDataTable(docRows);
			docRows.Dispose();
			// ExecuteResult depends only on this command. The reload that follows runs whether it
			// succeeded or not.
			this.ExecuteResult = AppManager.ExecuteCommand(this.SetRegisteredDocumentCommandID, this.Document.ValuesController.GetContext(),(IDbConnection)null);
			this.ReloadStorService(storService);
		}
		public void SetDocument(IGingerDocument value) {
			this.Document = value;
		}
		protected override bool InitInstanceProperties() {
			return true;
		}
	}
}
