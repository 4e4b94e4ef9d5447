/*
 * Extends the table import to take data from a file loaded through the manager. Execute builds the
 * target field set from the insert command's parameters, joined with the update command's
 * parameters when an update command exists. The user then maps file columns to those fields. The
 * resulting table goes into the execution context under "ImportTable" before the base upsert runs.
 */
using System.Data;
using GingerCore.Config;

namespace   GingerCore
{
	/// <summary>
	///    Компонент, добавляющий данные в БД из файла.
	/// </summary>
	[ConfigDescription("Компонент добавления / изменения данных в БД из файла")]
	public class UpsetFromFileComponent
		:UpsetFromDataTableComponent
	{

		public override void Execute()
		{
			// Without an insert command the method returns before the base Execute, so
			// ExecuteResult is cleared here first.
			ExecuteResult = false;
			GingerCore.Config.ConfigCommand c = AppManager.ConfigManager.Commands.Find(InsertCommandID);
			if (c == null)
			{
				return;
			}
			DataFieldSet dfs = c.GetConfigParametersList().ToDataFieldSet(AppManager);
			GingerCore.Config.ConfigCommand updateCommand = AppManager.ConfigManager.Commands.Find(UpdateCommandID);
			if (updateCommand != null)
			{
				DataFieldSet updateFields=updateCommand.GetConfigParametersList().ToDataFieldSet(AppManager);
				dfs.Join(updateFields, false);
			}

			DataSet ds;
			if (AppManager.LoadDatasetFromFile(out ds))
			{

				// If the file load or the mapping dialog returns false, no table is built and
				// nothing is imported.
				if (AppManager.VisualComponentsManager.ExecuteMappingDialog(ds,dfs, null, GetDisplayName(), GetDescription()))
				{
					AppManager.WaitBegin("Prepare data...");
					DataTable tbl=SourceMappersCollection.CreateTargetTable(ds,dfs,null);
					tbl.TableName = "ImportTable";
					ExecuteContext.Add("ImportTable",tbl);
					base.Execute();
				}
			}
		}
	}
}
