/*
 * Base for data connectors that builds dotted SQL names from table and column metadata and creates
 * and registers default command handlers. Example: schema dbo, table Orders and column Id give
 * dbo.Orders.Id; a blank schema gives Orders.Id, and a column without table info gives just Id.
 */
using System.Data.Common;
using GingerCore.Config;
namespace GingerCore.Data
{
    public abstract class DataConnectorBase
    {
        private DataCommandHandlersManager _commandHandlers = new DataCommandHandlersManager();
        public virtual string GetSQLName(NativeInfoTable infoTable)
        {
            if (string.IsNullOrWhiteSpace(infoTable.SchemaName))
                return infoTable.TableName;
            return infoTable.SchemaName + "." + infoTable.TableName;
        }

        public virtual string GetSQLName(NativeInfoColumn infoColumn)
        {
            if (infoColumn.TableInfo == null)
                return infoColumn.ColumnName;
            return GetSQLName(infoColumn.TableInfo) + "." + infoColumn.ColumnName;
        }

        public DataCommandHandlersManager CommandHandlers { get { return _commandHandlers; } }

        /// <summary>
        /// Registers the handler under config.ID, replacing any earlier handler for that ID, only
        /// when SetAppManager succeeds; otherwise it returns null and registers nothing.
        /// </summary>
        public virtual IDataCommandHandler CreateCommandHandler(ConfigCommand config)
        {
            DBDataCommandHandler handler = new DBDataCommandHandler();
            if (!handler.SetAppManager(config.ConfigManager.GetAppManager(), config))
                return null;
            _commandHandlers[config.ID] = handler;
            return handler;
        }

        public virtual bool IsInformationSchemaSupported()
        {
            return false;
        }
    }
}
