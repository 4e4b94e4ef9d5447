/*
 * Builds, loads, opens, registers and deletes configured documents, and runs configured data
 * commands into ADO.NET DataTables through data connectors. A document type ID is looked up in
 * ConfigManager.Documents, and DocumentCreateEmpty makes the instance. That instance is then
 * attached with SetAppManager and filled either by New with a context or by SetDocumentID followed
 * by LoadData; views are shown, activated or closed through VisualComponentsManager. A command ID
 * is looked up in ConfigManager.Commands, gated by CheckCommandAvailable on its Locked flag, and
 * run by the connector named by its DataConnectorID. Most failures are reported through
 * SendMessage or SendConfigurationError and returned to the caller as null or false.
 */
namespace GingerCore
{
	public partial class GingerAppManager
	{
		/// <summary>
		/// Resolves the document type's configuration and instantiates its controller type by name
		/// through Factory. An empty ControllerTypeName yields a plain DocumentController. A
		/// missing configuration is reported and gives null, while a created object that does not
		/// implement IGingerDocument gives null with no message because of the as cast. The
		/// instance comes back without an app manager attached, so callers must run SetAppManager
		/// (directly or via DocumentFillEmpty) before loading it.
		/// </summary>
		public IGingerDocument DocumentCreateEmpty(int documentTypeID)
		{
			GingerCore.Config.ConfigDocument documentInfo = ConfigManager.Documents.Find(documentTypeID);
			if (documentInfo == null)
			{
				SendConfigurationError("Unable to find configuration for document with type #" + documentTypeID);
				return null;
			}
			if (string.IsNullOrEmpty(documentInfo.ControllerTypeName))
			{
				return new DocumentController();
			}
			return Factory.CreateObject(documentInfo.ControllerTypeName) as IGingerDocument;
		}

		/// <summary>
		/// Creates a new document through the add dialog. Flow: empty instance, attach to this
		/// manager, take the document's title values controller, pre-fill it from
		/// defaultValuesContext when given, and show the dialog. New then runs with the dialog's
		/// context. Null is returned when attaching fails, the user cancels, or New reports
		/// failure.
		/// </summary>
		public IGingerDocument DocumentProduceWithDialog(int documentTypeID, GingerContext defaultValuesContext = null)
		{
			IGingerDocument gingerDocument = DocumentCreateEmpty(documentTypeID);
			if (gingerDocument == null)
			{
				return null;
			}
			if (gingerDocument.SetAppManager(this, ConfigManager.Documents.Find(documentTypeID)))
			{
				ValueControllerSet valueControllerSet = gingerDocument.GetNewTitleValuesController();
				if (defaultValuesContext != null)
				{
					valueControllerSet.SetContextValues(defaultValuesContext);
				}
				if (VisualComponentsManager.ExecuteValuesDialog(valueControllerSet, gingerDocument.GetDisplayName(), gingerDocument.GetDescription(), InputDialogType.add))
				{
					if (gingerDocument.New(valueControllerSet.GetContext()))
					{
						return gingerDocument;
					}
					return null;
				}
			}
			return null;
		}

		/// <summary>
		/// Creates a new record by running a scalar command and then opens it as a document. The
		/// command must exist and not be Locked; this check shows no message. The dialog edits the
		/// command's parameters, and the scalar result becomes the document ID for SetDocumentID
		/// and LoadData. A cancelled dialog, a null or DBNull result, or a failed load all yield
		/// null.
		/// </summary>
		public IGingerDocument DocumentProduceWithDialog(int documentTypeID, int createDocumentScalarCommandID, GingerContext defaultValuesContext = null)
		{
			IGingerDocument gingerDocument = DocumentCreateEmpty(documentTypeID);
			if (gingerDocument == null)
			{
				return null;
			}
			if (!CheckCommandAvailable(createDocumentScalarCommandID))
			{
				return null;
			}
			if (gingerDocument.SetAppManager(this, ConfigManager.Documents.Find(documentTypeID)))
			{
				ValueControllerSet valuesControllerForCommandParameters = GetValuesControllerForCommandParameters(ConfigManager.Commands.Find(createDocumentScalarCommandID), defaultValuesContext);
				if (defaultValuesContext != null)
				{
					valuesControllerForCommandParameters.SetContextValues(defaultValuesContext);
				}
				// ExecuteScalar runs only when the dialog is confirmed; on cancel obj stays null
				// and the check below ends the method.
				object obj = VisualComponentsManager.ExecuteValuesDialog(valuesControllerForCommandParameters, gingerDocument.GetDisplayName(), gingerDocument.GetDescription(), InputDialogType.add) ? ExecuteScalar(createDocumentScalarCommandID, valuesControllerForCommandParameters.GetContext()) : null;
				if (!ValueUtils.IsNullOrDBNull(obj))
				{
					if (gingerDocument.SetDocumentID(obj) && gingerDocument.LoadData())
					{
						return gingerDocument;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Makes a new document straight from an existing context with no dialog. The fresh
		/// instance is passed directly to New, and null is returned when creation or New fails.
		/// </summary>
		public IGingerDocument DocumentProduceFromContext(int documentTypeID, GingerContext context)
		{
			IGingerDocument gingerDocument = DocumentCreateEmpty(documentTypeID);
			if (gingerDocument == null)
			{
				return null;
			}
			if (gingerDocument.New(context))
			{
				return gingerDocument;
			}
			return null;
		}

		/// <summary>
		/// Opens an existing document by ID without showing it. DocumentFillEmpty attaches the
		/// manager, sets the ID and loads the data; null is returned on the first failing step.
		/// </summary>
		public IGingerDocument DocumentLoad(int documentTypeID, object docID)
		{
			IGingerDocument gingerDocument = DocumentCreateEmpty(documentTypeID);
			if (gingerDocument == null)
			{
				return null;
			}
			if (!DocumentFillEmpty(gingerDocument, docID))
			{
				return null;
			}
			return gingerDocument;
		}

		/// <summary>
		/// Deletes a document only after four gates pass in this order: AllowDelete, the user's
		/// confirmation dialog, the document's own CheckBeforeDelete, and Delete itself. The method
		/// returns false at the first gate that fails, so CheckBeforeDelete never runs if the user
		/// declines.
		/// </summary>
		public bool DeleteDocument(IGingerDocument doc)
		{
			if (doc == null)
			{
				return false;
			}
			if (!doc.AllowDelete)
			{
				return false;
			}
			if (!VisualComponentsManager.ConfirmDeleteDialog(doc))
			{
				return false;
			}
			if (!doc.CheckBeforeDelete())
			{
				return false;
			}
			if (!doc.Delete())
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Any open view of the document is closed first, when a visual manager exists, and then a
		/// fresh instance is fetched through GetDocument for deletion. The view stays closed even
		/// if the document is not found or the deletion is later declined. A missing document
		/// produces a warning message and false.
		/// </summary>
		public bool DeleteDocument(int documentTypeID, object documentID)
		{
			if (VisualComponentsManager != null)
			{
				VisualComponentsManager.CloseDocument(documentTypeID, documentID);
			}
			IGingerDocument document = GetDocument(documentTypeID, documentID);
			if (document == null)
			{
				SendMessage("Документ не найден!", "Ошибка", MessageLevel.warning, false, false);
				return false;
			}
			return DeleteDocument(document);
		}

		public bool RefreshDocument(IGingerDocument doc)
		{
			if (doc == null)
			{
				return false;
			}
			// Short-circuit order matters here: SaveData is tried only for unsaved documents, and
			// the continue prompt appears only when that save fails. Declining the prompt keeps
			// the unsaved state and returns false; accepting discards the changes by reloading.
			if (doc.NotSaved && !doc.SaveData() && !VisualComponentsManager.ConfirmToContinueDialog("Возможно есть изменения, которые не удается сохранить. В случае продолжения они будут потеряны", MessageLevel.warning))
			{
				return false;
			}
			return doc.LoadData();
		}

		/// <summary>
		/// Shared fill step for an empty instance. The app manager is attached only when none is
		/// set yet, using the document's own DocumentTypeID for the configuration. SetDocumentID
		/// and LoadData then run in order, and false is returned at the first step that fails.
		/// </summary>
		private bool DocumentFillEmpty(IGingerDocument doc, object documentID)
		{
			if (doc.AppManager == null)
			{
				if (!doc.SetAppManager(this, ConfigManager.Documents.Find(doc.DocumentTypeID)))
				{
					return false;
				}
			}
			if (!doc.SetDocumentID(documentID))
			{
				return false;
			}
			if (!doc.LoadData())
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Fetches a loaded document by type and ID. When the type names a document service
		/// (DocumentServiceID above 0) that is an IDocumentsManager, a non-null document from that
		/// service is returned as is, with no LoadData here. Otherwise the method falls back to a
		/// new instance that is attached, given the ID and loaded. An unknown type is reported and
		/// gives null.
		/// </summary>
		public IGingerDocument GetDocument(int documentTypeID, object documentID)
		{
			GingerCore.Config.ConfigDocument configDocument = ConfigManager.Documents.Find(documentTypeID);
			if (configDocument == null)
			{
				SendConfigurationError("Unkown document type #" + documentTypeID);
				return null;
			}
			if (configDocument.DocumentServiceID > 0)
			{
				IDocumentsManager documentsManager = GetService(configDocument.DocumentServiceID) as IDocumentsManager;
				if (documentsManager != null)
				{
					IGingerDocument document = documentsManager.GetDocument(documentID);
					if (document != null)
					{
						return document;
					}
				}
			}
			IGingerDocument gingerDocument = DocumentCreateEmpty(documentTypeID);
			if (gingerDocument == null)
			{
				return null;
			}
			if (!gingerDocument.SetAppManager(this, ConfigManager.Documents.Find(documentTypeID)))
			{
				return null;
			}
			if (!gingerDocument.SetDocumentID(documentID))
			{
				return null;
			}
			if (!gingerDocument.LoadData())
			{
				return null;
			}
			return gingerDocument;
		}

		/// <summary>
		/// An existing view of the same document is activated and nothing is reloaded. Otherwise
		/// the document is fetched and shown. A document that cannot be fetched is skipped with no
		/// message of its own here.
		/// </summary>
		public void OpenDocument(int documentTypeID, object documentID)
		{
			if (VisualComponentsManager.ActivateDocument(documentTypeID, documentID))
			{
				return;
			}
			IGingerDocument document = GetDocument(documentTypeID, documentID);
			if (document != null)
			{
				VisualComponentsManager.ShowDocument(document);
			}
		}

		public void OpenDocument(int documentTypeID, object documentID, int childConfigID, object childKeyValue)
		{
			OpenDocument(documentTypeID, documentID);
			// The row lookup runs after the open attempt whether or not the document could be
			// opened or shown.
			VisualComponentsManager.LocateRowInDocument(documentTypeID, documentID, childConfigID, childKeyValue);
		}

		/// <summary>
		/// Runs registration for a document and treats an already registered document as success.
		/// Unless leaveVisible is set, any visible views of it are closed first. Documents that do
		/// not implement IRegisterable count as success with nothing done, and only a document that
		/// cannot be fetched, or a failing Register call, returns false.
		/// </summary>
		public bool DocumentRegister(int documetTypeID, object documentID, bool leaveVisible = false)
		{
			if (VisualComponentsManager != null && !leaveVisible && VisualComponentsManager.FindVisibleDocument(documetTypeID, documentID).Length != 0)
			{
				VisualComponentsManager.CloseDocument(documetTypeID, documentID);
			}
			IGingerDocument document = GetDocument(documetTypeID, documentID);
			if (document == null)
			{
				return false;
			}
			if (document is IRegisterable)
			{
				IRegisterable registerable = document as IRegisterable;
				if (registerable.IsRegistered())
				{
					return true;
				}
				return registerable.Register();
			}
			return true;
		}

		public void FindDocument(string documentTypeID)
		{
			int valueToSet;
			int typeID;
			// The integer prompt, which defaults to 0, comes first in the && chain, so it appears
			// even when documentTypeID is not a number. The entered value is passed as a boxed int
			// document ID.
			if (VisualComponentsManager.EditInteger(0, "Открыть документ", "Введите внутренний номер документа", out valueToSet) && int.TryParse(documentTypeID, out typeID))
			{
				OpenDocument(typeID, valueToSet);
			}
		}

		/// <summary>
		/// Here cardID is a document type ID. The card is attached explicitly and then filled by
		/// DocumentFillEmpty. A newly loaded instance is shown rather than an existing view being
		/// activated, and any failing step ends silently.
		/// </summary>
		public void OpenCardDocument(int cardID, object keyValue)
		{
			IGingerDocument gingerDocument = DocumentCreateEmpty(cardID);
			if (gingerDocument == null)
			{
				return;
			}
			if (!gingerDocument.SetAppManager(this, ConfigManager.Documents.Find(cardID)))
			{
				return;
			}
			if (DocumentFillEmpty(gingerDocument, keyValue))
			{
				VisualComponentsManager.ShowDocument(gingerDocument);
			}
		}

		/// <summary>
		/// Opens the card configured for the item's reference book, keyed by the item's KeyValue.
		/// An item with no reference book, an unknown reference book configuration, or a CardID of
		/// 0 (no card configured) does nothing.
		/// </summary>
		public void OpenCardDocument(IReferenceItem item)
		{
			if (item.ReferenceBook == null)
			{
				return;
			}
			GingerCore.Config.ConfigReferenceBook configReferenceBook = ConfigManager.ReferenceBooks.Find(item.ReferenceBook.ConfigID);
			if (configReferenceBook != null && configReferenceBook.CardID != 0)
			{
				OpenCardDocument(configReferenceBook.CardID, item.KeyValue);
			}
		}

		/// <summary>
		/// Script entry point for opening a card. A configID that does not parse as an int is
		/// ignored silently. documentID is passed on as the original string and is not converted.
		/// </summary>
		[GingerCore.Config.ScriptableMethod("Открыть карточку для просмотра. Параметры configID, documentID")]
		public void OpenCardScriptExec(string configID, string documentID)
		{
			int result;
			if (int.TryParse(configID, out result))
			{
				OpenCardDocument(result, documentID);
			}
		}

		/// <summary>
		/// Lets the user pick a record and opens it in a card of the given type. The created
		/// instance must be a CardController or a subclass, or a configuration error is reported.
		/// When ReferenceBookID is above 0 the record is chosen from that reference book; otherwise
		/// it is chosen from the entity named by EntityID. The chosen item's Key becomes the
		/// document ID, and the card is shown only if selection and loading both succeed.
		/// </summary>
		public void OpenCard(string documentTypeID)
		{
			int result;
			if (!int.TryParse(documentTypeID, out result))
			{
				return;
			}
			IGingerDocument gingerDocument = DocumentCreateEmpty(result);
			if (gingerDocument == null)
			{
				return;
			}
			if (!ReflectionUtils.IsTypeOrSubClass(gingerDocument.GetType(), typeof(CardController), null))
			{
				SendConfigurationError(gingerDocument.GetType().ToString() + " is not a card");
				return;
			}
			CardController cardController = gingerDocument as CardController;
			if (!cardController.SetAppManager(this, ConfigManager.Documents.Find(result)))
			{
				return;
			}
			if (cardController.ReferenceBookID > 0)
			{
				CompaundItem selectedItem;
				if (SelectCompaundItem(cardController.ReferenceBookID, out selectedItem, null, null) && DocumentFillEmpty(cardController, selectedItem.Key))
				{
					VisualComponentsManager.ShowDocument(cardController);
				}
			}
			else
			{
				CompaundItem selectedItem;
				if (SelectEntity(cardController.EntityID, out selectedItem, null) && DocumentFillEmpty(cardController, selectedItem.Key))
				{
					VisualComponentsManager.ShowDocument(cardController);
				}
			}
		}

		/// <summary>
		/// Opens the card configured for a reference book after the user selects an item from it.
		/// The reference book, its CardID (0 means none) and the card's document configuration are
		/// each checked, and a missing one is reported. Because of the &amp;&amp; order below, the
		/// selection dialog appears only after SetAppManager succeeds, and the card is shown only
		/// after its ID is set and its data loaded.
		/// </summary>
		public void OpenDocumentFromReferenceBook(string referenceBookID)
		{
			int result;
			if (!int.TryParse(referenceBookID, out result))
			{
				return;
			}
			GingerCore.Config.ConfigReferenceBook configReferenceBook = ConfigManager.ReferenceBooks.Find(result);
			if (configReferenceBook == null)
			{
				SendConfigurationError("Unable to find reference book with id # " + result);
				return;
			}
			if (configReferenceBook.CardID == 0)
			{
				SendConfigurationError("'" + configReferenceBook.DisplayName + "' has no configured card");
				return;
			}
			GingerCore.Config.ConfigDocument configDocument = ConfigManager.Documents.Find(configReferenceBook.CardID);
			if (configDocument == null)
			{
				SendConfigurationError("Unable to find configuration card with id #" + configReferenceBook.CardID);
				return;
			}
			IGingerDocument gingerDocument = DocumentCreateEmpty(configReferenceBook.CardID);
			if (gingerDocument == null)
			{
				return;
			}
			CompaundItem selectedItem;
			if (gingerDocument.SetAppManager(this, configDocument) && SelectCompaundItem(result, out selectedItem, null, null) && gingerDocument.SetDocumentID(selectedItem.Key) && gingerDocument.LoadData())
			{
				VisualComponentsManager.ShowDocument(gingerDocument);
			}
		}

		/// <summary>
		/// Runs the close script configured for the document's type, passing the document's current
		/// values context. A script ID of 0, or an unknown type, means no script runs.
		/// </summary>
		public void ScriptCloseDocumentExecute(IGingerDocument document)
		{
			if (document == null)
			{
				return;
			}
			GingerCore.Config.ConfigDocument configDocument = ConfigManager.Documents.Find(document.DocumentTypeID);
			if (configDocument != null && configDocument.DocumentCloseScriptID != 0)
			{
				ExecuteScript(configDocument.DocumentCloseScriptID, document.ValuesController.GetContext());
			}
		}

		/// <summary>
		/// Same pattern as the close hook, but with the type's DocumentDeleteScriptID.
		/// </summary>
		public void ScriptDeleteDocumentExecute(IGingerDocument document)
		{
			if (document == null)
			{
				return;
			}
			GingerCore.Config.ConfigDocument configDocument = ConfigManager.Documents.Find(document.DocumentTypeID);
			if (configDocument != null && configDocument.DocumentDeleteScriptID != 0)
			{
				ExecuteScript(configDocument.DocumentDeleteScriptID, document.ValuesController.GetContext());
			}
		}

		/// <summary>
		/// Runs an executable component against a loaded document. The component is created from
		/// componentID, must implement IGingerDocumentExecutableComponent, and is bound to the
		/// document before any check. A component with LockOnRegistered refuses to run on a
		/// registered document. With no method name Execute runs; otherwise the named method is
		/// called by reflection with no arguments. The component's ExecuteResult is the return
		/// value.
		/// </summary>
		public bool ExecuteComponentByDocument(int documentTypeID, object documentID, int componentID, string method = null)
		{
			IGingerDocument gingerDocument = GetDocument(documentTypeID, documentID);
			if (gingerDocument == null)
			{
				SendMessage(string.Format("Не удалось получить документ с кодом типа {0} и идентификатором {1}", documentTypeID, documentID), ConfigManager.ConfigurationName, MessageLevel.critical, false, false);
				return false;
			}
			IGingerDocumentExecutableComponent gingerDocumentExecutableComponent = CreateComponent(componentID) as IGingerDocumentExecutableComponent;
			if (gingerDocumentExecutableComponent == null)
			{
				SendMessage(string.Format("Не удалось создать выполняемый компонент для документа {0} с конфигурацией {1}", documentID, componentID), ConfigManager.ConfigurationName, MessageLevel.critical, false, false);
				return false;
			}
			gingerDocumentExecutableComponent.SetDocument(gingerDocument);
			if (gingerDocumentExecutableComponent.LockOnRegistered && gingerDocument is IRegisterable && ((IRegisterable)gingerDocument).IsRegistered())
			{
				SendMessage(string.Format("Выполнение не допускается для проведенного документа"), gingerDocumentExecutableComponent.GetDisplayName(), MessageLevel.warning, false, false);
				return false;
			}
			try
			{
				if (string.IsNullOrWhiteSpace(method))
				{
					gingerDocumentExecutableComponent.Execute();
				}
				else
				{
					// GetMethod by name alone finds only public methods. An overloaded name raises
					// AmbiguousMatchException, and a method that needs parameters fails at Invoke;
					// both are reported by the catch below.
					System.Reflection.MethodInfo methodInfo = gingerDocumentExecutableComponent.GetType().GetMethod(method);
					if (methodInfo == null)
					{
						SendMessage(string.Format("Не удалось получить метод {0} компонента {1}", method, gingerDocumentExecutableComponent.GetDisplayName()), ConfigManager.ConfigurationName, MessageLevel.critical, false, false);
						return false;
					}
					methodInfo.Invoke(gingerDocumentExecutableComponent, null);
				}
			}
			catch (System.Exception ex)
			{
				SendMessage(ex, gingerDocumentExecutableComponent.GetDisplayName(), MessageLevel.critical);
			}
			// Exceptions are only reported, so the outcome after a failure depends on what
			// ExecuteResult held at that point.
			return gingerDocumentExecutableComponent.ExecuteResult;
		}

		public IHelperSuggestAcceptable GetActiveHelperSuggestAcceptableObject(string key)
		{
			return VisualComponentsManager.GetActiveHelperSuggestAcceptableObject(key);
		}

		public void ViewHelper(IHelper helper, VisualElementLocation location = VisualElementLocation.separate)
		{
			VisualComponentsManager.ShowHelper(helper, location);
		}

		/// <summary>
		/// An unknown component ID, which gives no helper, is ignored silently.
		/// </summary>
		public void HelperView(int componentID, VisualElementLocation location = VisualElementLocation.separate)
		{
			IHelper helper = Helpers.GetHelper(componentID);
			if (helper != null)
			{
				ViewHelper(helper, location);
			}
		}

		/// <summary>
		/// Hands out the connector's database connection and opens it on request. The connector
		/// must exist and be a database connector, which is reported otherwise. Only a connection
		/// in the Closed state is opened; any other state is returned as is. If Open throws, the
		/// error is reported and false is returned, while result still holds the unopened
		/// connection object.
		/// </summary>
		public bool ADOGetConnection(int connectorID, out System.Data.IDbConnection result, bool openConnection = true)
		{
			result = null;
			IDataConnector dataConnector = GetDataConnector(connectorID);
			if (dataConnector == null)
			{
				return false;
			}
			if (!dataConnector.IsDatabaseConnector)
			{
				SendConfigurationError(dataConnector.GetDisplayName() + " не является коннектором к БД");
				return false;
			}
			result = dataConnector.GetConnection();
			if (result == null)
			{
				return false;
			}
			if (openConnection && result.State == System.Data.ConnectionState.Closed)
			{
				try
				{
					result.Open();
				}
				catch (System.Exception ex)
				{
					SendMessage(ex, dataConnector.GetDisplayName(), MessageLevel.critical);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Resolves the connection from the command's DataConnectorID; cmd must not be null.
		/// </summary>
		public bool ADOGetConnection(GingerCore.Config.ConfigCommand cmd, out System.Data.IDbConnection result, bool openConnection = true)
		{
			return ADOGetConnection(cmd.DataConnectorID, out result, openConnection);
		}

		/// <summary>
		/// Appends the rows of a command's reader to table; existing rows are kept. Table columns
		/// are matched to reader fields by name. Computed columns (non-empty Expression) and
		/// columns the reader lacks keep their defaults. With useWaitUpdate a wait indicator wraps
		/// the load and is updated every 1000 rows: 2500 rows give updates at 1000 and 2000. The
		/// reader is closed and the indicator ended in the finally block even if a row fails.
		/// </summary>
		public bool ReadDataTable(GingerCore.Config.ConfigCommand cmdConfig, System.Data.DataTable table, GingerContext context, bool useWaitUpdate = false)
		{
			IDataConnector dataConnector = GetDataConnector(cmdConfig);
			if (dataConnector == null)
			{
				SendMessage("Коннектор для " + cmdConfig.DisplayName + " недоступен", "Ошибка доступа", MessageLevel.critical, false, false);
				return false;
			}
			System.Data.IDataReader dataReader = dataConnector.CreateReader(cmdConfig, context);
			if (dataReader == null)
			{
				SendMessage("Не удается прочитать данные с помошью " + cmdConfig.DisplayName, "Ошибка доступа", MessageLevel.critical, false, false);
				return false;
			}
			System.Collections.Generic.Dictionary<System.Data.DataColumn, int> ordinalByColumn = new System.Collections.Generic.Dictionary<System.Data.DataColumn, int>();
			for (int i = 0; i < table.Columns.Count; i++)
			{
				if (string.IsNullOrWhiteSpace(table.Columns[i].Expression))
				{
					int ordinal = -1;
					try
					{
						// GetOrdinal raises IndexOutOfRangeException for an unknown field name;
						// that case is turned into -1 so the column is skipped.
						ordinal = dataReader.GetOrdinal(table.Columns[i].ColumnName);
					}
					catch (System.IndexOutOfRangeException)
					{
						ordinal = -1;
					}
					if (ordinal >= 0)
					{
						ordinalByColumn.Add(table.Columns[i], ordinal);
					}
				}
			}
			int rowsSinceUpdate = 0;
			int loadedCount = 0;
			if (useWaitUpdate)
			{
				WaitBegin("Загрузка данных " + cmdConfig.DisplayName);
			}
			try
			{
				while (dataReader.Read())
				{
					System.Data.DataRow dataRow = table.NewRow();
					foreach (System.Data.DataColumn key in ordinalByColumn.Keys)
					{
						dataRow[key] = dataReader.GetValue(ordinalByColumn[key]);
					}
					table.Rows.Add(dataRow);
					if (useWaitUpdate)
					{
						rowsSinceUpdate++;
						loadedCount++;
						// The counter is reset rather than tested with a modulo, so the message
						// shows the running total loadedCount.
						if (rowsSinceUpdate >= 1000)
						{
							rowsSinceUpdate = 0;
							WaitUpdate(cmdConfig.DisplayName + " загружено записей:" + loadedCount);
						}
					}
				}
				// Reached only when every row was read, leaving all loaded rows Unchanged; on an
				// exception the finally block still closes the reader.
				table.AcceptChanges();
			}
			finally
			{
				dataReader.Close();
				dataReader.Dispose();
				if (useWaitUpdate)
				{
					WaitEnd();
				}
			}
			return true;
		}

		/// <summary>
		/// Upserts reader rows into table by its single primary key column; a table with zero or
		/// several key columns is rejected. A reader row whose key matches an existing row updates
		/// it; otherwise a new row is added. Table rows absent from the reader are left alone.
		/// Matched columns that are ReadOnly are made writable for the load and restored in the
		/// finally block.
		/// </summary>
		public bool RefreshDataTable(GingerCore.Config.ConfigCommand cmdConfig, System.Data.DataTable table, GingerContext context)
		{
			IDataConnector dataConnector = GetDataConnector(cmdConfig);
			if (dataConnector == null)
			{
				SendMessage("Коннектор для " + cmdConfig.DisplayName + " недоступен", "Ошибка доступа", MessageLevel.critical, false, false);
				return false;
			}
			if (table.PrimaryKey.Length != 1)
			{
				SendMessage("Таблица не имеет первичного ключа", "Недопустимый метод", MessageLevel.critical, false, false);
				return false;
			}
			System.Data.IDataReader dataReader = dataConnector.CreateReader(cmdConfig, context);
			if (dataReader == null)
			{
				SendMessage("Не удается прочитать данные с помошью " + cmdConfig.DisplayName, "Ошибка доступа", MessageLevel.critical, false, false);
				return false;
			}
			System.Data.DataColumn primaryKeyColumn = table.PrimaryKey[0];
			int primaryKeyOrdinal = -1;
			System.Collections.Generic.List<System.Data.DataColumn> readOnlyColumns = new System.Collections.Generic.List<System.Data.DataColumn>();
			System.Collections.Generic.Dictionary<System.Data.DataColumn, int> ordinalByColumn = new System.Collections.Generic.Dictionary<System.Data.DataColumn, int>();
			for (int i = 0; i < table.Columns.Count; i++)
			{
				if (!string.IsNullOrWhiteSpace(table.Columns[i].Expression))
				{
					continue;
				}
				// The key column is kept out of ordinalByColumn. Its ordinal serves only for
				// Rows.Find, so existing keys are never rewritten, and a reader without the key
				// field aborts the refresh.
				if (table.Columns[i].Equals(primaryKeyColumn))
				{
					try
					{
						primaryKeyOrdinal = dataReader.GetOrdinal(primaryKeyColumn.ColumnName);
					}
					catch (System.IndexOutOfRangeException)
					{
						SendMessage("В запросе на обновление не найдено поле первичного ключа", "Некорректный запрос", MessageLevel.critical, false, false);
						// The try/finally below has not been entered yet, so the reader must be
						// closed here by hand.
						dataReader.Close();
						dataReader.Dispose();
						return false;
					}
					continue;
				}
				int ordinal = -1;
				try
				{
					ordinal = dataReader.GetOrdinal(table.Columns[i].ColumnName);
				}
				catch (System.IndexOutOfRangeException)
				{
					ordinal = -1;
				}
				if (ordinal >= 0)
				{
					ordinalByColumn.Add(table.Columns[i], ordinal);
					if (table.Columns[i].ReadOnly)
					{
						readOnlyColumns.Add(table.Columns[i]);
						// Remembered in readOnlyColumns so the finally block can set ReadOnly
						// back.
						table.Columns[i].ReadOnly = false;
					}
				}
			}
			try
			{
				while (dataReader.Read())
				{
					object value = dataReader.GetValue(primaryKeyOrdinal);
					// Find searches on the table's primary key, which was checked above to be
					// exactly one column.
					System.Data.DataRow dataRow = table.Rows.Find(value);
					if (dataRow == null)
					{
						dataRow = table.NewRow();
						dataRow[primaryKeyColumn] = value;
					}
					foreach (System.Data.DataColumn key in ordinalByColumn.Keys)
					{
						dataRow[key] = dataReader.GetValue(ordinalByColumn[key]);
					}
					// Only a row made by NewRow above is still Detached and needs adding.
					if (dataRow.RowState == System.Data.DataRowState.Detached)
					{
						table.Rows.Add(dataRow);
					}
					// Accepting each row at once leaves refreshed and new rows Unchanged instead
					// of Modified or Added.
					dataRow.AcceptChanges();
				}
			}
			finally
			{
				dataReader.Close();
				dataReader.Dispose();
				foreach (System.Data.DataColumn item in readOnlyColumns)
				{
					item.ReadOnly = true;
				}
			}
			return true;
		}

		/// <summary>
		/// Reloads a table controller's data. With loadIfNotExists the controller comes from
		/// GetDataController; otherwise only an entry already in _dataControllersDict is used. A
		/// missing controller, or one that is not an IDataTableController, produces a warning and
		/// nothing is loaded.
		/// </summary>
		public void ReloadDataTableController(int controllerID, bool loadIfNotExists = false)
		{
			IDataTableController dataTableController = null;
			if (loadIfNotExists)
			{
				dataTableController = (GetDataController(controllerID, null) as IDataTableController);
			}
			else if (_dataControllersDict.ContainsKey(controllerID))
			{
				dataTableController = (_dataControllersDict[controllerID] as IDataTableController);
			}
			if (dataTableController == null)
			{
				SendMessage("Controller with ID #" + controllerID + " not found!", "Warning", MessageLevel.warning, false, false);
				return;
			}
			dataTableController.LoadData();
		}

		/// <summary>
		/// Returns the controller's row for a key found in contextWithNewKey under the controller's
		/// KeyFieldName. When the command set allows row refresh, only that row is selected by
		/// SelectRowCommand and its values are merged into the controller's table. Otherwise the
		/// whole controller reloads. Null is returned when the key is absent from the context, the
		/// select fails or finds nothing, or the key is still not found in the table.
		/// </summary>
		public System.Data.DataRow GetRowByNewKeyFromController(int controllerID, GingerContext contextWithNewKey)
		{
			IDataTableController dataTableController = GetDataController(controllerID, null) as IDataTableController;
			if (dataTableController == null)
			{
				return null;
			}
			if (!contextWithNewKey.Contains(dataTableController.KeyFieldName))
			{
				SendConfigurationError("В контексте исполнения команды нет '" + dataTableController.KeyFieldName + "'");
				return null;
			}
			object obj = contextWithNewKey[dataTableController.KeyFieldName];
			GingerCore.Config.ConfigCommandSet commandsSet = dataTableController.CommandsSet;
			if (commandsSet.AllowRefreshRow)
			{
				System.Data.DataTable dataTable = ExecuteSelectCommand(commandsSet.SelectRowCommand, new GingerContext(dataTableController.KeyFieldName, obj));
				if (dataTable == null)
				{
					return null;
				}
				if (dataTable.Rows.Count == 0)
				{
					dataTable.Dispose();
					return null;
				}
				DataUtils.InsertRowValues(dataTableController.Table, new GingerContext(dataTable.Rows[0]), true);
				// The temporary result table is emptied and disposed once its first row has been
				// merged.
				DataUtils.EmptyDataTable(dataTable);
				dataTable.Dispose();
			}
			else
			{
				dataTableController.LoadData();
			}
			return dataTableController.Table.Rows.Find(obj);
		}

		/// <summary>
		/// Removes the cached entry under controller.ConfigID only when it is this same controller
		/// by Equals; a different instance cached under that ID stays.
		/// </summary>
		public void RemoveControllerFromCashe(IDataController controller)
		{
			if (_dataControllersDict.ContainsKey(controller.ConfigID) && _dataControllersDict[controller.ConfigID].Equals(controller))
			{
				_dataControllersDict.Remove(controller.ConfigID);
			}
		}

		/// <summary>
		/// An ID of 0 always returns false with no message, even with showCheckMessage set. An
		/// unknown ID returns false and is reported only when showCheckMessage is true. Otherwise
		/// the answer comes from the command's Locked flag.
		/// </summary>
		public bool CheckCommandAvailable(int configCommandID, bool showCheckMessage = false)
		{
			if (configCommandID == 0)
			{
				return false;
			}
			GingerCore.Config.ConfigCommand configCommand = ConfigManager.Commands.Find(configCommandID);
			if (configCommand == null)
			{
				if (showCheckMessage)
				{
					SendConfigurationError("Command with id #" + configCommandID + " not found");
				}
				return false;
			}
			return CheckCommandAvailable(configCommand, showCheckMessage);
		}

		/// <summary>
		/// Only the Locked flag is checked, and a locked command is reported as a warning when
		/// showCheckMessage is set.
		/// </summary>
		public bool CheckCommandAvailable(GingerCore.Config.ConfigCommand cmd, bool showCheckMessage = false)
		{
			if (cmd.Locked)
			{
				if (showCheckMessage)
				{
					SendMessage("Command '" + cmd.DisplayName + "' is locked", cmd.DisplayName, MessageLevel.warning, false, false);
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// The command's Locked flag is not checked on this path; ExecuteContext checks it before
		/// calling in.
		/// </summary>
		public System.Data.DataTable ExecuteSelectCommand(int configCommandID, GingerContext context = null)
		{
			GingerCore.Config.ConfigCommand configCommand = ConfigManager.Commands.Find(configCommandID);
			if (configCommand == null)
			{
				SendMessage("Command with id #" + configCommandID + " not found", "Configuration error", MessageLevel.critical, false, false);
				return null;
			}
			return ExecuteSelectCommand(configCommand, context);
		}

		/// <summary>
		/// A null context is replaced by an empty GingerContext, so the connector always receives
		/// one.
		/// </summary>
		public System.Data.DataTable ExecuteSelectCommand(GingerCore.Config.ConfigCommand cmdInfo, GingerContext context = null)
		{
			IDataConnector dataConnector = GetDataConnector(cmdInfo.DataConnectorID);
			if (dataConnector == null)
			{
				SendMessage("Data connector with id #" + cmdInfo.DataConnectorID + " not found", "Configuration error", MessageLevel.critical, false, false);
				return null;
			}
			if (context == null)
			{
				return dataConnector.SelectTable(cmdInfo, new GingerContext());
			}
			return dataConnector.SelectTable(cmdInfo, context);
		}

		/// <summary>
		/// Asks the connector's SelectTableEmpty for the command, with no context. A missing
		/// connector is reported and gives null.
		/// </summary>
		public System.Data.DataTable ExecuteSelectCommandEmpty(GingerCore.Config.ConfigCommand cmdInfo)
		{
			IDataConnector dataConnector = GetDataConnector(cmdInfo.DataConnectorID);
			if (dataConnector == null)
			{
				SendMessage("Data connector with id #" + cmdInfo.DataConnectorID + " not found", "Configuration error", MessageLevel.critical, false, false);
				return null;
			}
			return dataConnector.SelectTableEmpty(cmdInfo);
		}

		public System.Data.DataTable ExecuteSelectCommandEmpty(int configCommandID)
		{
			GingerCore.Config.ConfigCommand configCommand = ConfigManager.Commands.Find(configCommandID);
			if (configCommand == null)
			{
				SendMessage("Command with id #" + configCommandID + " not found", "Configuration error", MessageLevel.critical, false, false);
				return null;
			}
			return ExecuteSelectCommandEmpty(configCommand);
		}

		/// <summary>
		/// Runs a select and turns its first row into outputContext; any further rows are ignored.
		/// outputContext is never null, since every failure path assigns an empty context. A locked
		/// command, a failed select and an empty result all return false. The result table is
		/// disposed after the context is built from it.
		/// </summary>
		public bool ExecuteContext(GingerCore.Config.ConfigCommand cmdInfo, out GingerContext outputContext, GingerContext inputContext = null)
		{
			if (!CheckCommandAvailable(cmdInfo))
			{
				outputContext = new GingerContext();
				return false;
			}
			System.Data.DataTable dataTable = ExecuteSelectCommand(cmdInfo, inputContext);
			if (dataTable == null)
			{
				outputContext = new GingerContext();
				return false;
			}
			if (dataTable.Rows.Count == 0)
			{
				outputContext = new GingerContext();
				return false;
			}
			outputContext = new GingerContext(dataTable.Rows[0]);
			dataTable.Dispose();
			return true;
		}

		/// <summary>
		/// An unknown command ID gives false and an empty context with no message.
		/// </summary>
		public bool ExecuteContext(int commandID, out GingerContext outputContext, GingerContext inputContext = null)
		{
			GingerCore.Config.ConfigCommand configCommand = ConfigManager.Commands.Find(commandID);
			if (configCommand == null)
			{
				outputContext = new GingerContext();
				return false;
			}
			return ExecuteContext(configCommand, out outputContext, inputContext);
		}

		/// <summary>
		/// Loads table through the connector's LoadTable; null selectContext becomes an empty
		/// context. A missing connector gives false with no message.
		/// </summary>
		public bool ReloadDataTable(System.Data.DataTable table, GingerCore.Config.ConfigCommand cmdInfo, GingerContext selectContext = null)
		{
			IDataConnector dataConnector = GetDataConnector(cmdInfo.DataConnectorID);
			if (dataConnector == null)
			{
				return false;
			}
			if (selectContext == null)
			{
				return dataConnector.LoadTable(cmdInfo, table, new GingerContext());
			}
			return dataConnector.LoadTable(cmdInfo, table, selectContext);
		}

		/// <summary>
		/// The connector comes from the command ID, and the command configuration is looked up
		/// again for LoadTable.
		/// </summary>
		public bool ReloadDataTable(System.Data.DataTable table, int commandID, GingerContext selectContext = null)
		{
			IDataConnector dataConnectorOfCommand = GetDataConnectorOfCommand(commandID);
			if (dataConnectorOfCommand == null)
			{
				return false;
			}
			if (selectContext == null)
			{
				return dataConnectorOfCommand.LoadTable(ConfigManager.Commands.Find(commandID), table, new GingerContext());
			}
			return dataConnectorOfCommand.LoadTable(ConfigManager.Commands.Find(commandID), table, selectContext);
		}

		/// <summary>
		/// Looks up the command configuration, reporting a missing one, and delegates to the
		/// ConfigCommand overload.
		/// </summary>
		public bool ExecuteInsertCommand(int configCommandID, System.Data.DataTable sourceTable)
		{
			GingerCore.Config.ConfigCommand configCommand = ConfigManager.Commands.Find(configCommandID);
			if (configCommand == null)
			{
				SendConfigurationError("Configuration for command with ID #" + configCommandID + " not found");
				return false;
			}
			return ExecuteInsertCommand(configCommand, sourceTable);
		}

		/// <summary>
		/// Runs the command once per source row and writes the output parameter's value back into
		/// that row's column of the same name. A blank outputParamContextName falls back to the
		/// plain overload. Before any row runs, the parameter must exist, be output direction and
		/// match a table column. With useTransaction all rows share one connection and transaction,
		/// and the first failing row rolls everything back and returns false. Without it each row
		/// runs alone, and a failure only logs a warning.
		/// </summary>
		public bool ExecuteInsertCommand(int configCommandID, System.Data.DataTable sourceTable, string outputParamContextName, bool useTransaction = false)
		{
			if (string.IsNullOrWhiteSpace(outputParamContextName))
			{
				return ExecuteInsertCommand(configCommandID, sourceTable);
			}
			if (!CheckCommandAvailable(configCommandID, true))
			{
				return false;
			}
			GingerCore.Config.ConfigCommand configCommand = ConfigManager.Commands.Find(configCommandID);
			if (configCommand == null)
			{
				SendConfigurationError("Configuration for command with ID #" + configCommandID + " not found");
				return false;
			}
			GingerCore.Config.ConfigParametersList configParametersList = configCommand.GetConfigParametersList();
			if (!configParametersList.ContextNameExists(outputParamContextName))
			{
				SendConfigurationError("Configuration for parameter " + outputParamContextName + " not found");
				return false;
			}
			if (configParametersList.GetParameterByContextName(outputParamContextName).Direction != ParameterDirectionConfig.output)
			{
				SendConfigurationError("Parameter " + outputParamContextName + " is not output direction");
				return false;
			}
			if (sourceTable.Columns.IndexOf(outputParamContextName) < 0)
			{
				SendConfigurationError("Source values table not contains column " + outputParamContextName);
				return false;
			}
			IDataConnector dataConnector = GetDataConnector(configCommand);
			if (dataConnector == null)
			{
				SendConfigurationError("Data connector with id #" + configCommand.DataConnectorID + " not found");
				return false;
			}
			if (useTransaction)
			{
				using (System.Data.IDbConnection connection = dataConnector.GetConnection())
				{
					try
					{
						connection.Open();
					}
					catch (System.Exception ex)
					{
						SendMessage(ex, dataConnector.GetDisplayName(), MessageLevel.critical);
						return false;
					}
					using (System.Data.IDbTransaction dbTransaction = connection.BeginTransaction())
					{
						for (int i = 0; i < sourceTable.Rows.Count; i++)
						{
							GingerContext inputContext = new GingerContext(sourceTable.Rows[i]);
							if (dataConnector.ExecuteCommand(configCommand, connection, inputContext))
							{
								// The connector writes the output value into inputContext, and it
								// is copied from there into the source row.
								sourceTable.Rows[i][outputParamContextName] = inputContext[outputParamContextName];
								continue;
							}
							dbTransaction.Rollback();
							connection.Close();
							return false;
						}
						dbTransaction.Commit();
					}
					connection.Close();
				}
			}
			else
			{
				for (int j = 0; j < sourceTable.Rows.Count; j++)
				{
					GingerContext inputContext = new GingerContext(sourceTable.Rows[j]);
					if (dataConnector.ExecuteCommand(configCommand, inputContext, false))
					{
						sourceTable.Rows[j][outputParamContextName] = inputContext[outputParamContextName];
					}
					else
					{
						// j is the zero-based index of the row in sourceTable.
						SendMessage("Row " + j + " not posted", dataConnector.GetDisplayName(), MessageLevel.warning, false, false);
					}
				}
			}
			// Reached after the transaction commits, or after the per-row loop even when some rows
			// only produced warnings.
			return true;
		}

		/// <summary>
		/// Dispatches by the command's Method: insert or execute runs ExecuteCommand over the whole
		/// table, builkPost hands the table and CommandText to ExecuteBulkPost, and any other
		/// method is a configuration error. Locked or unknown commands are reported and give false.
		/// </summary>
		public bool ExecuteInsertCommand(GingerCore.Config.ConfigCommand cmdInfo, System.Data.DataTable sourceTable)
		{
			if (!CheckCommandAvailable(cmdInfo.ID, true))
			{
				return false;
			}
			IDataConnector dataConnector = GetDataConnector(cmdInfo.DataConnectorID);
			if (dataConnector == null)
			{
				SendMessage("Data connector with id #" + cmdInfo.DataConnectorID + " not found", "Configuration error", MessageLevel.critical, false, false);
				return false;
			}
			if (cmdInfo.Method == CommandMethod.insert || cmdInfo.Method == CommandMethod.execute)
			{
				return dataConnector.ExecuteCommand(cmdInfo, sourceTable, false);
			}
			if (cmdInfo.Method == CommandMethod.builkPost)
			{
				return dataConnector.ExecuteBulkPost(sourceTable, cmdInfo.CommandText, false, false);
			}
			SendConfigurationError("Only insert, execute or builkPost methods are supported");
			return false;
		}

		/// <summary>
		/// With useTransaction every row runs on one opened connection inside one transaction; the
		/// first failing row rolls back all rows and returns false. When sendAppProgress is set,
		/// progress starts with the row count, steps with each finished row's zero-based index, and
		/// ends on both commit and rollback. Without useTransaction the call delegates to the
		/// method-based overload, and no progress is sent.
		/// </summary>
		public bool ExecuteInsertCommand(GingerCore.Config.ConfigCommand cmdInfo, System.Data.DataTable sourceTable, bool useTransaction, bool sendAppProgress = false)
		{
			if (useTransaction)
			{
				if (!CheckCommandAvailable(cmdInfo.ID, true))
				{
					return false;
				}
				IDataConnector dataConnector = GetDataConnector(cmdInfo);

				using (System.Data.IDbConnection connection = dataConnector.GetConnection())
				{
					try
					{
						connection.Open();
					}
					catch (System.Exception ex)
					{
						SendMessage(ex, dataConnector.GetDisplayName(), MessageLevel.critical);
						return false;
					}
					using (System.Data.IDbTransaction dbTransaction = connection.BeginTransaction())
					{
						if (sendAppProgress)
						{
							SendProgressStart(cmdInfo.DisplayName, sourceTable.Rows.Count, true);
						}
						for (int i = 0; i < sourceTable.Rows.Count; i++)
						{
							GingerContext inputContext = new GingerContext(sourceTable.Rows[i]);
							if (dataConnector.ExecuteCommand(cmdInfo, connection, inputContext))
							{
								if (sendAppProgress)
								{
									SendProgressStep(i);
								}
								continue;
							}
							dbTransaction.Rollback();
							connection.Close();
							if (sendAppProgress)
							{
								SendProgressEnd();
							}
							return false;
						}
						dbTransaction.Commit();
					}
					connection.Close();
					if (sendAppProgress)
					{
						SendProgressEnd();
					}
					return true;
				}
			}
			else
			{
				return ExecuteInsertCommand(cmdInfo, sourceTable);
			}
		}

		/// <summary>
		/// Inserts one record and requires the new primary key to end up in context under
		/// primaryKey. A scalar command stores its result there. A connector without output
		/// parameter support, or primaryKeyAuto, uses ExecuteInsertCommandReturnID to obtain the
		/// ID. Otherwise ExecuteCommand must fill the key into context through output parameters
		/// itself. A missing key, or a null or DBNull key, is reported and returns false.
		/// </summary>
		public bool ExecuteInsertCommand(GingerCore.Config.ConfigCommand cmdInfo, GingerContext context, string primaryKey, bool primaryKeyAuto = false)
		{
			IDataConnector dataConnector = GetDataConnector(cmdInfo.DataConnectorID);
			if (dataConnector == null)
			{
				SendMessage("Data connector with id #" + cmdInfo.DataConnectorID + " not found", "Configuration error", MessageLevel.critical, false, false);
				return false;
			}
			if (cmdInfo.Method == CommandMethod.scalar)
			{
				object result;
				if (ExecuteScalar(cmdInfo.ID, context, out result))
				{
					context.Add(primaryKey, result);
				}
				else
				{
					return false;
				}
			}
			else if (!dataConnector.OutputParametersSupported || primaryKeyAuto)
			{
				object id;
				if (ExecuteInsertCommandReturnID(cmdInfo, context, out id))
				{
					context.Add(primaryKey, id);
				}
				else
				{
					return false;
				}
			}
			else if (!dataConnector.ExecuteCommand(cmdInfo, context, false))
			{
				return false;
			}
			if (!context.Contains(primaryKey))
			{
				SendMessage("Command '" + cmdInfo.DisplayName + "' was executed successfully, but primary key not found in context", dataConnector.GetDisplayName(), MessageLevel.critical, false, false);
				return false;
			}
			if (ValueUtils.IsNullOrDBNull(context[primaryKey]))
			{
				SendMessage("Command '" + cmdInfo.DisplayName + "' was executed successfully, but primary key is null", dataConnector.GetDisplayName(), MessageLevel.critical, false, false);
				return false;
			}
			return true;
		}
	}

}
