/*
 * Presents the rows of an IDataTableController's table as a flat list that mirrors an expandable
 * tree. A row's parent is the row whose key equals its tree field value, and top-level rows are
 * those whose tree field equals the root value. PerfomSelection rebuilds the list depth-first from
 * the root rows, descending only into rows whose integer key is in the expanded set, and records
 * which rows have children so a view can draw an expander. Expanding, collapsing, appending and
 * locating a row all change the expanded set and then rebuild the whole list, raising
 * ObjectsListChanged once per rebuild. Edits and deletions go to the controller, and the table
 * needs a primary key because parents and keys are found with Rows.Find.
 */
using System;
using System.Data;
using System.Collections.Generic;
using GingerCore.Config;

namespace GingerCore
{
    /// <summary>
    /// Реализация иерархического представления на основе IDataTableController и DataRow
    /// </summary>
    public class TreeGingerDataRowsView : List<DataRow>, IGingerDataRowsCollection, IGingerTreeDataObjectsCollection
    {
        /// <summary>
        /// Контроллер, с которым ассоциирован браузер-реализация
        /// </summary>
        protected IDataTableController _tableController;

        /// <summary>
        /// Сохраненные ключевые значения, которые развернуты (дети видны)
        /// </summary>
        private HashSet<int> _expandedRowsIDSet = new HashSet<int>();

        /// <summary>
        /// Сохраненные ключевые значения, которые имеют дочерние записи
        /// </summary>
        private HashSet<int> _withChildRowsIDSet = new HashSet<int>();

        /// <summary>
        /// Поле со значением родителя
        /// </summary>
        private string _treeFieldName;

        /// <summary>
        /// Поле с заголовком
        /// </summary>
        private string _displayFieldName;

        /// <summary>
        /// Значение, которое означает, что родителя нет
        /// </summary>
        private int _rootValue;

        /// <summary>
        /// Список корневых записей
        /// </summary>
        protected DataRow[] GetRootRows()
        {
            // Builds a DataTable.Select filter by concatenation: tree field ParentID with root
            // value 0 gives "ParentID = 0", sorted ascending by the display field.
            return _tableController.Table.Select(_treeFieldName + " = " + _rootValue.ToString(), _displayFieldName);
        }

        /// <summary>
        /// Список дочерних записей, для которых задано родительское значение
        /// </summary>
        protected DataRow[] GetChildRows(string parentKey)
        {
            // Excludes the parent itself, so a row whose tree field points at its own key is not
            // its own child and AddRow cannot descend into it again. parentKey is pasted into the
            // filter unquoted, so it must be a literal the expression parser accepts for the
            // column.
            return _tableController.Table.Select(_treeFieldName + " = " + parentKey + " AND " + _tableController.KeyFieldName + " <> " + parentKey, _displayFieldName);
        }

        /// <summary>
        /// Список дочерних записей, для которых задано родительское значение
        /// </summary>
        protected DataRow[] GetChildRows(DataRow parentRow)
        {
            // Uses GetKeyValue, so a parent whose key is not an integer is searched as -1, giving
            // for example "ParentID = -1 AND ID <> -1".
            return _tableController.Table.Select(_treeFieldName + " = " + GetKeyValue(parentRow) + " AND " + _tableController.KeyFieldName + " <> " + GetKeyValue(parentRow), _displayFieldName);
        }

        /// <summary>
        /// Поле заголовка
        /// </summary>
        protected virtual DataField GetSingleField()
        {
            // Returns null here; a derived class may override it to supply the field exposed as
            // SingleField.
            return null;
        }

        /// <summary>
        /// Является таблица записью с рутовым ключевым значением
        /// </summary>
        private bool IsRootKeyRow(DataRow row)
        {
            // True for a row whose own key equals the root value. A key that cannot be read as an
            // integer is taken as 0, so with the default root value 0 such a row counts as a
            // root-key row.
            return _rootValue.Equals(ValueUtils.ValueAsInteger(row[_tableController.KeyFieldName], 0));
        }

        /// <summary>
        /// Возвратить строку, являющуюся родительской для заданной
        /// </summary>
        private DataRow GetParentRow(DataRow childRow)
        {
            // DataRowCollection.Find searches the primary key, so the table must have one set or
            // Find throws MissingPrimaryKeyException.
            DataRow parentRow = _tableController.Table.Rows.Find(childRow[_treeFieldName]);

            // если родительская строка является корневой
            if (parentRow != null && IsRootKeyRow(parentRow))
            {
                // A parent that is the root-key row is treated as no parent, which makes its
                // children top-level for GetLevel, GetRootRow and GetParentIndex.
                parentRow = null;
            }
            return parentRow;
        }

        /// <summary>
        /// Рекурсивно возвратить строку, которая является корневой
        /// </summary>
        private DataRow GetRootRow(DataRow row, bool expandTree)
        {
            // Walks up until GetParentRow returns null; the parent links must end somewhere, since
            // a loop of links would recurse without limit.
            DataRow parentRow = GetParentRow(row);
            // если родителя нет
            if (parentRow == null)
            {
                return row;
            }
            // иначе разворачиваем, если надо...
            if (expandTree)
            {
                // With expandTree each ancestor's key joins the expanded set, so the starting row
                // is listed after the next PerfomSelection; for C under B under A, the keys of B
                // and A are added and A is returned.
                _expandedRowsIDSet.Add(GetKeyValue(parentRow));
            }
            // ...и рекурсивно являемся
            return GetRootRow(parentRow, expandTree);
        }

        /// <summary>
        /// Возвратить ключевое целочисленное (32пт) значение, если таковое есть или вернуть -1
        /// </summary>
        private int GetKeyValue(DataRow row)
        {
            // -1 is the fallback for a null or non-integer key, and all such rows share that
            // single entry in the expanded and has-children sets.
            return ValueUtils.ValueAsInteger(row[_tableController.KeyFieldName], -1);
        }

        /// <summary>
        /// Возвратить целочисленное (32пт) значение родителя, если таковое задано иначе -1 или 0
        /// </summary>
        private int GetParentValue(DataRow row)
        {
            return ValueUtils.ValueAsInteger(row[_treeFieldName], -1);
        }

        /// <summary>
        /// Рекурсивное добавление строк, которые не развернуты (только ветка)
        /// </summary>
        private void AddRow(DataRow row)
        {
            // добавляем
            Add(row);
            // если текущая таблица является корневой, то продолжим с чилдами ее - не надо
            if (IsRootKeyRow(row))
            {
                // Root-key rows are listed but never descended into: every top-level row points at
                // them through the tree field, so descending would list all root rows a second
                // time.
                return;
            }

            // множество дочерних таблиц
            DataRow[] children = GetChildRows(row);
            // если есть дети - то нарисуем, что есть знак дерева
            if (children.Length > 0)
            {
                // Recorded even when the row stays collapsed, so HasChilds can report an expander
                // for a row whose children are not in the list.
                _withChildRowsIDSet.Add(GetKeyValue(row));

                // если строка по данному ключу была развернута, то добавить всех ее чилдов в список
                if (_expandedRowsIDSet.Contains(GetKeyValue(row)))
                {
                    // Children follow their parent depth-first in display-field order. For A(1)
                    // with children B(2) and C(3), and D(4) under B, the list is A, B, D, C when 1
                    // and 2 are expanded and A, B, C when only 1 is.
                    for (int i = 0; i < children.Length; i++)
                    {
                        AddRow(children[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Полная перевыборка
        /// </summary>
        protected void PerfomSelection()
        {
            // The has-children set is rebuilt from scratch while the expanded set is kept, so
            // expansion state survives every rebuild, including after a reload.
            Clear();
            _withChildRowsIDSet.Clear();

            DataRow[] rows = GetRootRows();

            for (int i = 0; i < rows.Length; i++)
            {
                AddRow(rows[i]);
            }
            // Listeners are notified once, after the whole list is rebuilt, not once per row.
            RaiseListChanged();
        }


        /// <summary>
        /// Инициализировать класс браузера
        /// </summary>
        protected internal bool Initialize(string treeFieldName, string displayFieldName, int rootValue = 0)
        {
            // Errors are reported through _tableController, so a derived class must assign the
            // controller before calling. Unlike the public constructor, this returns false instead
            // of throwing and does not build the list.
            if (string.IsNullOrWhiteSpace(treeFieldName))
            {
                _tableController.AppManager.SendConfigurationError("Child field name is empty");
                return false;
            }
            if (!_tableController.DataFields.Contains(treeFieldName))
            {
                _tableController.AppManager.SendConfigurationError("Field '" + treeFieldName + "' not exist in controller");
                return false;
            }
            // The tree field stays assigned even if the display field check below fails.
            _treeFieldName = treeFieldName;

            if (string.IsNullOrWhiteSpace(displayFieldName))
            {
                _tableController.AppManager.SendConfigurationError("Display field name is empty");
                return false;
            }
            if (!_tableController.DataFields.Contains(displayFieldName))
            {
                _tableController.AppManager.SendConfigurationError("Field '" + displayFieldName + "' not exist in controller");
                return false;
            }
            _displayFieldName = displayFieldName;

            _rootValue = rootValue;

            return true;
        }

        /// <summary>
        /// Конструктор для наследников (инициализация через Initialize)
        /// </summary>
        protected internal TreeGingerDataRowsView()
        {
        }

        /// <summary>
        /// Создать иерархическое представление по контроллеру таблицы
        /// </summary>
        public TreeGingerDataRowsView(IDataTableController controller, string treeFieldName, string displayFieldName, int rootValue = 0)
            : base(controller.Table.Rows.Count)
        {
            // Performs the same checks as Initialize but throws on failure, so a constructed
            // instance always has valid field names.
            _tableController = controller;
            if (_tableController == null)
            {
                throw new Exception("IDataTableController is null");
            }
            if (string.IsNullOrWhiteSpace(treeFieldName))
            {
                throw new Exception("Child field name is empty");
            }
            if (!_tableController.DataFields.Contains(treeFieldName))
            {
                throw new Exception("Field '" + treeFieldName + "' not exist in controller");
            }
            _treeFieldName = treeFieldName;

            if (string.IsNullOrWhiteSpace(displayFieldName))
            {
                throw new Exception("Display field name is empty");
            }
            if (!_tableController.DataFields.Contains(displayFieldName))
            {
                throw new Exception("Field '" + displayFieldName + "' not exist in controller");
            }
            _displayFieldName = displayFieldName;

            _rootValue = rootValue;

            // The list is filled immediately; all roots start collapsed because the expanded set
            // is empty.
            PerfomSelection();
        }

        #region IGingerTreeDataObjectsCollection

        /// <summary>
        /// Имя поля заголовка
        /// </summary>
        public string DisplayFieldName
        {
            get
            {
                return _displayFieldName;
            }
        }

        /// <summary>
        /// Имя поля родителя из таблицы
        /// </summary>
        public string ParentFieldName
        {
            get
            {
                return _treeFieldName;
            }
        }

        public DataField SingleField
        {
            get
            {
                return GetSingleField();
            }
        }
        #endregion IGingerTreeDataObjectsCollection

        #region IGingerDataObjectsCollection

        public DataTable Table
        {
            get
            {
                return _tableController.Table;
            }
        }

        /// <summary>
        /// Способ сохранения - определяется контроллером (отложенное сохранение, если нет автосохранения)
        /// </summary>
        public bool DelayedSave
        {
            get
            {
                // Saving is delayed exactly when the controller does not save automatically.
                return !_tableController.AutoSave;
            }
        }

        /// <summary>
        /// Разрешить добавление? Разрешения из контроллера
        /// </summary>
        public bool AllowAdd
        {
            get
            {
                return _tableController.AllowAdd;
            }
        }

        /// <summary>
        /// Разрешить обновление? Разрешения из контроллера
        /// </summary>
        public bool AllowUpdate
        {
            get
            {
                return _tableController.AllowUpdate;
            }
        }

        /// <summary>
        /// Разрешить удаление? Разрешения из контроллера
        /// </summary>
        public bool AllowRemove
        {
            get
            {
                return _tableController.AllowDelete;
            }
        }

        /// <summary>
        /// Сортировать в обратном порядке
        /// </summary>
        public bool SortDescendant
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Поле сортировки
        /// </summary>
        public string SortFieldName
        {
            get
            {
                // The order is fixed: ascending by display field, the same order the Select calls
                // use.
                return _displayFieldName;
            }
        }

        /// <summary>
        /// Выполняется ли фильтрация
        /// </summary>
        public bool Filtered
        {
            get
            {
                return false;
            }
            // Filtering is not supported; the assigned value is discarded and the getter always
            // returns false.
            set
            {
            }
        }

        /// <summary>
        /// Набор полей данных
        /// </summary>
        public DataFieldSet DataFields
        {
            get
            {
                return _tableController.DataFields;
            }
        }

        /// <summary>
        /// Движок фильтрации (задается способ фильтрации, но сама фильтрация устанавливается через IGingerFilterable)
        /// </summary>
        public IGingerFilterEngine Filter
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Калькулятор итогов
        /// </summary>
        public ITotalCalculator TotalCalculator
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Менеджер условий
        /// </summary>
        public ConditionCheckerSet ConditionManager
        {
            get
            {
                // Backed by a field declared with the iterator members; the same instance is
                // returned on every call.
                return _conditionManager;
            }
        }

        /// <summary>
        /// ЕстьERP-контекст
        /// </summary>
        public bool GlobalContextExists
        {
            get
            {
                return DataFields.HasGlobalContext;
            }
        }
        #endregion IGingerDataObjectsCollection

        #region IGingerObjectList

        /// <summary>
        /// Список редактируемый - всегда истина, если нет разрешения - осуществляется просмотр
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Обновляемый ли список
        /// </summary>
        public bool IsRefreshable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Список фильтруемый - сортировка делается через компаратор структуры источника
        /// </summary>
        public bool AllowFilter
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Событие изменения списка
        /// </summary>
        public event EventHandler ObjectsListChanged;

        /// <summary>
        /// Сортировка не поддерживается
        /// </summary>
        public bool ApplySort(string dataPropertyName)
        {
            return false;
        }

        /// <summary>
        /// Добавить запись и вернуть ее индекс в списке
        /// </summary>
        public int ExecuteAppend(IGingerValuesContext context)
        {
            // The controller creates the row from the context; null means the insert did not
            // happen, and -1 is returned.
            DataRow row = _tableController.AddRow(context);
            if (row == null)
            {
                return -1;
            }
            // After the rebuild the new row is located by its key. IndexOf expands the row's
            // ancestors, so a row added under a collapsed parent becomes visible.
            PerfomSelection();
            return IndexOf(row[_tableController.KeyFieldName]);
        }

        /// <summary>
        /// Удалить запись по индексу
        /// </summary>
        public bool ExecuteRemove(int rowIndex)
        {
            // The index is turned into a context built from the row, so the delete is keyed by the
            // row's values; an index outside the list throws in GetContext.
            return ExecuteRemove(GetContext(rowIndex));
        }

        /// <summary>
        /// Удалить запись по контексту
        /// </summary>
        public bool ExecuteRemove(IGingerValuesContext context)
        {
            // After a successful delete the controller reloads its data; this method does not
            // rebuild the list itself.
            if (_tableController.Delete(new GingerContext(context)))
            {
                _tableController.LoadData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Обновить запись
        /// </summary>
        public bool ExecuteUpdate(int rowIndex, IGingerValuesContext context)
        {
            // The index is only validated; the row to change is identified by the context's
            // values, not by the row at rowIndex.
            if (GetRow(rowIndex) == null)
            {
                return false;
            }
            return _tableController.Update(new GingerContext(context));
        }

        /// <summary>
        /// Обновить строку или весь список
        /// </summary>
        public bool ExecuteRefresh(int rowIndex = -1)
        {
            // A valid index whose row the controller refreshes ends here; a negative index,
            // including the default -1, or a failed row refresh falls through to a full reload.
            if (rowIndex >= 0 && _tableController.RefreshRow(GetRow(rowIndex)))
            {
                return true;
            }
            try
            {
                // Exceptions from the reload are reported as critical and turned into false.
                ReloadSource(null);
            }
            catch (Exception ex)
            {
                _tableController.AppManager.SendMessage(ex, _tableController.GetDisplayName(), MessageLevel.critical);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Контекст значений строки
        /// </summary>
        public virtual IGingerValuesContext GetContext(int rowIndex)
        {
            // Throws for an index outside the list, unlike GetRow, which returns null.
            return new GingerContext(this[rowIndex]);
        }

        public DataFieldSet GetDataFieldSet(GingerAppManager appManager)
        {
            return DataFields;
        }

        public GingerContext GetGlobalContext(int index)
        {
            return DataFields.GetGlobalContext(GetRow(index));
        }

        /// <summary>
        /// Строка по индексу или null
        /// </summary>
        public DataRow GetRow(int index)
        {
            // Bounds-checked access used by most row members, so bad indexes give null, false or 0
            // instead of an exception.
            if (index >= 0 && index < Count)
            {
                return this[index];
            }
            return null;
        }

        public object GetValue(string dataPropertyName, int rowIndex)
        {
            DataRow row = GetRow(rowIndex);
            if (row == null)
            {
                return null;
            }
            // Looks the column up by name on the row's table; an unknown name gives -1, and the
            // method returns null.
            int columnIndex = row.Table.Columns.IndexOf(dataPropertyName);
            if (columnIndex < 0)
            {
                return null;
            }
            return row[columnIndex];
        }

        public object GetValue(DataField df, int rowIndex)
        {
            return df.GetValue(GetRow(rowIndex));
        }

        public object GetObject(int rowIndex)
        {
            return GetRow(rowIndex);
        }

        public ValueControllerSet GetValuesControllerAdd(IGingerValuesContext context)
        {
            // Add editors use the controller's add fields prefilled from the given context; the
            // update editors below use its edit fields prefilled from the row.
            ValueControllerSet values = new ValueControllerSet(_tableController.GetDataFieldsForAdd());
            values.SetContextValues(context);
            return values;
        }

        public ValueControllerSet GetValuesControllerUpdate(int rowIndex)
        {
            ValueControllerSet values = new ValueControllerSet(_tableController.GetDataFieldsForEdit());
            values.SetContextValues(GetContext(rowIndex));
            return values;
        }

        /// <summary>
        /// Оповестить об изменении списка
        /// </summary>
        public void RaiseListChanged()
        {
            ObjectsListChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Перезагрузить данные контроллера и перевыбрать
        /// </summary>
        public void ReloadSource(GingerContext parametersContext = null)
        {
            // parametersContext is not used; the controller reloads its own data and the list is
            // rebuilt with the current expansion state.
            _tableController.LoadData();
            PerfomSelection();
        }

        public bool SetValue(object value, int rowIndex, string dataProperty)
        {
            DataRow row = GetRow(rowIndex);
            if (row == null)
            {
                return false;
            }
            // An unknown property name gives false without reaching the controller.
            DataField field = _tableController.DataFields.Find(dataProperty);
            if (field == null)
            {
                return false;
            }
            return _tableController.SetValue(row, field, value);
        }
        #endregion IGingerObjectList

        #region IGingerTreeList Members

        /// <summary>
        /// Развернуть
        /// </summary>
        public bool SetExpanded(int rowIndex)
        {
            DataRow row = GetRow(rowIndex);
            if (row == null)
            {
                return false;
            }
            // Adding a key already in the set changes nothing, but the list is still rebuilt.
            _expandedRowsIDSet.Add(GetKeyValue(row));
            PerfomSelection();
            return true;
        }

        /// <summary>
        /// Свернуть
        /// </summary>
        public bool SetCollapsed(int rowIndex)
        {
            DataRow row = GetRow(rowIndex);
            if (row == null)
            {
                return false;
            }
            int value = GetKeyValue(row);
            // Only this row's key is removed; expanded descendants stay in the set and reappear
            // expanded when the row is opened again.
            if (_expandedRowsIDSet.Contains(value))
            {
                _expandedRowsIDSet.Remove(value);
            }
            PerfomSelection();
            return true;
        }

        public bool IsExpanded(int rowIndex)
        {
            DataRow row = GetRow(rowIndex);
            if (row == null)
            {
                return false;
            }
            return _expandedRowsIDSet.Contains(GetKeyValue(row));
        }

        public void CollapseAll()
        {
            // Emptying the set leaves only root rows and root-key rows in the rebuilt list.
            _expandedRowsIDSet.Clear();
            PerfomSelection();
        }

        public void ExpandAll()
        {
            // Rebuilds the expanded set from scratch with every row that has at least one child,
            // so the whole tree is listed afterwards; this runs one Select per table row.
            _expandedRowsIDSet.Clear();
            DataRow[] rows = _tableController.Table.Select();
            for (int i = 0; i < rows.Length; i++)
            {
                if (GetChildRows(rows[i]).Length > 0)
                {
                    _expandedRowsIDSet.Add(GetKeyValue(rows[i]));
                }
            }
            PerfomSelection();
        }

        public bool HasChilds(int rowIndex)
        {
            DataRow row = GetRow(rowIndex);
            if (row == null)
            {
                return false;
            }
            // The answer comes from the set filled during the last rebuild, so it is only as
            // current as the last PerfomSelection.
            return _withChildRowsIDSet.Contains(GetKeyValue(row));
        }

        public int GetLevel(int rowIndex)
        {
            DataRow row = GetRow(rowIndex);
            if (row == null)
            {
                return 0;
            }
            // Counts ancestors up to a row without a parent: C under B under top-level A gives 2,
            // and a child of the root-key row gives 0.
            int lvl = 0;
            DataRow parent = GetParentRow(row);
            while (parent != null)
            {
                lvl++;
                parent = GetParentRow(parent);
            }
            return lvl;
        }
        #endregion IGingerTreeList Members

        #region IGingerDataIteratorResult Members

        /// <summary>
        /// Created once per instance and returned by ConditionManager.
        /// </summary>
        ConditionCheckerSet _conditionManager = new ConditionCheckerSet();

        public int IndexOf(object key)
        {
            if (key == null)
            {
                return -1;
            }

            // DataRow
            DataRow row = null;
            // Accepts either a DataRow or a primary-key value; a blank key string returns -1
            // before any search.
            if (key is DataRow)
            {
                row = key as DataRow;
            }
            else
            {
                if (string.IsNullOrWhiteSpace(key.ToString()))
                {
                    return -1;
                }
                row = _tableController.Table.Rows.Find(key);
            }
            if (row == null)
            {
                return -1;
            }
            // Expands every ancestor of the row as a side effect, so calling IndexOf changes what
            // the list shows and raises ObjectsListChanged.
            if (GetRootRow(row, true) == null)
            {
                return -1;
            }
            // так как все развернули - выполняем выборку
            PerfomSelection();
            // и теперь выполняем просмотр по списку
            for (int i = 0; i < this.Count; i++)
            {
                // Linear search comparing DataRow instances, over the list just rebuilt.
                if (this[i].Equals(row))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Получить список полей, имеющих стиль. Для экономии ресурсов - хотябы без всяких вычислительных свойств
        /// Список этот используется для процесса отображения
        /// </summary>
        public DataField[] GetFormatConditionFields()
        {
            if (_tableController == null)
            {
                return new DataField[0];
            }

            List<DataField> fields = new List<DataField>();
            for (int i = 0; i < DataFields.Count; i++)
            {
                // Only fields that act as comparers and are not virtual are returned.
                if (DataFields[i].IsComparer && !DataFields[i].IsVirtual)
                {
                    fields.Add(DataFields[i]);
                }
            }
            return fields.ToArray();
        }

        /// <summary>
        /// Высвободить ресурсы
        /// </summary>
        public virtual void Release()
        {
            if (_tableController == null)
            {
                return;
            }
            // Clears the list and stops listening to the controller; the expanded set is kept.
            this.Clear();
            _tableController.RemoveListenCollection(this);
        }

        /// <summary>
        /// Перевыбрать данные
        /// </summary>
        public void ResetList()
        {
            PerfomSelection();
        }

        #endregion IGingerDataIteratorResult Members

        #region IGingerObjectList Members

        public int GetParentIndex(int rowIndex)
        {
            DataRow row = GetRow(rowIndex);
            if (row == null)
            {
                return -1;
            }
            DataRow parentRow = GetParentRow(row);
            if (parentRow == null)
            {
                return -1;
            }
            // IndexOf expands the parent's ancestors first, so the parent is listed before it is
            // searched for.
            return IndexOf(parentRow);
        }

        #endregion IGingerObjectList Members

        #region IGingerElement Members

        public object GetKey(int rowIndex)
        {
            return DataUtils.PrimaryKeyValue(GetRow(rowIndex));
        }
        #endregion IGingerElement Members
        #region IGingerDocumentChild Members

        public int[] GetAcceptableReferenceBooksID()
        {
            return new int[0];
        }

        #endregion IGingerDocumentChild Members

        #region IGingerContextOwner Members

        public ConfigItem GetOwnerConfiguration()
        {
            if (_tableController == null)
            {
                return null;
            }
            return _tableController.Configuration;
        }

        #endregion IGingerContextOwner Members



        #region IGingerEntityManagerOwner Members

        public GingerEntityContext GetGlobalEntityContext(int index)
        {
            return new GingerEntityContext(this, index);
        }

        #endregion IGingerEntityManagerOwner Members

        #region IGingerDataIteratorResult Members

        /// <summary>
        /// Убеждается что тот ключ, который задан, находится в комплекте, то есть раскрываются все узлы, включающие родителей и собсвенно ключ + возвращает ключевое значение
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <param name="listIndex">Установленное после вызова значение 0..n - в списке BG, -1 - ключа нет </param>
        /// <returns>bool - всегда false</returns>
        public bool InsureChildKey(object key, out int listIndex)
        {
            // listIndex starts at -1 and stays so when the key is not found in the table.
            listIndex = -1;

            DataRow row = _tableController.Table.Rows.Find(key);
            if (row == null)
            {
                return false;
            }

            DataRow rParent = GetParentRow(row);
            if (rParent == null)
            {
                // For a top-level row everything is expanded. Otherwise the parent is located,
                // which expands its own ancestors, and is then expanded itself so that the row
                // becomes visible.
                ExpandAll();
            }
            else
            {
                SetExpanded(IndexOf(rParent));
            }
            listIndex = IndexOf(row);
            // The result is always false; callers must read listIndex instead.
            return false;
        }
        #endregion IGingerDataIteratorResult Members
    } // TreeGingerDataRowsView

} // namespace
