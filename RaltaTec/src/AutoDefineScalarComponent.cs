/*
 * Defines each row by running a configured scalar command in the row's context. It uses one
 * connection, opened in InitInstanceProperties and kept across calls; ReleaseData closes and
 * disposes it. Any non-null result is taken as the product code. A failed execution sets Stop,
 * while an empty result only fails the current row. Derived classes can change the command
 * parameters by overriding GetCommandContext.
 */
using GingerCore;

using System;
using System.Data;
using GingerCore.Config;

namespace RaltaTec
{
    /// <summary>
    /// Определитель по команде
    /// </summary>
    [ConfigDisplayName("Определитель по команде")]
    [ConfigDescription("Выполняет скалярную команде в контексте строки предложения. Успех в случае любого непустого результата")]
    public class AutoDefineScalarComponent : GingerComponentBase , IAutoDefineComponent
    {
        /// <summary>
        /// Команда скалярная
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Scalar)]
        public int GetProductIDCommand { get; set; }

        /// <summary>
        /// Owned by this component and passed to every ExecuteScalar call.
        /// </summary>
        IDbConnection _connection;
        bool _stop;
        public bool Stop { get => _stop; }

        /// <summary>
        /// Создает контекст для выполнения команды. В производных классах можно реализвать по другому
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        protected virtual GingerContext GetCommandContext(IOfferRow row)
        { 
            return row.GetContext();
        }
        public bool DefineOffer(IOfferRow row, AutoDefineList outputList)
        {
            _stop = false;
            object productID;
            // Success of the execution is reported separately from the returned value.
            bool res = AppManager.ExecuteScalar(GetProductIDCommand, GetCommandContext(row), _connection, out productID); 
            // A failed execution sets Stop, which ends the DefineOfferRows loop.
            if (!res)
            {
                _stop = true;
                return false;
            }
            // A null or DBNull result counts as not found, and the run continues.
            if (productID.IsNullOrDBNull())
            {
                return false;
            }
            outputList.Add(new AutoDefineItem(row, productID, this.ConfigID));
            return true;
        }

        public void ReleaseData()
        {
            if(_connection !=null)
            {
                // Close is called only when the connection is not already closed; Dispose is
                // called either way.
                if(_connection.State != ConnectionState.Closed)
                {
                    _connection.Close();
                }
                _connection.Dispose();
            }
        }
        protected override bool InitInstanceProperties()
        {
            // A missing command returns false silently, whereas a non-scalar command is reported
            // as a configuration error.
            if(!AppManager.ConfigManager.Commands.Exists(this.GetProductIDCommand))
            {
                return false;
            }
            ConfigCommand cmd = AppManager.ConfigManager.Commands.Find(GetProductIDCommand);
            if(cmd.Method != CommandMethod.Scalar)
            {
                AppManager.SendConfigurationError("Требуется команада scalar");
                return false;
            } 
            IDataConnector cn = AppManager.GetDataConnector(cmd);
            if(cn == null ) { return false; }
            _connection = cn.GetConnection();
            if(_connection == null) { return false; }
            // A connection that is already open is kept as is.
            if(_connection.State == ConnectionState.Open)
            {
                return true;
            }
            // Open failures are reported under the display name and make initialization fail.
            try
            {
                _connection.Open();
            }
            catch(Exception e)
            {
                AppManager.SendMessage(e, GetDisplayName());
                return false;
            }
            return true;
        }
    }
}
