using System.Collections.Generic;
using System.Data;
using GingerCore;

namespace RaltaTec
{
    /// <summary>
    /// ID перевод ZenlaTo ID => Local ID
    /// </summary>
    class PMIDTranslator : Dictionary<int, int>
    {
		
		/// <summary>
		/// Загрузить перевод и таблицы
		/// </summary>
		/// <returns></returns>
		public void Load(IDataReader reader)
		{
			this.Clear();
			while (reader.Read())
			{
				this.Add(reader.GetInt32(0), reader.GetInt32(1));
			}
		}

		/// <summary>
		/// Сделать выборку
		/// </summary>
		public void Load(GingerCore.IDataTableController tableController, string fieldPMID)
		{
			this.Clear();
			for (int i = 0; i < tableController.Table.Rows.Count; i++)
			{
				int pmid = ValueUtils.ValueAsInteger(tableController.Table.Rows[i][fieldPMID], 0);
				if (pmid > 0)
				{
					this.Add(pmid, ValueUtils.ValueAsInteger(tableController.Table.Rows[i][tableController.KeyFieldName], 0));
				}
			}
		}

		/// <summary>
		/// Обновить соответствия
		/// </summary>
		public void Upset(IGingerObjectList source, DataField fieldPMID, DataField fieldID)
		{
			for (int i = 0; i < source.Count; i++)
			{
				int pmid;
				int id;
				if (ValueUtils.TryObjectToInt(source.GetValue(fieldPMID, i), out pmid) && ValueUtils.TryObjectToInt(source.GetValue(fieldID, i), out id))
				{
					if (pmid > 0 && id > 0)
					{
						this[pmid] = id;
					}
				}
			}
		}

		/// <summary>
		/// Перевести егов локальный ID
		/// </summary>
		/// <param name="pmid"></param>
		/// <returns></returns>
		public bool Translate(int pmid, out int id)
		{
			if (this.ContainsKey(pmid))
			{
				id = this[pmid];
				return true;
			}
			id = 0;
			return false;
		}
		/// <summary>
		/// Перевести егов локальный ID
		/// </summary>
		/// <param name="pmid"></param>
		/// <returns></returns>
		public int GetLocalID(int pmid)
		{
			if (this.ContainsKey(pmid))
			{
				return this[pmid];
			}
			return -1;
		}
	}
}
