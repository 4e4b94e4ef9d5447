/*
 * Works out the column and parameter metadata ("native info") that configuration items need. It
 * gets this by asking a data connector what a select command returns, or by reflecting over marked
 * properties or a component's own GetNativeInfoColumns method. Connector columns and reflected
 * columns are merged by name, and GetRequiedNativeInfo picks the right helper from the item's
 * runtime type. The class also builds table and column checker records from a connector's tables,
 * copies program binaries into a temporary folder, and offers configurator and export actions.
 * Most lookups return an empty array when a command, connector or type cannot be resolved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using GingerCore.Config;
namespace GingerCore
{
	public partial class GingerAppManager
	{
		public event EventHandler<MessageEventArgs> MessageOccured;
		public event EventHandler<MessageEventArgs> MessagePopupOccured;
		public event EventHandler<DataControllerEventArgs> StartLoadController;
		public event EventHandler<DataControllerEventArgs> EndLoadController;
		public event EventHandler<StringEventArgs> LoadingEvent;
		public event EventHandler<StringIntegerEventArgs> LoadingProgressStart;
		public event EventHandler<IntegerEventArgs> LoadingProgress;
		public event EventHandler LoadingProgressEnd;
		public event EventHandler<StringIntegerEventArgs> RuntimeProgressStart;
		public event EventHandler<IntegerEventArgs> RuntimeProgress;
		public event EventHandler RuntimeProgressEnd;
		public event EventHandler<StringEventArgs> WaitStart;
		public event EventHandler WaitStop;
		public event EventHandler GlobalContextChanged;
		public event EventHandler ExchangeContextChanged;
		/// <summary>
		/// Builds one column per property carrying DBReflectedAttribute, in the order
		/// ExtractPropertiesByAttribute returns them. The column name comes from
		/// ReflectionUtils.PropertyDataName, and the type is the full CLR name from Type.ToString,
		/// e.g. "System.Int32" for an int property.
		/// </summary>
		public NativeInfoColumn[] GetRequiedNativeInfoColumn(Type objectType)
		{
			PropertyInfo[] infos = ReflectionUtils.ExtractPropertiesByAttribute(objectType, typeof(DBReflectedAttribute));
			var infoList = new List<NativeInfoColumn>();
			for (var i = 0; i < infos.Length; i++)
			{
				var name = ReflectionUtils.PropertyDataName(infos[i]);
				var info = new NativeInfoColumn { ColumnName = name, DataType = infos[i].PropertyType.ToString() };
				infoList.Add(info);
			}
			return infoList.ToArray();
		}
		/// <summary>
		/// Recreates homePath/tmpFolderName from scratch, then copies the top-level dll, exe and
		/// config files into its App subfolder, plus the dlls of each immediate subfolder.
		/// exceptFiles is matched by file name, ignoring case, and only for top-level files. IO
		/// errors are thrown rather than reported, so the result is true whenever the method
		/// returns.
		/// </summary>
		public static bool CopyProgramFilesTo(string homePath, string binPath, string tmpFolderName, bool copyAllExecutable = false, string[] exceptFiles = null)
		{
			var tmpPath = Path.Combine(homePath, tmpFolderName);
			// The recursive delete empties the folder first, so the later FileInfo.CopyTo calls,
			// which do not overwrite, cannot collide with files from an earlier run.
			if (Directory.Exists(tmpPath))
				Directory.Delete(tmpPath, true);
			Directory.CreateDirectory(tmpPath);
			var tmpAppPath = Path.Combine(tmpPath, "App");
			Directory.CreateDirectory(tmpAppPath);
			var di = new DirectoryInfo(binPath);
			var files = di.GetFiles("*.dll");
			foreach (var f in files)
			{
				if (exceptFiles != null && exceptFiles.Contains(f.Name, StringComparer.CurrentCultureIgnoreCase))
					continue;
				f.CopyTo(Path.Combine(tmpAppPath, f.Name));
			}
			if (copyAllExecutable)
			{
				files = di.GetFiles("*.exe");
			}
			else
			{
				// A pattern without wildcards matches that single file name, so this yields one
				// file or none when it is absent.
				files = di.GetFiles("ginger.exe");
			}
			foreach (var f in files)
			{
				if (exceptFiles != null && exceptFiles.Contains(f.Name, StringComparer.CurrentCultureIgnoreCase))
					continue;
				f.CopyTo(Path.Combine(tmpAppPath, f.Name));
			}
			files = di.GetFiles("*.config");
			foreach (var f in files)
			{
				if (exceptFiles != null && exceptFiles.Contains(f.Name, StringComparer.CurrentCultureIgnoreCase))
					continue;
				f.CopyTo(Path.Combine(tmpAppPath, f.Name));
			}
			var subDirs = di.GetDirectories();
			foreach (var d in subDirs)
			{
				CopySubDirWithDll(d, tmpAppPath);
			}
			return true;
		}
		/// <summary>
		/// Copies the dll files of one directory level only; deeper folders are not visited. A
		/// subfolder with no dll is not created, e.g. bin/ru/a.dll becomes App/ru/a.dll, while a
		/// bin/docs folder holding only text files is skipped.
		/// </summary>
		private static void CopySubDirWithDll(DirectoryInfo subDir, string targetDirName)
		{
			var files = subDir.GetFiles("*.dll");
			if (files.Length == 0)
				return;
			var targetDir = Path.Combine(targetDirName, subDir.Name);
			if (!Directory.Exists(targetDir))
			{
				Directory.CreateDirectory(targetDir);
			}
			for (var i = 0; i < files.Length; i++)
			{
				files[i].CopyTo(Path.Combine(targetDir, files[i].Name));
			}
		}
		/// <summary>
		/// Keeps every primary entry in order, then appends additional entries whose name is not
		/// already in the growing list (current culture, case ignored). Duplicates inside
		/// additionalArray therefore collapse too: primary [ID] plus additional [Id, name, NAME]
		/// gives [ID, name]. Duplicates within primaryArray are kept.
		/// </summary>
		public NativeInfoColumn[] JoinNativeInfoColumns(NativeInfoColumn[] primaryArray, NativeInfoColumn[] additionalArray)
		{
			var joinList = new List<NativeInfoColumn>();
			joinList.AddRange(primaryArray);
			for (var i = 0; i < additionalArray.Length; i++)
			{
				var exists = false;
				for (var j = 0; j < joinList.Count; j++)
				{
					if (joinList[j].ColumnName.Equals(additionalArray[i].ColumnName, StringComparison.CurrentCultureIgnoreCase))
					{
						exists = true;
						break;
					}
				}
				if (!exists)
				{
					joinList.Add(additionalArray[i]);
				}

			}
			return joinList.ToArray();
		}
		/// <summary>
		/// Table controllers use their detected select command, or else a direct select of
		/// TableName. Other controllers use their select-row command.
		/// </summary>
		public NativeInfoColumn[] GetRequiedNativeInfoColumns(ConfigDataSingleController configController)
		{
			ConfigCommand cmd;
			if (configController is ConfigDataTableController)
			{
				cmd = ((ConfigDataTableController)configController).DetectSelectCommand();
				if (cmd == null)
				{
					cmd = new ConfigCommand
					{
						CommandText = ((ConfigDataTableController)configController).TableName,
						Method = CommandMethod.select,
						Syntax = CommandSyntaxType.tableDirect,
						DataConnectorID = configController.DataConnectorID
					};
				}
			}
			else
			{
				cmd = configController.GetSelectRowCommand();
			}
			NativeInfoColumn[] primaryArray;
			if (cmd == null)
			{
				primaryArray = new NativeInfoColumn[0];
			}
			else
			{
				var connector = GetDataConnector(cmd.DataConnectorID);
				if (connector == null)
				{
					primaryArray = new NativeInfoColumn[0];
				}
				else
				{
					primaryArray = connector.GetNativeInfoColumns(cmd);
				}
			}
			if (string.IsNullOrEmpty(configController.ControllerTypeName))
				return primaryArray;
			// Type.GetType returns null for a name it cannot resolve, so an unknown controller
			// type yields just the connector columns. When it resolves, connector columns win on
			// any name clash with reflected properties.
			var refType = Type.GetType(configController.ControllerTypeName);
			if (refType == null)
				return primaryArray;
			return JoinNativeInfoColumns(primaryArray, GetRequiedNativeInfoColumn(refType));
		}
		/// <summary>
		/// Only select and selectRow commands describe result columns; any other method, an unknown
		/// ID or a missing connector gives an empty array.
		/// </summary>
		public NativeInfoColumn[] GetNativeInfoColumns(int commandID)
		{
			var cmd = ConfigManager.Commands.Find(commandID);
			if (cmd == null)
				return new NativeInfoColumn[0];
			if (cmd.Method == CommandMethod.select || cmd.Method == CommandMethod.selectRow)
			{
				var connector = GetDataConnector(cmd.DataConnectorID);
				if (connector == null)
					return new NativeInfoColumn[0];
				return connector.GetNativeInfoColumns(cmd);
			}
			return new NativeInfoColumn[0];
		}
		/// <summary>
		/// cmd must not be null, because its DataConnectorID is read before any check.
		/// </summary>
		public NativeInfoParameter[] GetReqiuedNativeInfoParameters(ConfigCommand cmd)
		{
			var connector = GetDataConnector(cmd.DataConnectorID);
			if (connector == null)
				return new NativeInfoParameter[0];
			return connector.GetNativeInfoParameters(cmd);
		}
		/// <summary>
		/// Items passing the first IsTypeOrSubClass check get controller columns. Only an exact
		/// ConfigCommand, compared with Equals so subclasses do not match, gets its parameters.
		/// Every other item gets an empty array.
		/// </summary>
		public NativeInfo[] GetRequiedNativeInfo(ConfigItem item)
		{
			Type itemType = item.GetType();

			if (ReflectionUtils.IsTypeOrSubClass(itemType, typeof(ConfigDataSingleController), typeof(ConfigDataTableController)))
			{
				return GetRequiedNativeInfoColumns((ConfigDataSingleController)item);
			}
			else
				if (ReflectionUtils.IsTypeOrSubClass(itemType, typeof(ConfigDataTableController)))
			{
				return GetRequiedNativeInfoColumns((ConfigDataTableController)item);
			}
			else if (itemType.Equals(typeof(ConfigCommand)))
			{
				return GetReqiuedNativeInfoParameters((ConfigCommand)item); ;
			}
			return new NativeInfo[0];
		}
		/// <summary>
		/// The presentation must accept SetAppManager; otherwise it is disposed and no columns are
		/// returned. After that, Release and then Dispose run before each return.
		/// </summary>
		public NativeInfoColumn[] GetNativeInfoColumns(ConfigDataPresentation configPresentation)
		{
			// at first we'are trying get columns from component implementation
			var screen = Factory.CreateObject(configPresentation.DataPresentationTypeName) as IDataPresentation;
			if (screen == null)
				return new NativeInfoColumn[0];
			if (!screen.SetAppManager(this, configPresentation))
			{
				screen.Dispose();
				return new NativeInfoColumn[0];
			}
			// The name passed to Factory is resolved again here. If it does not resolve, or the
			// type has no public GetNativeInfoColumns, the screen's select command supplies the
			// columns.
			var refType = Type.GetType(configPresentation.DataPresentationTypeName);
			if (refType != null)
			{
				var refMethod = refType.GetMethod("GetNativeInfoColumns");
				if (refMethod != null)
				{
					var screenColumns = refMethod.Invoke(screen, null) as NativeInfoColumn[];
					screen.Release();
					screen.Dispose();
					return screenColumns;
				}
			}
			// else if columns not defined by component then we'are getting default screen columns
			var cmdID = screen.GetSelectCommandID();
			screen.Release();
			screen.Dispose();
			return GetNativeInfoColumns(cmdID);
		}
		/// <summary>
		/// When the list component type defines GetNativeInfoColumns, a fresh instance is built
		/// with its parameterless constructor and queried without SetAppManager. That constructor
		/// must exist, since its null result is not checked. Otherwise the columns come from the
		/// list's SelectCommandID.
		/// </summary>
		public NativeInfoColumn[] GetNativeInfoColumns(ConfigDataListController configList)
		{
			var listType = Type.GetType(configList.ComponentTypeName);
			if (listType != null)
			{
				var refMethod = listType.GetMethod("GetNativeInfoColumns");
				if (refMethod != null)
				{
					return refMethod.Invoke(listType.GetConstructor(Type.EmptyTypes).Invoke(null), null) as NativeInfoColumn[];
				}
			}
			return GetNativeInfoColumns(configList.SelectCommandID);
		}
		/// <summary>
		/// Unlike the presentation and list overloads, there is no command fallback here. Without a
		/// reflected GetNativeInfoColumns the result is empty, and the created component is neither
		/// released nor disposed.
		/// </summary>
		public NativeInfoColumn[] GetNativeInfoColumns(ConfigGingerComponent configComponent)
		{
			var component = CreateComponent(configComponent.ID);
			if (component == null)
				return new NativeInfoColumn[0];
			var refType = Type.GetType(configComponent.ComponentTypeName);
			if (refType != null)
			{
				var refMethod = refType.GetMethod("GetNativeInfoColumns");
				if (refMethod != null)
				{
					return refMethod.Invoke(component, null) as NativeInfoColumn[];
				}
			}
			return new NativeInfoColumn[0];
		}

		/// <summary>
		/// Same dispatch as the single-argument overload, filtered by the target type. Controllers,
		/// presentations and lists answer only for ConfigDataField, and commands only for
		/// ConfigParameter. Any other pairing, e.g. a ConfigCommand with ConfigDataField, returns
		/// an empty array.
		/// </summary>
		public NativeInfo[] GetRequiedNativeInfo(ConfigItem item, Type targetConfigType)
		{
			Type itemType = item.GetType();
			if (ReflectionUtils.IsTypeOrSubClass(itemType, typeof(ConfigDataSingleController), typeof(ConfigDataTableController)))
			{
				if (targetConfigType.Equals(typeof(ConfigDataField)))
				{
					return GetRequiedNativeInfoColumns((ConfigDataSingleController)item);
				}
			}
			else if (ReflectionUtils.IsTypeOrSubClass(itemType, typeof(ConfigDataTableController)))
			{
				if (targetConfigType.Equals(typeof(ConfigDataField)))
				{
					return GetRequiedNativeInfoColumns((ConfigDataTableController)item);
				}
			}
			else if (itemType.Equals(typeof(ConfigCommand)))
			{
				if (targetConfigType.Equals(typeof(ConfigParameter)))
				{
					return GetReqiuedNativeInfoParameters((ConfigCommand)item); ;
				}
			}
			else if (itemType.Equals(typeof(ConfigDataPresentation)))
			{
				if (targetConfigType.Equals(typeof(ConfigDataField)))
				{
					return GetNativeInfoColumns((ConfigDataPresentation)item);
				}
			}
			else if (itemType.Equals(typeof(ConfigDataListController)))
			{
				if (targetConfigType.Equals(typeof(ConfigDataField)))
				{
					return GetNativeInfoColumns((ConfigDataListController)item);
				}
			}

			return new NativeInfo[0];
		}
		/// <summary>
		/// The wrapper is looked up by the exact type key. An unregistered type gives null here,
		/// while SelectConfigItem gives an empty array.
		/// </summary>
		public ConfigItem CreateNewConfigItem(Type configType, GingerContext context = null)
		{
			if (ConfigManager.CollectionWrappersDict.ContainsKey(configType))
			{
				return ConfigManager.CollectionWrappersDict[configType].NewItem(context);
			}
			return null;
		}
		public ConfigItem[] SelectConfigItem(Type configType, GingerContext context)
		{
			if (ConfigManager.CollectionWrappersDict.ContainsKey(configType))
			{
				return ConfigManager.CollectionWrappersDict[configType].SelectConfigItems(context);
			}
			return new ConfigItem[0];
		}
		/// <summary>
		/// Calls GenerateAddColumnScript by reflection, only if the connector's runtime type
		/// defines a public method of that name. It returns an empty string when that method is
		/// absent or returns null.
		/// </summary>
		private string GetColumnScript(IDataConnector connector, NativeInfoTable nt, NativeInfoColumn nc)
		{
			var refMethod = connector.GetType().GetMethod("GenerateAddColumnScript");
			if (refMethod != null)
			{
				var res = refMethod.Invoke(connector, new object[] { nt, nc });
				if (res != null)
				{
					return res.ToString();
				}
			}
			return string.Empty;
		}
		/// <summary>
		/// For each column the connector reports for the table, a checker with the same name (case
		/// ignored) gets a fresh script and is saved; otherwise a new checker is created. Checkers
		/// whose columns have disappeared are left untouched.
		/// </summary>
		private void FillColumnCheckers(ConfigTableCheck tc, NativeInfoTable nt)
		{
			var connector = GetDataConnector(tc.DataConnectorID);
			if (connector == null)
				return;
			var columns = connector.GetNativeInfoColumns(nt);
			// Read once before the loop, so checkers created below are not part of this array.
			var checkers = tc.GetColumnChecker();
			for (var i = 0; i < columns.Length; i++)
			{
				var exists = false;
				for (var j = 0; j < checkers.Length; j++)
				{
					if (checkers[j].ColumnName.Equals(columns[i].ColumnName, StringComparison.CurrentCultureIgnoreCase))
					{
						checkers[j].CreateScript = GetColumnScript(connector, nt, columns[i]);
						checkers[j].Save();
						exists = true;
						break;
					}
				}
				if (!exists)
				{
					// The context ties the new checker to its table check; the display name starts
					// out as the column name.
					var context = new GingerContext("ConfigTableCheckID", tc.ID);
					context.Add("ColumnName", columns[i].ColumnName);
					context.Add("DisplayName", columns[i].ColumnName);
					context.Add("CreateScript", GetColumnScript(connector, nt, columns[i]));
					ConfigManager.ColumnCheckers.NewItem(context);
				}
			}
		}
		/// <summary>
		/// For each table the connector reports, reuses the checker matching this connector's
		/// ConfigID and the table name (case ignored), or creates one, then refreshes its column
		/// checkers. If NewItem returns null, that table's columns are skipped.
		/// </summary>
		public void FillTableCheckers(IDataConnector connector)
		{
			var tables = connector.GetNativeInfoTables();
			for (var i = 0; i < tables.Length; i++)
			{
				var tableName = tables[i].TableName;
				var exists = false;
				ConfigTableCheck configTC = null;
				foreach (var tc in ConfigManager.TableCheckers)
				{
					if (tc.DataConnectorID == connector.ConfigID && tc.TableName.Equals(tableName, StringComparison.CurrentCultureIgnoreCase))
					{
						configTC = tc;
						exists = true;
						break;
					}
				}
				if (!exists)
				{
					var ctx = new GingerContext("DataConnectorID", connector.ConfigID);
					ctx.Add("TableName", tableName);
					ctx.Add("DisplayName", tableName);
					configTC = ConfigManager.TableCheckers.NewItem(ctx);
				}
				if (configTC != null)
				{
					FillColumnCheckers(configTC, tables[i]);
				}
			}
		}
		public void FillTableCheckers()
		{
			// Nothing happens when the user cancels the selection; otherwise the chosen
			// configuration record is turned into a live connector by its ID.
			if (VisualComponentsManager.SelectItem((object[])ConfigManager.DataConnectors.GetItems(), "Select data connector", "", out object item, "DisplayName", false, null, null))
			{
				var dataConnector = item as ConfigDataConnector;
				var connector = GetDataConnector(dataConnector.ID);
				FillTableCheckers(connector);
			}
		}
		public void ShowConfigurator()
		{
			VisualComponentsManager.ShowConfigurator();
		}
		[ScriptableMethod("Административный метод для выгрузки конфигурации (целиком)")]
		public void ExportConfigurationDataSetFull()
		{
			// Both guards report through SendMessage and return without writing anything.
			if (!DevelopeMode)
			{
				SendMessage("Development mode requied", "Check", MessageLevel.warning);
				return;
			}
			if (VisualComponentsManager == null)
			{
				SendMessage("Visual manager requied", "Error", MessageLevel.critical);
				return;
			}
			// A cancelled file dialog ends the export silently.
			if (VisualComponentsManager.SelectFile("XML dataset|*.xml", out string path))
			{
				// XmlWriteMode.IgnoreSchema writes the data rows without an inline XSD schema.
				ConfigManager.ExportConfigDataSet().WriteXml(path, XmlWriteMode.IgnoreSchema);
				SendMessage("Configuartion export complete", "Success", MessageLevel.info);
			}
		}
	}
}
