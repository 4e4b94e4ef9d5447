/*
 * Groups the commands an IDataController uses to read and change data: a list select, a single-row
 * select, insert, update and delete. Each permission is derived on every read from whether the
 * matching command is assigned and not Locked, so assigning or locking a command changes the
 * answer without further calls. The permission checks are virtual, and ConfigCommandSetNoCommands
 * replaces them with fixed flags that need no commands. GetCheckedPermissins copies all five
 * answers into one DataPermissionSet snapshot.
 */
using GingerCore;

namespace GingerCore.Config
{
    /// <summary>
    /// Set of commands for CRUD on data source
    /// </summary>
    public class ConfigCommandSet
    {
        /// <summary>
        /// The owner is fixed at construction, and the permission logic does not use it.
        /// </summary>
        public ConfigCommandSet(IDataController owner)
        {
            Owner = owner;
        }

        #region Commands set
        private ConfigCommand _selectCommand;
        /// <summary>
        /// The setter only stores the command and does no validation or connector check, so
        /// assigning null simply turns the permission off.
        /// </summary>
        public ConfigCommand SelectCommand
        {
            get
            {
                return _selectCommand;
            }
            set
            {
                SetSelectCommand(value);
            }
        }

        private ConfigCommand _selectRowCommand;
        public ConfigCommand SelectRowCommand
        {
            get
            {
                return _selectRowCommand;
            }
            set
            {
                SetSelectRowCommand(value);
            }
        }

        private ConfigCommand _insertCommand;
        public ConfigCommand InsertCommand
        {
            get
            {
                return _insertCommand;
            }
            set
            {
                SetInsertCommand(value);
            }
        }

        private ConfigCommand _updateCommand;
        public ConfigCommand UpdateCommand
        {
            get
            {
                return _updateCommand;
            }
            set
            {
                SetUpdateCommand(value);
            }
        }

        private ConfigCommand _deleteCommand;
        public ConfigCommand DeleteCommand
        {
            get
            {
                return _deleteCommand;
            }
            set
            {
                SetDeleteCommand(value);
            }
        }

        public IDataController Owner { get; }


        #endregion


        /// <summary>
        /// True when at least one of insert, update or delete is allowed; the select permissions do
        /// not count. It reads the public Allow properties, which go through the virtual getters,
        /// so subclass overrides apply here too.
        /// </summary>
        private bool GetIsEditable()
        {
            if (AllowInsert) { return true; }
            if (AllowUpdate) { return true; }
            if (AllowDelete) { return true; }
            return false;
        }
        #region Property implementation

        /// <summary>
        /// Returns false for an unassigned or locked command. Validated is not consulted, unlike in
        /// ConfigCommand.IsAccessible.
        /// </summary>
        protected virtual bool GetAllowSelect()
        {
            if (SelectCommand == null)
            {
                return false;
            }
            if (SelectCommand.Locked)
            {
                return false;
            }
            return true;
        }

        protected virtual bool GetAllowInsert()
        {
            if (InsertCommand == null)
            {
                return false;
            }
            if (InsertCommand.Locked)
            {
                return false;
            }
            return true;
        }

        protected virtual bool GetAllowUpdate()
        {
            if (UpdateCommand == null)
            {
                return false;
            }
            if (UpdateCommand.Locked)
            {
                return false;
            }
            return true;
        }

        protected virtual bool GetAllowDelete()
        {
            if (DeleteCommand == null)
            {
                return false;
            }
            if (DeleteCommand.Locked)
            {
                return false;
            }
            return true;
        }

        protected virtual bool GetAllowSelectRow()
        {
            if (SelectRowCommand == null)
            {
                return false;
            }
            if (SelectRowCommand.Locked)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Property Setters

        private void SetSelectCommand(ConfigCommand cmd)
        {
            _selectCommand = cmd;
        }

        private void SetSelectRowCommand(ConfigCommand cmd)
        {
            _selectRowCommand = cmd;
        }

        private void SetInsertCommand(ConfigCommand cmd)
        {
            _insertCommand = cmd;
        }

        private void SetUpdateCommand(ConfigCommand cmd)
        {
            _updateCommand = cmd;
        }

        private void SetDeleteCommand(ConfigCommand cmd)
        {
            _deleteCommand = cmd;
        }
        #endregion

        #region Base Interface

        public bool AllowSelect { get { return GetAllowSelect(); } }
        /// <summary>
        /// Exposes the single-row select permission under the refresh-row name.
        /// </summary>
        public bool AllowRefreshRow { get { return GetAllowSelectRow(); } }
        public bool AllowInsert { get { return GetAllowInsert(); } }
        public bool AllowUpdate { get { return GetAllowUpdate(); } }
        public bool AllowDelete { get { return GetAllowDelete(); } }

        /// <summary>
        /// The snapshot is not updated later, so assigning or locking a command afterwards needs a
        /// new call.
        /// </summary>
        public DataPermissionSet GetCheckedPermissins()
        {
            DataPermissionSet res = new DataPermissionSet()
            {
                AllowSelect = GetAllowSelect(),
                AllowRefreshSingle = GetAllowSelectRow(),
                AllowInsert = GetAllowInsert(),
                AllowUpdate = GetAllowUpdate(),
                AllowDelete = GetAllowDelete()
            };
            return res;
        }

        public bool IsEditable { get { return GetIsEditable(); } }

        #endregion

    }

    /// <summary>
    /// Replaces the command-based checks with flags. Select is always allowed, insert, update and
    /// delete start disabled until the setters enable them, and single-row select keeps the base
    /// rule.
    /// </summary>
    public class ConfigCommandSetNoCommands : ConfigCommandSet
    {
        public ConfigCommandSetNoCommands(IDataController owner) : base(owner)
        {
        }

        /// <summary>
        /// These defaults give a read-only set, so IsEditable stays false until one of the setters
        /// enables a change.
        /// </summary>
        private bool _allowDelete = false;
        private bool _allowInsert = false;
        private bool _allowUpdate = false;

        protected override bool GetAllowSelect()
        {
            return true;
        }

        protected override bool GetAllowDelete()
        {
            return _allowDelete;
        }

        protected override bool GetAllowInsert()
        {
            return _allowInsert;
        }

        protected override bool GetAllowUpdate()
        {
            return _allowUpdate;
        }

        public void SetAllowDelete(bool value)
        {
            _allowDelete = value;
        }

        public void SetAllowInsert(bool value)
        {
            _allowInsert = value;
        }

        public void SetAllowUpdate(bool value)
        {
            _allowUpdate = value;
        }
    }
}
