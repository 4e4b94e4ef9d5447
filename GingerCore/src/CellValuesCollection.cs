using System.Collections.Generic;



namespace GingerCore {
	/// <summary>
	/// Адрес ячейки в таблице
	/// </summary>
	public class CellAdress {
		/// <summary>
		/// Индекс колонки в массиве Table.Coulmns
		/// </summary>
		public int ColumnIndex {
			get;
			set;
		}
		/// <summary>
		/// Индекс строки в массиве Table.Rows
		/// </summary>
		public int RowIndex {
			get;
			set;
		}
		/// <summary>
		/// Индекс ячейки в таблице в рабочем документе Excel
		/// </summary>
		public int TableIndex {
			get;
			set;
		}
	}
	/// <summary>
	/// Коллекция адрессов ячеек со значениями для записи в Excel
	/// </summary>
	public class CellValuesCollection : Dictionary<CellAdress, object> {
		public new void Add(CellAdress adress, object value) {
			foreach (CellAdress ca in this.Keys) {
				if (ca.TableIndex == adress.TableIndex && ca.RowIndex == adress.RowIndex && ca.ColumnIndex == adress.ColumnIndex) {
					
					this[ca] = value;
					return;
				}
			}
			base.Add(adress, value);
		}
	}
}
