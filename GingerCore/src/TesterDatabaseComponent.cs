/*
 * Abstract base for database testers: derived classes supply the existence check, creation,
 * structure check and script execution for each connector. Two protected helpers compare the
 * configured tables and columns with what the connector reports. CheckTable finds the configured
 * table among the existing ones by case-insensitive name and, if it is found, passes the check to
 * CheckTableColumn; otherwise it returns the table's create script. In both cases the out script
 * holds the SQL needed to bring the database up to the configuration, and it is empty when nothing
 * is missing.
 */
using System;
using System.Text;
using GingerCore.Config;

namespace GingerCore
{
	/// <summary>
	///    Компонент, предоставляющий методы проверки корректности структуры БД, а так же ее создание.
	/// </summary>
	public abstract class TesterDatabaseComponent
		: GingerComponentBase
		, IDatabaseTester
	{

		/// <summary>
		///    Проверяет корректность существования БД.
		/// </summary>
		/// <param name="connectorID">
		///    Идентификатор диспетчера данных.
		/// </param>
		/// <returns>
		///    Тестовый результат.
		/// </returns>
		public abstract bool CheckExistance(int connectorID);
		/// <summary>
		///    Создает БД, если это необходимо, в соответствии с переданным скриптом.
		/// </summary>
		/// <param name="connectorID">
		///    Идентификатор диспетчера данных.
		/// </param>
		/// <param name="createDatabaseScript">
		///    Скрипт для создания БД.
		/// </param>
		/// <returns>
		///    Тестовый результат.
		/// </returns>
		public abstract bool CreateDatabase(int connectorID, string createDatabaseScript);
		/// <summary>
		///    Проверяет структуру БД на корректность.
		/// </summary>
		/// <param name="connector">
		///    Диспетчер данных.
		/// </param>
		/// <param name="repairAuto">
		///    Признак того, что нужно исправить структуру, если она некорректна.
		/// </param>
		/// <returns>
		///    Тестовый результат.
		/// </returns>
		public abstract bool CheckStructure(IDataConnector connector, bool repairAuto);
		/// <summary>
		///    Исполняет скрипт в БД.
		/// </summary>
		/// <param name="connectorID">
		///    Идентификатор диспетчера данных.
		/// </param>
		/// <param name="script">
		///    Скрипт.
		/// </param>
		/// <returns>
		///    Тестовый результат.
		/// </returns>
		public abstract bool ExecuteScript(int connectorID, string script);

		/// <summary>
		///    Проверяет корректность таблицы, в том числе наличие всех колонок, которые описаны в конфигурационном объекте.
		/// </summary>
		/// <param name="nt">
		///    Таблица в БД.
		/// </param>
		/// <param name="columnCheckers">
		///    Перечень полей.
		/// </param>
		/// <param name="connector">
		///    Диспетчер данных.
		/// </param>
		/// <param name="createScript">
		///    Скрипт для создания таблицы.
		/// </param>
		/// <returns>
		///    Тестовый результат.
		/// </returns>
		protected virtual bool CheckTableColumn(NativeInfoTable nt, ConfigColumnCheck[] columnCheckers, IDataConnector connector, out string createScript)
		{
			StringBuilder script = new StringBuilder();
			bool result = true;
			createScript = string.Empty; ;
			// The connector is asked once for the table's actual columns, and every configured
			// column is compared with that list.
			NativeInfoColumn[] cols=connector.GetNativeInfoColumns(nt);
			foreach (ConfigColumnCheck cc in columnCheckers)
			{
				bool add = false;
				// Names are compared case-insensitively in the current culture, and a match
				// anywhere in the list marks the configured column as present in add.
				foreach (NativeInfoColumn ci in cols)
				{
					if (ci.ColumnName.Equals(cc.ColumnName, StringComparison.CurrentCultureIgnoreCase))
					{
						add = true;
					}
				}
				// Any missing column makes the whole result false, even when that column has no
				// create script; only non-blank scripts are appended.
				if (add == false)
				{
					result = false;
					if (!string.IsNullOrWhiteSpace(cc.CreateScript))
					{
						// The trimmed script is appended with "; " when the trimmed script does
						// not end with ";", and with " " when it does: "ALTER TABLE T ADD C INT"
						// becomes "ALTER TABLE T ADD C INT; ".
						string s = cc.CreateScript.Trim();
						script.Append(s);
						if (!s.EndsWith(";"))
						{
							script.Append("; ");
						}
						else
						{
							script.Append(" ");
						}
					}
				}
			}
			createScript = script.ToString();
			return result;
		}
		/// <summary>
		///    Проверяет корректность таблицы.
		/// </summary>
		/// <param name="existTables">
		///    Перечень существующих таблиц в БД.
		/// </param>
		/// <param name="checker">
		///    Объект для проверки корректности таблицы.
		/// </param>
		/// <param name="connector">
		///    Диспетчер данных.
		/// </param>
		/// <param name="script">
		///    Скрипт для создания таблицы.
		/// </param>
		/// <returns>
		///    Тестовый результат.
		/// </returns>
		protected virtual bool CheckTable(NativeInfoTable[] existTables, ConfigTableCheck checker, IDataConnector connector, out string script)
		{
			foreach (NativeInfoTable nt in existTables)
			{
				// The first existing table whose name matches case-insensitively decides the
				// result; later entries are not examined.
				if (nt.TableName.Equals(checker.TableName, StringComparison.CurrentCultureIgnoreCase))
				{
					string cs;
					// All columns present gives true with an empty script; otherwise the result is
					// false with the collected column scripts.
					if (CheckTableColumn(nt, checker.GetColumnChecker(), connector, out cs))
					{
						script = string.Empty;
						return true;
					}
					else
					{
						script = cs;
						return false;
					}
				}
			}
			// A table that does not exist gives false together with the whole-table create script
			// from the checker.
			script = checker.CreateScript;
			return false;
		}
	}
}
