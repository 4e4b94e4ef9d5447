/*
 * Runs a scripted clean-up of one table from a DataSet and then copies its rows into a destination
 * table built from DataField definitions. Each public edit (join, replace, ungroup, fill down,
 * remove rows, add column) changes SourceTable in place and appends a macro text such as
 * "FillDown(1, 2, 0);" to _macrosList. GetMacrosText joins these macros into a script, and
 * RunScript or RunScriptByStep parses a script back into the same public calls. Column links from
 * source to destination go through LinkerManager, and ExecuteTransfere copies one destination row
 * per linked source row. When SaveCopyTable is set, each checked edit first snapshots SourceTable
 * so that a failure can roll it back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec.Ginger4 {
  public class ImportAutoManager {
    /// <summary>
    /// Names of the system columns that PgenerateDestinationTable adds and that the transfer and
    /// invalidate steps fill.
    /// </summary>
    public static string SOURCE_ROW_INDEX = "SourceRowIndex";
    public static string SOURCE_COLUMN_OUTPUT_INDEX = "SourceColumnOutputIndex";
    public static string SOURCE_TABLE_NAME = "SourceTableName";
    public static string SOURCE_ROW = "SourceRow";
    public static string SOURCE_COLUMN = "SourceColumn";

    // private fields
    private DataSet _sourceDataSet;
    /// <summary>
    /// The table every edit works on; it is either picked from _sourceDataSet or assigned directly
    /// through SourceTable.
    /// </summary>
    private DataTable _sourceTable;
    /// <summary>
    /// Snapshot of SourceTable taken by PcheckSourceTable while SaveCopyTable is set;
    /// PrestorePreviouseCopy consumes it and sets it back to null.
    /// </summary>
    private DataTable _copyTable;
    private DataTable _destinationTable;
    /// <summary>
    /// Recorded macro texts, each ending in ';', in the order the operations succeeded.
    /// </summary>
    private List<string> _macrosList;
    private DataColumnsLinkerManager _linkerManager;
    private bool _saveCopyTable;
    /// <summary>
    /// Field definitions kept from the last call to PgenerateDestinationTable.
    /// </summary>
    private DataField[] _destInfos;

    /// <summary>
    /// Returns true when the rows after checkigRowIndex, up to level - 1 of them, all have an empty
    /// check cell. For level 3 at row 5 it tests rows 6 and 7; for level 1 or less the loop does
    /// not run and the result is true.
    /// </summary>
    private bool PcheckLevel(int checkigRowIndex, int level, DataColumn checkColumn) {
      for (int c = 1; c < level; ++c) {
        if (!string.IsNullOrEmpty(SourceTable.Rows[checkigRowIndex + c][checkColumn]
          .ToString())) {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// These three helpers raise their events only when there are subscribers, because of the
    /// null-conditional invoke.
    /// </summary>
    private void PraiseSourceChangedEvent() {
      SourceChanged?.Invoke(this, new EventArgs());
    }

    private void PraiseErrorOccuredEvent(string errorMessage) {
      ErrorOccured?.Invoke(this, new DMStringEventArgs(errorMessage));
    }

    private void PraiseMappingChangedEvent() {
      MappingChanged?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Rebuilds SourceTable from the snapshot after a failed edit. The columns are cleared and
    /// re-added with the copy's names and types before Merge, so the restored rows match the copied
    /// schema. The snapshot is then disposed, so a second failure before a new PcheckSourceTable
    /// call changes nothing.
    /// </summary>
    private void PrestorePreviouseCopy() {
      if (_copyTable == null) {
        return;
      }

      SourceTable.Clear();
      SourceTable.Columns.Clear();

      for (int c = 0; c < _copyTable.Columns.Count; ++c) {
        SourceTable.Columns.Add(_copyTable.Columns[c].ColumnName, _copyTable.Columns[c]
          .DataType);
      }

      SourceTable.Merge(_copyTable);

      _copyTable.Dispose();
      _copyTable = null;

      PraiseSourceChangedEvent();
    }

    private bool PgetCopyExists() {
      return _copyTable != null;
    }

    /// <summary>
    /// Every checked operation calls this first: it throws when no source table is set, and with
    /// SaveCopyTable on it replaces any older snapshot with a fresh copy. The copy is taken before
    /// the column indexes are validated, so even a call that later fails on an index renews the
    /// snapshot.
    /// </summary>
    private void PcheckSourceTable() {
      if (SourceTable == null) {
        throw new Exception("Source table not defined");
      }

      if (SaveCopyTable) {
        if (_copyTable != null) {
          _copyTable.Dispose();
          _copyTable = null;
        }

        _copyTable = SourceTable.Copy();
      }
    }

    /// <summary>
    /// Valid indexes run from 0 to Columns.Count - 1; anything else throws, so the caller never
    /// reaches its try block.
    /// </summary>
    private void PcheckIndex(int index) {
      if (index < 0 || index >= SourceTable.Columns.Count) {
        throw new Exception("Invalid column index");
      }
    }

    /// <summary>
    /// Needs the three system columns to exist, as PgenerateDestinationTable creates them. Null or
    /// DBNull row and output indexes become -1, and every row is stamped with the current source
    /// table name. After that, each field that has a Calculator gets its column if it is missing
    /// and is computed for every row.
    /// </summary>
    private void PinvalidateDestinationTable(DataField[] infos) {
      for (int c = 0; c < DestinationTable.Rows.Count; ++c) {
        object r = DestinationTable.Rows[c][SOURCE_ROW_INDEX];
        if (r == null) {
          DestinationTable.Rows[c][SOURCE_ROW_INDEX] = -1;
        } else if (r == DBNull.Value) {
          DestinationTable.Rows[c][SOURCE_ROW_INDEX] = -1;
        }

        r = DestinationTable.Rows[c][SOURCE_COLUMN_OUTPUT_INDEX];
        if (r == null) {
          DestinationTable.Rows[c][SOURCE_COLUMN_OUTPUT_INDEX] = -1;
        } else if (r == DBNull.Value) {
          DestinationTable.Rows[c][SOURCE_COLUMN_OUTPUT_INDEX] = -1;
        }

        DestinationTable.Rows[c][SOURCE_TABLE_NAME] = SourceTable.TableName;
      }

      // Fields are handled in array order, so a calculator can read values that earlier calculated
      // fields already wrote into the same row.
      for (int s = 0; s < infos.Length; ++s) {
        if (infos[s].Calculator != null) {
          DataField f = infos[s];

          if (DestinationTable.Columns.IndexOf(f.FieldName) < 0) {
            DestinationTable.Columns.Add(f.FieldName, f.DataType);
          }

          // Calculate
          for (int i = 0; i < DestinationTable.Rows.Count; ++i) {
            // GingerContext is built over the whole destination row, so the calculator sees every
            // column of that row, system columns included.
            DestinationTable.Rows[i][f.FieldName] = f.GetCalculatedValue(
              new GingerContext(DestinationTable.Rows[i]));
          }
        }
      }
    }

    /// <summary>
    /// Takes the text between the first "(" and the first ")", splits it on commas and trims each
    /// piece. "Ungroup(0, 1, 2, 3, True)" gives ["0","1","2","3","True"]. Because of this rule, raw
    /// commas or parentheses inside string parameters must be wrapped first by PwrapReplaceString.
    /// </summary>
    private string[] PextractParams(string step) {
      int index0 = step.IndexOf("(");
      int index1 = step.IndexOf(")");
      string[] parms = step.Substring(index0 + 1, index1 - index0 - 1)
        .Split(new[] { ',' });
      List<string> outParams = new List<string>();
      for (int i = 0; i < parms.Length; ++i) {
        outParams.Add(parms[i].Trim());
      }

      return outParams.ToArray();
    }

    /// <summary>
    /// Replaces the four characters that would break script parsing with placeholder tokens, so
    /// that "a,(b)" is stored as "a#004##001#b#002#". A null value becomes an empty string.
    /// </summary>
    private string PwrapReplaceString(string value) {
      if (value == null) {
        return string.Empty;
      }

      StringBuilder b = new StringBuilder();

      for (int i = 0; i < value.Length; ++i) {
        if (value[i].Equals('(')) {
          b.Append("#001#");
        } else if (value[i].Equals(')')) {
          b.Append("#002#");
        } else if (value[i].Equals(';')) {
          b.Append("#003#");
        } else if (value[i].Equals(',')) {
          b.Append("#004#");
        } else {
          b.Append(value[i]);
        }
      }

      return b.ToString();
    }

    /// <summary>
    /// Reverses PwrapReplaceString so that a string read from a script is passed to the operation
    /// in its original form.
    /// </summary>
    private string PunwrapReplaceString(string value) {
      return value.Replace("#001#", "(").Replace("#002#", ")").Replace("#003#", ";")
        .Replace("#004#", ",");
    }

    // Check column
    private void PcheckColumnForDecimal(DataColumn column) {
      // Every cell that parses as a decimal is written back as a decimal value and has its error
      // cleared; every other cell gets an error text instead of an exception. The double, float
      // and integer checks below follow the same pattern.
      for (int i = 0; i < SourceTable.Rows.Count; ++i) {
        if (decimal.TryParse(SourceTable.Rows[i][column].ToString(), out decimal v)) {
          SourceTable.Rows[i][column] = v;
          SourceTable.Rows[i]
            .SetColumnError(column, null);
        } else {
          SourceTable.Rows[i]
            .SetColumnError(column, "Is not decimal");
        }
      }
    }

    private void PcheckColumnForDouble(DataColumn column) {
      for (int i = 0; i < SourceTable.Rows.Count; ++i) {
        if (double.TryParse(SourceTable.Rows[i][column].ToString(), out double v)) {
          SourceTable.Rows[i][column] = v;
          SourceTable.Rows[i]
            .SetColumnError(column, null);
        } else {
          SourceTable.Rows[i]
            .SetColumnError(column, "Is not double");
        }
      }
    }

    private void PcheckColumnForFloat(DataColumn column) {
      for (int i = 0; i < SourceTable.Rows.Count; ++i) {
        if (float.TryParse(SourceTable.Rows[i][column].ToString(), out float v)) {
          SourceTable.Rows[i][column] = v;
          SourceTable.Rows[i]
            .SetColumnError(column, null);
        } else {
          SourceTable.Rows[i]
            .SetColumnError(column, "Is not float");
        }
      }
    }

    private void PcheckColumnForInt32(DataColumn column) {
      for (int i = 0; i < SourceTable.Rows.Count; ++i) {
        if (int.TryParse(SourceTable.Rows[i][column].ToString(), out int v)) {
          SourceTable.Rows[i][column] = v;
          SourceTable.Rows[i]
            .SetColumnError(column, null);
        } else {
          SourceTable.Rows[i]
            .SetColumnError(column, "Is not integer");
        }
      }
    }

    /// <summary>
    /// Marks only the empty cells and leaves any error already set on non-empty cells unchanged.
    /// </summary>
    private void PcheckColumnForStringNotEmpty(DataColumn column) {
      for (int i = 0; i < SourceTable.Rows.Count; ++i) {
        if (string.IsNullOrEmpty(SourceTable.Rows[i][column].ToString())) {
          SourceTable.Rows[i]
            .SetColumnError(column, "Empty values not allowed");
        }
      }
    }

    /// <summary>
    /// Clears the error on every cell of the column.
    /// </summary>
    private void PcheckColumnForNothing(DataColumn column) {
      for (int i = 0; i < SourceTable.Rows.Count; ++i) {
        SourceTable.Rows[i]
          .SetColumnError(column, null);
      }
    }

    /// <summary>
    /// Picks the validation from the linked target column: the output-index column gets no check,
    /// numeric types are parsed, and a non-nullable column of any other type only rejects empty
    /// values. The first matching type wins, and a nullable non-numeric target gets no check at
    /// all.
    /// </summary>
    private void PcheckColumnValues(DataColumnsLinker linker) {
      // Special case for RowIndex
      if (linker.TargetColumn.ColumnName.Equals(DataColumnsLinkerManager
        .SOURCE_COLUMN_OUTPUT_INDEX)) {
        PcheckColumnForNothing(linker.SourceColumn);
        return;
      }

      if (linker.TargetColumn.DataType.Equals(typeof(decimal))) {
        PcheckColumnForDecimal(linker.SourceColumn);
        return;
      }

      if (linker.TargetColumn.DataType.Equals(typeof(float))) {
        PcheckColumnForFloat(linker.SourceColumn);
        return;
      }

      if (linker.TargetColumn.DataType.Equals(typeof(double))) {
        PcheckColumnForDouble(linker.SourceColumn);
        return;
      }

      if (linker.TargetColumn.DataType.Equals(typeof(int))) {
        PcheckColumnForInt32(linker.SourceColumn);
        return;
      }

      if (!linker.TargetColumn.AllowDBNull) {
        PcheckColumnForStringNotEmpty(linker.SourceColumn);
      }
    }

    // Exec
    private void PexecuteSelectTable(string tableName) {
      // The old links point at columns of the table being replaced, so they are released first.
      // Going through the public ReleaseAllColumns also records a "ReleaseAllColumns();" macro
      // ahead of the SelectTable macro.
      if (LinkerManager.HasMapping) {
        ReleaseAllColumns();
      }

      // The table is looked up by name in SourceDataSet, so SourceDataSet has to be set before
      // this runs.
      SourceTable = SourceDataSet.Tables[tableName];
    }

    /// <summary>
    /// Merges text from addedColumn into currentColumn row by row, separated by one space. With "A"
    /// and "B", append gives "A B" and prepend gives "B A"; an empty current cell just takes "B",
    /// and an empty added cell leaves the row unchanged. The added column itself is not cleared.
    /// </summary>
    private void PexecuteJoinColumn(DataColumn currentColumn, DataColumn addedColumn, bool append) {
      for (int i = 0; i < SourceTable.Rows.Count; ++i) {
        string addedValue = SourceTable.Rows[i][addedColumn].ToString();
        if (!string.IsNullOrEmpty(addedValue)) {
          string destValue = SourceTable.Rows[i][currentColumn].ToString();
          if (string.IsNullOrEmpty(destValue)) {
            SourceTable.Rows[i][currentColumn] = addedValue;
          } else {
            if (append) {
              destValue = destValue + " " + addedValue;
            } else {
              destValue = addedValue + " " + destValue;
            }

            SourceTable.Rows[i][currentColumn] = destValue;
          }
        }
      }
    }

    /// <summary>
    /// A row whose check cell is empty counts as a group header; each later row with a non-empty
    /// check cell gets the last header text put in front of its value. With append, consecutive
    /// headers "A" and "B" followed by data "x" give "A B x". Without append only the latest header
    /// is used, giving "B x".
    /// </summary>
    private void PexecuteUngroup(DataColumn groupColumn, DataColumn valueColumn,
      DataColumn checkColumn, int startRowIndex, bool append) {
      string group = string.Empty;
      string previouseGroup = string.Empty;

      // Rows before startRowIndex are neither read as headers nor prefixed.
      for (int i = startRowIndex; i < SourceTable.Rows.Count; ++i) {
        // Get new values
        if (string.IsNullOrEmpty(SourceTable.Rows[i][checkColumn]
          .ToString())) {
          // New group name start
          if (append) {
            if (group.Length == 0) {
              group = SourceTable.Rows[i][groupColumn]
                .ToString();
            } else {
              group = group + " " + SourceTable.Rows[i][groupColumn]
                .ToString();
            }
          } else {
            group = SourceTable.Rows[i][groupColumn]
              .ToString();
          }

          // previouseGroup survives data rows, so every data row up to the next header gets the
          // same prefix. group is reset so that headers after a data row start a new name instead
          // of extending the old one.
          previouseGroup = group;
        } else {
          // Concat new group name
          SourceTable.Rows[i][valueColumn] = previouseGroup + " " + SourceTable.Rows[i][valueColumn]
            .ToString();

          // Reset group name
          group = string.Empty;
        }
      }
    }

    /// <summary>
    /// For each data row (non-empty check cell) it looks exactly level rows back. If that row and
    /// the level - 1 rows after it have empty check cells, its section text becomes the current
    /// name, and the name is put in front of the data row's value. With level 2, header "Sec" at
    /// row 0, a blank row 1 and data "x" at row 2 give "Sec x".
    /// </summary>
    private void PexecuteSectionToName(DataColumn sectionColumn, DataColumn valueColumn,
      DataColumn checkColumn, int startIndex, int level) {
      string nameStep = string.Empty;

      for (int i = startIndex; i < SourceTable.Rows.Count; ++i) {
        if (!string.IsNullOrEmpty(SourceTable.Rows[i][checkColumn]
          .ToString())) {
          // Data rows closer than level to the top have no row to look back at and are left
          // unchanged.
          int r = i - level;
          if (r >= 0) {
            // Check is step
            if (string.IsNullOrEmpty(SourceTable.Rows[r][checkColumn]
              .ToString()) && PcheckLevel(r, level, checkColumn)) {
              // Once set, the name is kept for later data rows whose look-back row is not a
              // section header.
              string stepValue = SourceTable.Rows[r][sectionColumn]
                .ToString();
              if (!nameStep.Equals(stepValue)) {
                nameStep = stepValue;
              }
            }

            // Replace name
            if (!string.IsNullOrEmpty(nameStep)) {
              SourceTable.Rows[i][valueColumn] = nameStep + " " + SourceTable.Rows[i][valueColumn]
                .ToString();
            }
          }
        }
      }
    }

    /// <summary>
    /// Each data row (non-empty check cell) with an empty value takes the last non-empty value seen
    /// in an earlier data row, or an empty string if there is none yet. Rows with an empty check
    /// cell are skipped and do not reset the carried value.
    /// </summary>
    private void PexecuteFillDownValues(DataColumn valueColumn,
      DataColumn checkColumn, int startIndex) {
      string current = string.Empty;

      for (int i = startIndex; i < SourceTable.Rows.Count; ++i) {
        if (!string.IsNullOrEmpty(SourceTable.Rows[i][checkColumn]
          .ToString())) {
          if (string.IsNullOrEmpty(SourceTable.Rows[i][valueColumn]
            .ToString())) {
            SourceTable.Rows[i][valueColumn] = current;
          } else {
            current = SourceTable.Rows[i][valueColumn]
              .ToString();
          }
        }
      }
    }

    /// <summary>
    /// The search string is used as a case-insensitive regular expression, so "a+" matches runs of
    /// 'a'. Only the single-character patterns "." and "$" are escaped, so that they match the
    /// literal character.
    /// </summary>
    private void PexecuteReplace(DataColumn column,
      string searchString, string replaceString) {
      string findS = searchString;

      if (findS.Equals(".")) {
        findS = "\\.";
      }

      if (findS.Equals("$")) {
        findS = "\\$";
      }

      string repalceS = replaceString;
      // The replacement goes through Regex.Replace, so "$1"-style group references in it are
      // expanded.
      Regex regEx = new Regex(findS, RegexOptions.IgnoreCase);

      for (int i = 0; i < SourceTable.Rows.Count; ++i) {
        string value = SourceTable.Rows[i][column]
          .ToString();
        SourceTable.Rows[i][column] = regEx.Replace(value, repalceS);
      }
    }

    /// <summary>
    /// An empty or null search string removes rows whose cell is empty. Otherwise rows are matched
    /// case-insensitively, either on the whole cell text or, with partial, on any occurrence inside
    /// it.
    /// </summary>
    private void PexecuteRemoveRowsWithValues(DataColumn column, string searchString,
      bool partial) {
      // Matching rows are collected first, so the scan does not change the row collection it is
      // iterating.
      List<DataRow> removingRows = new List<DataRow>();
      for (int i = 0; i < SourceTable.Rows.Count; ++i) {
        if (string.IsNullOrEmpty(searchString)) {
          if (string.IsNullOrEmpty(SourceTable.Rows[i][column]
            .ToString())) {
            removingRows.Add(SourceTable.Rows[i]);
          }
        } else {
          if (!partial) {
            if (searchString.Equals(SourceTable.Rows[i][column]
              .ToString(), StringComparison.CurrentCultureIgnoreCase)) {
              removingRows.Add(SourceTable.Rows[i]);
            }
          } else {
            if (SourceTable.Rows[i][column]
                .ToString()
                .IndexOf(searchString, StringComparison.CurrentCultureIgnoreCase) >= 0) {
              removingRows.Add(SourceTable.Rows[i]);
            }
          }
        }
      }

      for (int i = 0; i < removingRows.Count; ++i) {
        removingRows[i]
          .Delete();
      }

      removingRows.Clear();
      // Delete only marks the rows; AcceptChanges removes them for good. It also accepts every
      // other pending change in the table, so RowState information is lost.
      SourceTable.AcceptChanges();
    }

    /// <summary>
    /// Adds an untyped column named F1, F2 and so on, using the first free number. Trying the names
    /// F1 to F(Count + 1) always finds a free one, because Count columns can use at most Count of
    /// those names. With columns F1 and F2 it adds F3. No PcheckSourceTable call is made, so no
    /// snapshot is taken.
    /// </summary>
    private bool PexecuteAddColumn() {
      bool executed = false;

      for (int i = 1; i < SourceTable.Columns.Count + 2; ++i) {
        string propCol = "F" + i.ToString();
        if (SourceTable.Columns.IndexOf(propCol) < 0) {
          SourceTable.Columns.Add(propCol);
          executed = true;
          break;
        }
      }

      return executed;
    }

    /// <summary>
    /// Links a source column to the destination column at targetColumnIndex through the linker
    /// registered for that target name. It throws when the target has no linker, for example before
    /// the targets are registered.
    /// </summary>
    private void PexecutelinkColumn(int sourceColumnIndex, int targetColumnIndex) {
      DataColumn sourceCol = SourceTable.Columns[sourceColumnIndex];
      string destCol = DestinationTable.Columns[targetColumnIndex]
        .ColumnName;
      DataColumnsLinker dsc = _linkerManager.GetLinkerByTarget(destCol);
      if (dsc == null) {
        throw new Exception("Target table NOT contains " + destCol);
      }

      // The public ReleaseColumn is used here, so it records its own macro and raises
      // MappingChanged before the new link is made.
      ReleaseColumn(sourceColumnIndex);

      dsc.SourceColumn = sourceCol;
      LinkerManager.RebuildIndex();
    }

    /// <summary>
    /// Drops any link that uses this source column.
    /// </summary>
    private void PexecuteReleaseColumn(int sourceColumnIndex) {
      DataColumn col = SourceTable.Columns[sourceColumnIndex];
      LinkerManager.ReleaseColumn(col);
    }

    /// <summary>
    /// Releases every link and also clears the error text of every source cell.
    /// </summary>
    private void PexecuteReleaseAllColumns() {
      LinkerManager.ReleaseAllColumns();

      // Remove mark errors
      for (int i = 0; i < SourceTable.Rows.Count; ++i) {
        for (int c = 0; c < SourceTable.Columns.Count; ++c) {
          SourceTable.Rows[i]
            .SetColumnError(c, string.Empty);
        }
      }
    }

    /// <summary>
    /// When both system columns exist, SOURCE_ROW wins and receives the source row index.
    /// </summary>
    private void PexecuteTransfer() {
      int sourceIndexType = 0; // 0-nothing, 1-row index, 2-row ()

      // Finde SourceRowIndex to use
      if (DestinationTable.Columns.IndexOf(SOURCE_ROW_INDEX) >= 0) {
        sourceIndexType = 1;
      }

      if (DestinationTable.Columns.IndexOf(SOURCE_ROW) >= 0) {
        sourceIndexType = 2;
      }

      for (int i = 0; i < SourceTable.Rows.Count; ++i) {
        SourceTable.Rows[i].RowError = string.Empty;

        // A row is added only when TransferValuesByLinkers returns true; otherwise the source row
        // produces nothing.
        DataRow dr = DestinationTable.NewRow();
        // Transfer
        if (DataColumnsLinkerManager.TransferValuesByLinkers(
          dr, SourceTable.Rows[i], LinkerManager.GetMappedLinkers())) {
          // Store row
          try {
            // A failed Add, for example because of a constraint, is stored as the source row's
            // error and the loop goes on with the next row.
            DestinationTable.Rows.Add(dr);
          } catch (Exception exc) {
            SourceTable.Rows[i].RowError = exc.Message;
          }

          // Finde SourceRowIndex to use
          if (sourceIndexType == 1) {
            // The index written is the source row's position in SourceTable at transfer time, so
            // earlier row removals shift it.
            dr[SOURCE_ROW_INDEX] = i;
            dr[SOURCE_TABLE_NAME] = SourceTable.TableName;
          } else if (sourceIndexType == 2) {
            dr[SOURCE_ROW] = i;
            dr[SOURCE_TABLE_NAME] = SourceTable.TableName;
          }
        }
      }
    }

    /// <summary>
    /// Writes defaultValue into every cell of the column whose text is empty.
    /// </summary>
    private void PexecuteChangeEmpty(int columnIndex, string defaultValue) {
      for (int i = 0; i < SourceTable.Rows.Count; ++i) {
        if (string.IsNullOrEmpty(SourceTable.Rows[i][columnIndex]
          .ToString())) {
          SourceTable.Rows[i][columnIndex] = defaultValue;
        }
      }
    }

    /// <summary>
    /// Dispatches one script step by a case-insensitive prefix of its command name and converts the
    /// parameters with Convert. Boolean parameters must be "True" or "False", as bool.ToString
    /// writes them into macros. Each branch calls the public method, so replaying a script rebuilds
    /// the macro list. Conversion errors throw to the caller.
    /// </summary>
    private bool PexecuteScriptStep(string step) {
      if (step.StartsWith("JoinColumn", StringComparison.CurrentCultureIgnoreCase)) {
        string[] prms = PextractParams(step);
        int col0 = Convert.ToInt32(prms[0]);
        int col1 = Convert.ToInt32(prms[1]);
        bool append = Convert.ToBoolean(prms[2]);
        return JoinColumn(col0, col1, append);
      }

      if (step.StartsWith("Replace", StringComparison.CurrentCultureIgnoreCase)) {
        string[] prms = PextractParams(step);
        int col0 = Convert.ToInt32(prms[0]);
        string from = PunwrapReplaceString(prms[1]);
        string to = PunwrapReplaceString(prms[2]);
        return Replace(col0, from, to);
      }

      if (step.StartsWith("Ungroup", StringComparison.CurrentCultureIgnoreCase)) {
        string[] prms = PextractParams(step);
        int col0 = Convert.ToInt32(prms[0]);
        int col1 = Convert.ToInt32(prms[1]);
        int col2 = Convert.ToInt32(prms[2]);
        int col3 = Convert.ToInt32(prms[3]);
        bool append = Convert.ToBoolean(prms[4]);
        return Ungroup(col0, col1, col2, col3, append);
      }

      if (step.StartsWith("SectionToName", StringComparison.CurrentCultureIgnoreCase)) {
        string[] prms = PextractParams(step);
        int col0 = Convert.ToInt32(prms[0]);
        int col1 = Convert.ToInt32(prms[1]);
        int col2 = Convert.ToInt32(prms[2]);
        int row = Convert.ToInt32(prms[3]);
        int level = Convert.ToInt32(prms[4]);
        return SectionToName(col0, col1, col2, row, level);
      }

      if (step.StartsWith("FillDown", StringComparison.CurrentCultureIgnoreCase)) {
        string[] prms = PextractParams(step);
        int col0 = Convert.ToInt32(prms[0]);
        int col1 = Convert.ToInt32(prms[1]);
        int row = Convert.ToInt32(prms[2]);
        return FillDown(col0, col1, row);
      }

      if (step.StartsWith("RemoveRowsWithValues", StringComparison.CurrentCultureIgnoreCase)) {
        string[] prms = PextractParams(step);
        int col0 = Convert.ToInt32(prms[0]);
        string str0 = PunwrapReplaceString(prms[1]);
        bool partial = Convert.ToBoolean(prms[2]);
        return RemoveRowsWithValues(col0, str0, partial);
      }

      if (step.StartsWith("LinkColumn", StringComparison.CurrentCultureIgnoreCase)) {
        string[] prms = PextractParams(step);
        int col0 = Convert.ToInt32(prms[0]);
        int col1 = Convert.ToInt32(prms[1]);
        return LinkColumn(col0, col1);
      }

      if (step.StartsWith("ExecuteTransfere", StringComparison.CurrentCultureIgnoreCase)) {
        return ExecuteTransfere();
      }

      if (step.StartsWith("SelectTable", StringComparison.CurrentCultureIgnoreCase)) {
        string[] prms = PextractParams(step);
        return SelectTable(prms[0]);
      }

      if (step.StartsWith("ReleaseColumn", StringComparison.CurrentCultureIgnoreCase)) {
        int col0 = Convert.ToInt32(PextractParams(step)[0]);
        return ReleaseColumn(col0);
      }

      if (step.StartsWith("ReleaseAllColumns", StringComparison.CurrentCultureIgnoreCase)) {
        return ReleaseAllColumns();
      }

      if (step.StartsWith("AddColumn", StringComparison.CurrentCultureIgnoreCase)) {
        return AddColumn();
      }

      // Unknown commands are reported through ErrorOccured and stop the script by returning false.
      PraiseErrorOccuredEvent("Unkown command: '" + step + "'");
      return false;
    }

    // Private impl
    private DataTable PgenerateDestinationTable(DataField[] infos) {
      // Builds an empty "Target" table with one column per unlocked field, followed by the three
      // system columns.
      DataTable t = new DataTable("Target");
      for (int i = 0; i < infos.Length; ++i) {
        // Locked fields get no column. A field without a data type becomes an object column.
        if (!infos[i].Locked) {
          Type dataType = infos[i].DataType;
          if (dataType == null) {
            dataType = typeof(object);
          }

          string columnName = infos[i].FieldName;
          // When two fields share a name, only the first one creates a column.
          if (t.Columns.IndexOf(columnName) < 0) {
            DataColumn col = new DataColumn(columnName, dataType) {
              AllowDBNull = infos[i].AllowDBNull,
              Caption = infos[i].Caption
            };

            t.Columns.Add(col);
          }
        }
      }

      // Add add system columns
      if (t.Columns.IndexOf(SOURCE_ROW_INDEX) < 0) {
        // Both index columns default to -1, so a row added without them still shows "no source
        // row".
        DataColumn c = new DataColumn(SOURCE_ROW_INDEX, typeof(int)) {
          DefaultValue = -1, AllowDBNull = true
        };
        t.Columns.Add(c);
      }

      if (t.Columns.IndexOf(SOURCE_COLUMN_OUTPUT_INDEX) < 0) {
        // The "FromContext" extended property is set on the output-index and table-name columns
        // only.
        DataColumn c = new DataColumn(SOURCE_COLUMN_OUTPUT_INDEX, typeof(int)) {
          DefaultValue = -1
        };
        c.ExtendedProperties.Add("FromContext", true);
        t.Columns.Add(c);
      }

      if (t.Columns.IndexOf(SOURCE_TABLE_NAME) < 0) {
        DataColumn c = new DataColumn(SOURCE_TABLE_NAME, typeof(string)) {
          DefaultValue = string.Empty
        };
        c.ExtendedProperties.Add("FromContext", true);
        t.Columns.Add(c);
      }

      // Store definition for future use
      _destInfos = infos;

      return t;
    }

    /// <summary>
    /// Matches the column name to a field case-insensitively, copies the first matching field's
    /// Caption and AllowDBNull onto the column, and reports whether any field matched.
    /// </summary>
    private static bool SetExtendedPropertiesToDataColumn(DataColumn column,
      DataField[] infos) {
      for (int i = 0; i < infos.Length; ++i) {
        if (column.ColumnName.Equals(infos[i].FieldName, StringComparison.CurrentCultureIgnoreCase)) {
          column.Caption = infos[i].Caption;
          column.AllowDBNull = infos[i].AllowDBNull;
          return true;
        }
      }

      return false;
    }

    // Remove from DT columns NOT defined in infos
    private static void PcheckDestinationTableByInfos(DataTable table, DataField[] infos) {
      // Columns that match no field are collected before any are removed, so the loop over
      // table.Columns is not changed under it.
      List<DataColumn> toRemove = new List<DataColumn>();
      for (int i = 0; i < table.Columns.Count; ++i) {
        if (!SetExtendedPropertiesToDataColumn(table.Columns[i], infos)) {
          toRemove.Add(table.Columns[i]);
        }
      }

      // Remove all
      table.PrimaryKey = new DataColumn[] {};
      // The primary key is cleared before this loop so that key columns can be removed. System
      // columns without a matching field are kept but made nullable; every other unmatched column
      // is removed.
      for (int i = toRemove.Count - 1; i >= 0; --i) {
        DataColumn c = toRemove[i];

        if (c.ColumnName.Equals(SOURCE_ROW_INDEX, StringComparison.CurrentCultureIgnoreCase)) {
          c.AllowDBNull = true;
        } else if (c.ColumnName.Equals(SOURCE_COLUMN_OUTPUT_INDEX,
          StringComparison.CurrentCultureIgnoreCase)) {
          c.AllowDBNull = true;
        } else if (c.ColumnName.Equals(SOURCE_TABLE_NAME, StringComparison.CurrentCultureIgnoreCase)) {
          c.AllowDBNull = true;
        } else {
          table.Columns.Remove(c);
        }
      }
    }

    /// <summary>
    /// Only the macro list and the linker manager are created here; the source and destination
    /// tables have to be set before any edit.
    /// </summary>
    public ImportAutoManager() {
      _macrosList = new List<string>();
      _linkerManager = new DataColumnsLinkerManager();
    }

    // Props
    public DataSet SourceDataSet {
      get => _sourceDataSet;
      set { _sourceDataSet = value; }
    }

    public DataTable SourceTable {
      get => _sourceTable;
      set { _sourceTable = value; }
    }

    public DataTable DestinationTable {
      get => _destinationTable;
      set { _destinationTable = value; }
    }

    /// <summary>
    /// When true, each checked edit first copies SourceTable so that a failure inside it can
    /// restore the table.
    /// </summary>
    public bool SaveCopyTable {
      get => _saveCopyTable;
      set { _saveCopyTable = value; }
    }

    /// <summary>
    /// True while a snapshot taken by PcheckSourceTable has not yet been used by a rollback.
    /// </summary>
    public bool CopyExists => PgetCopyExists();

    public DataColumnsLinkerManager LinkerManager => _linkerManager;

    // Events
    public event EventHandler SourceChanged;
    /// <summary>
    /// Raised with the message text whenever an operation or script step fails without throwing to
    /// the caller.
    /// </summary>
    public event EventHandler<DMStringEventArgs> ErrorOccured;
    public event EventHandler MappingChanged;

    // Import API
    // Macros
    public bool SelectTable(string tableName) {
      // A failure here is only reported: no snapshot is restored and no macro is added.
      try {
        PexecuteSelectTable(tableName);
      } catch (Exception exc) {
        PraiseErrorOccuredEvent(exc.Message);
        return false;
      }

      // Add macros
      string macros = "SelectTable(" + tableName + ");";
      // The table name is written unwrapped, so a name with a comma, parenthesis or ';' would not
      // parse back from the script.
      _macrosList.Add(macros);

      // Fire change
      PraiseSourceChangedEvent();

      return true;
    }

    /// <summary>
    /// Index errors and a missing source table throw to the caller. Only failures while joining are
    /// caught, reported, and rolled back when a snapshot exists.
    /// </summary>
    public bool JoinColumn(int currentColumnIndex, int addedColumnIndex, bool append) {
      // The snapshot is taken here, before any index check.
      PcheckSourceTable();
      PcheckIndex(currentColumnIndex);
      PcheckIndex(addedColumnIndex);

      DataColumn currentColumn = SourceTable.Columns[currentColumnIndex];
      DataColumn addedColumn = SourceTable.Columns[addedColumnIndex];

      try {
        PexecuteJoinColumn(currentColumn, addedColumn, append);
      } catch (Exception exc) {
        PraiseErrorOccuredEvent(exc.Message);
        // Fail
        PrestorePreviouseCopy();
        return false;
      }

      // Add macros
      string macros = "JoinColumn(" + currentColumnIndex.ToString() + ", "
                                    + addedColumnIndex.ToString() + ", " + append.ToString()
                                    + ");";
      _macrosList.Add(macros);

      // Fire change
      PraiseSourceChangedEvent();

      return true;
    }

    /// <summary>
    /// It follows the same check, run, roll back and record sequence as JoinColumn but raises no
    /// SourceChanged event. SectionToName, FillDown, Replace and RemoveRowsWithValues do the same.
    /// </summary>
    public bool Ungroup(int groupColumnIndex, int valueColumnIndex, int checkColumnIndex,
      int startRowIndex, bool append) {
      PcheckSourceTable();
      PcheckIndex(groupColumnIndex);
      PcheckIndex(valueColumnIndex);
      PcheckIndex(checkColumnIndex);

      DataColumn groupColumn = SourceTable.Columns[groupColumnIndex];
      DataColumn valueColumn = SourceTable.Columns[valueColumnIndex];
      DataColumn checkColumn = SourceTable.Columns[checkColumnIndex];

      try {
        PexecuteUngroup(groupColumn, valueColumn, checkColumn, startRowIndex, append);
      } catch (Exception exc) {
        PraiseErrorOccuredEvent(exc.Message);
        // Fail
        PrestorePreviouseCopy();
        return false;
      }

      // Add macros
      string macros =
        "Ungroup(" + groupColumnIndex.ToString() + ", " + valueColumnIndex.ToString() + ", "
        + checkColumnIndex.ToString() + ", " + startRowIndex.ToString() + ", "
        + append.ToString() + ");";
      // The macro is recorded only after the edit succeeded, so a failed step never enters the
      // script.
      _macrosList.Add(macros);

      return true;
    }

    /// <summary>
    /// startRowIndex and level are passed as given; PexecuteSectionToName skips data rows that have
    /// fewer than level rows above them.
    /// </summary>
    public bool SectionToName(int sectionColumnIndex, int valueColumnIndex,
      int checkColumnIndex, int startRowIndex, int level) {
      PcheckSourceTable();
      PcheckIndex(sectionColumnIndex);
      PcheckIndex(valueColumnIndex);
      PcheckIndex(checkColumnIndex);

      DataColumn sectionColumn = SourceTable.Columns[sectionColumnIndex];
      DataColumn valueColumn = SourceTable.Columns[valueColumnIndex];
      DataColumn checkColumn = SourceTable.Columns[checkColumnIndex];

      try {
        PexecuteSectionToName(sectionColumn, valueColumn, checkColumn, startRowIndex, level);
      } catch (Exception exc) {
        PraiseErrorOccuredEvent(exc.Message);
        // Fail
        PrestorePreviouseCopy();
        return false;
      }

      // Add macros
      string macros = "SectionToName(" + sectionColumnIndex.ToString() + ", "
                                       + valueColumnIndex.ToString() + ", "
                                       + checkColumnIndex.ToString() + ", "
                                       + startRowIndex.ToString()
                                       + ", " + level.ToString() + ");";
      _macrosList.Add(macros);

      return true;
    }

    /// <summary>
    /// A startRowIndex past the last row leaves the table unchanged and still records the macro.
    /// </summary>
    public bool FillDown(int valuesColumnIndex, int checkColumnIndex, int startRowIndex) {
      PcheckSourceTable();
      PcheckIndex(valuesColumnIndex);
      PcheckIndex(checkColumnIndex);

      DataColumn valueColumn = SourceTable.Columns[valuesColumnIndex];
      DataColumn checkColumn = SourceTable.Columns[checkColumnIndex];

      try {
        PexecuteFillDownValues(valueColumn, checkColumn, startRowIndex);
      } catch (Exception exc) {
        PraiseErrorOccuredEvent(exc.Message);
        // Fail
        PrestorePreviouseCopy();
        return false;
      }

      // Add macros
      string macros = "FillDown(" + valuesColumnIndex.ToString() + ", "
                                  + checkColumnIndex.ToString() + ", "
                                  + startRowIndex.ToString() + ");";
      _macrosList.Add(macros);

      return true;
    }

    /// <summary>
    /// The search and replacement texts are recorded in wrapped form and unwrapped again by
    /// PexecuteScriptStep, so ';', ',' and parentheses in them replay correctly.
    /// </summary>
    public bool Replace(int columnIndex, string searchString, string replaceString) {
      PcheckSourceTable();
      PcheckIndex(columnIndex);

      DataColumn workColumn = SourceTable.Columns[columnIndex];

      try {
        PexecuteReplace(workColumn, searchString, replaceString);
      } catch (Exception exc) {
        PraiseErrorOccuredEvent(exc.Message);
        // Fail
        PrestorePreviouseCopy();
        return false;
      }

      // Add macros
      string macros = "Replace(" + columnIndex.ToString() + ", " + PwrapReplaceString(searchString)
                                 + ", " + PwrapReplaceString(replaceString) + ");";
      // For example, Replace(2, "a,b", "c") records "Replace(2, a#004#b, c);".
      _macrosList.Add(macros);

      return true;
    }

    /// <summary>
    /// The search text is wrapped in the macro like Replace's, so an empty search records
    /// "RemoveRowsWithValues(n, , False);".
    /// </summary>
    public bool RemoveRowsWithValues(int columnIndex, string searchString, bool partial) {
      PcheckSourceTable();
      PcheckIndex(columnIndex);

      DataColumn workColumn = SourceTable.Columns[columnIndex];

      try {
        PexecuteRemoveRowsWithValues(workColumn, searchString, partial);
      } catch (Exception exc) {
        PraiseErrorOccuredEvent(exc.Message);
        // Fail
        PrestorePreviouseCopy();
        return false;
      }

      // Add macros
      string macros = "RemoveRowsWithValues(" + columnIndex.ToString() + ", "
                                              + PwrapReplaceString(searchString) + ", "
                                              + partial.ToString() + ");";
      _macrosList.Add(macros);

      return true;
    }

    /// <summary>
    /// The macro and the SourceChanged event occur only when a column was actually added.
    /// </summary>
    public bool AddColumn() {
      bool executed = PexecuteAddColumn();

      if (executed) {
        // Add macros
        string macros = "AddColumn();";
        _macrosList.Add(macros);

        // Fire change
        PraiseSourceChangedEvent();
      }

      return executed;
    }

    /// <summary>
    /// Has no try block, so a missing linker throws to the caller; RunScript catches it and reports
    /// it with the step text.
    /// </summary>
    public bool LinkColumn(int sourceColumnIndex, int targetColumnIndex) {
      PcheckSourceTable();
      PcheckIndex(sourceColumnIndex);

      // After LinkColumn(0, 3) the macro list holds "ReleaseColumn(0);" followed by "LinkColumn(0,
      // 3);", because the release inside records itself first.
      PexecutelinkColumn(sourceColumnIndex, targetColumnIndex);

      // Fire change MAPPING
      PraiseMappingChangedEvent();

      // Add macros
      string macros = "LinkColumn(" + sourceColumnIndex.ToString() + ", "
                                    + targetColumnIndex.ToString() + ");";
      // The macro is added after MappingChanged is raised, so handlers do not yet see this link's
      // macro.
      _macrosList.Add(macros);

      return true;
    }

    /// <summary>
    /// Failures inside the release are reported and return false, and no snapshot is restored
    /// because the source data does not change.
    /// </summary>
    public bool ReleaseColumn(int sourceColumnIndex) {
      PcheckSourceTable();
      PcheckIndex(sourceColumnIndex);

      try {
        PexecuteReleaseColumn(sourceColumnIndex);
      } catch (Exception exc) {
        PraiseErrorOccuredEvent(exc.Message);
        return false;
      }

      // Add macros
      string macros = "ReleaseColumn(" + sourceColumnIndex.ToString() + ");";
      _macrosList.Add(macros);

      PraiseMappingChangedEvent();

      return true;
    }

    /// <summary>
    /// Only the links are released. Unlike PexecuteReleaseAllColumns, cell errors are left as they
    /// are and the source table is not checked.
    /// </summary>
    public bool ReleaseAllColumns() {
      LinkerManager.ReleaseAllColumns();

      // Add macros
      string macros = "ReleaseAllColumns();";
      _macrosList.Add(macros);

      PraiseMappingChangedEvent();

      return true;
    }

    /// <summary>
    /// Both tables must be set or this throws. Row-level failures are stored as row errors and
    /// still count as success.
    /// </summary>
    public bool ExecuteTransfere() {
      PcheckSourceTable();

      if (DestinationTable == null) {
        throw new Exception("Destination table not defined");
      }

      PexecuteTransfer();

      _macrosList.Add("ExecuteTransfere();");

      return true;
    }

    /// <summary>
    /// Joins the macros with no separator; each already ends in ';', so the result can be passed
    /// straight to RunScript or RunScriptByStep.
    /// </summary>
    public string GetMacrosText() {
      StringBuilder b = new StringBuilder();
      for (int i = 0; i < _macrosList.Count; ++i) {
        b.Append(_macrosList[i]);
      }

      return b.ToString();
    }

    /// <summary>
    /// Runs the steps in order and stops at the first one that returns false or throws. Exceptions
    /// are reported with the step text appended. Steps that ran before the failure stay applied.
    /// </summary>
    public bool RunScript(string script) {
      // Empty pieces are dropped, so trailing or doubled ';' are harmless and an empty script
      // succeeds.
      string[] steps = script.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
      for (int i = 0; i < steps.Length; ++i) {
        bool res = false;

        try {
          res = PexecuteScriptStep(steps[i].Trim());
        } catch (Exception exc) {
          PraiseErrorOccuredEvent(exc.Message + " " + steps[i]);
          return false;
        }

        if (!res) {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Like RunScript, but a failure is returned through the out parameters instead of
    /// ErrorOccured, although the called operation may still raise its own error event. errorStep
    /// is 1-based and stays -1 on success.
    /// </summary>
    public bool RunScriptByStep(string script, out int errorStep, out string errorMessageLog) {
      errorStep = -1;
      errorMessageLog = string.Empty;

      string[] steps = script.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
      for (int i = 0; i < steps.Length; ++i) {
        try {
          if (!PexecuteScriptStep(steps[i].Trim())) {
            throw new Exception("Step execution failed");
          }
        } catch (Exception exc) {
          // The log lists every step on its own line; the failing step is replaced by a marker
          // line with the exception message.
          errorStep = i + 1;

          StringBuilder b = new StringBuilder();
          for (int p = 0; p < i; ++p) {
            b.Append(steps[p]);
            b.Append("\r\n");
          }

          b.Append("ОШИБКА: ");
          b.Append(exc.Message);
          b.Append(" в шаге ");
          b.Append(steps[i]);
          b.Append("\r\n");

          for (int p = i + 1; p < steps.Length; ++p) {
            b.Append(steps[p]);
            b.Append("\r\n");
          }

          errorMessageLog = b.ToString();

          return false;
        }
      }

      return true;
    }

    // Create import table
    public DataTable CreateDestinationTable(DataField[] infos) {
      // Builds the table from field definitions alone and records them in _destInfos.
      return PgenerateDestinationTable(infos);
    }

    /// <summary>
    /// Takes the schema from an empty result of the connector query, then keeps only the columns
    /// that match infos, plus the system columns.
    /// </summary>
    public DataTable CreateDestinationTable(IDataConnector connector, ConfigCommand cmdInfo,
      DataField[] infos) {
      DataTable t = connector.SelectTableEmpty(cmdInfo);
      PcheckDestinationTableByInfos(t, infos);
      return t;
    }

    /// <summary>
    /// A static entry point for pruning any table against field definitions.
    /// </summary>
    public static void CheckDestinationTableByInfos(DataTable table, DataField[] fields) {
      PcheckDestinationTableByInfos(table, fields);
    }

    // Utils
    public void BuildLinkerManager() {
      // Registers every destination column as a link target and rebuilds the lookup index, so
      // LinkColumn can find targets by name.
      List<DataColumn> allCols = new List<DataColumn>(DestinationTable.Columns.Count);

      for (int i = 0; i < DestinationTable.Columns.Count; ++i) {
        allCols.Add(DestinationTable.Columns[i]);
      }

      LinkerManager.AddTargets(allCols.ToArray());
      LinkerManager.RebuildIndex();
    }

    /// <summary>
    /// Runs one import from start to end: validate the dataset, pick the source table, build the
    /// destination, register targets, replay the script, then fill system and calculated columns.
    /// Every failure is reported through ErrorOccured and returns false.
    /// </summary>
    public bool ImportDataSet(DataSet dataSet, string tableName, string script, DataField[] infos) {
      if (dataSet == null) {
        PraiseErrorOccuredEvent("No dataset defined");
        return false;
      }

      if (dataSet.Tables.Count == 0) {
        PraiseErrorOccuredEvent("Dataset have no tables");
        return false;
      }

      SourceDataSet = dataSet;

      // With a single table, tableName is ignored; with several, it must name one of them.
      if (dataSet.Tables.Count == 1) {
        // Just take first
        SourceTable = dataSet.Tables[0];
      } else {
        // Check is table name available
        if (string.IsNullOrEmpty(tableName)) {
          PraiseErrorOccuredEvent("Dataset have more than one tables, but table name not supplied");
          return false;
        }

        int index = dataSet.Tables.IndexOf(tableName);
        if (index < 0) {
          PraiseErrorOccuredEvent("Loaded dataset has no table named '" + tableName + "'");
          return false;
        }

        SourceTable = dataSet.Tables[index];
      }

      // Generate dest table
      DestinationTable = CreateDestinationTable(infos);

      List<DataColumn> allCols = new List<DataColumn>(DestinationTable.Columns.Count);
      for (int i = 0; i < DestinationTable.Columns.Count; ++i) {
        allCols.Add(DestinationTable.Columns[i]);
      }

      // The targets are added without RebuildIndex here; each LinkColumn in the script rebuilds
      // the index after linking.
      LinkerManager.AddTargets(allCols.ToArray());

      // Just run
      if (!RunScript(script)) {
        // When the script fails, the destination keeps any rows already transferred, but its
        // system and calculated columns are not filled.
        return false;
      }

      // Runs after the script's transfer, so defaults and calculated values are applied to every
      // transferred row.
      PinvalidateDestinationTable(infos);
      return true;
    }

    /// <summary>
    /// Public access to the same filling step, for destination rows produced outside ImportDataSet.
    /// </summary>
    public void InvalidateDestination(DataField[] fields) {
      PinvalidateDestinationTable(fields);
    }
  }
}
