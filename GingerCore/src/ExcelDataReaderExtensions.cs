/*
 * An extension method that reads every sheet of an ExcelDataReader into one DataSet, with one
 * table per sheet. Cells are copied row by row, in reading order, into untyped columns.
 */
using System.Data;

namespace ExcelDataReader
{
    /// <summary>
    /// Чтение всей книги в DataSet: по таблице на лист с именем листа, колонки Column0..ColumnN
    /// </summary>
    public static class ExcelDataReaderExtensions
    {
        public static DataSet AsDataSet(this IExcelDataReader reader)
        {
            DataSet result = new DataSet();
            // The do/while body runs before NextResult is first called, so the current sheet is
            // always read, even when it is the only one.
            do
            {
                // Each table takes its sheet's name; two sheets with the same name would fail when
                // added to the DataSet, since DataSet table names must be unique.
                DataTable table = new DataTable(reader.Name);
                // The columns are built from the current sheet's FieldCount, so sheets of
                // different widths get tables of different widths, each typed object.
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    table.Columns.Add("Column" + i, typeof(object));
                }
                while (reader.Read())
                {
                    DataRow row = table.NewRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // A null cell is stored as DBNull.Value, the DataRow marker for a missing
                        // value.
                        row[i] = reader.GetValue(i) ?? System.DBNull.Value;
                    }
                    table.Rows.Add(row);
                }
                result.Tables.Add(table);
            } while (reader.NextResult());
            return result;
        }
    }
}
