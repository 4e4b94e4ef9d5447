/*
 * For one row of a table controller, finds the entity named in one field and writes the key of the
 * matching entity into another field. Execute asks the source field's entity manager for the
 * display name of the row's source value. It then asks the target field's entity manager for the
 * entity ID with that display value, and writes the ID into the row through the controller.
 * TableController and Row must be set before Execute, and both named fields must be entity fields.
 */
using System.Data;
using GingerCore.Config;

namespace	GingerCore
{
	/// <summary>
	///    Компонент для определения кода сущности по ее представлению и содержимому поля.
	/// </summary>
	/// <remarks>
	///    <para>
	///       Определяет код сущности для записи его в строку в поле контроллера по названию сущности другого поля этого же контроллера.
	///    </para>
	/// </remarks>
	[ConfigDescription("Определение кода сущности и запись его в строку в  поле контроллера по названию сущности другого поля этого же контроллера")]
	public class SetEntityByDisplayValueComponent
		:GingerComponentBase
		,IGingerExecutableDataRowComponent
	{
		private GingerContext _execContext = new GingerContext();

		public GingerContext ExecuteContext
		{
			get { return _execContext; }
		}

		public bool ExecuteResult { get; private set; }

		/// <summary>
		///    Параметр. Имя поля в контроллере с сущностью по который получается ее отображаемое значение.
		/// </summary>
		[Configurable]
		public string SourceEntityFieldName { get; set; }
		/// <summary>
		///    Параметр. Имя поля в контроллере, куда необходимо записать ключ сущности.
		/// </summary>
		[Configurable]
		public string TargetEntityFieldName { get; set; }

		public IDataTableController TableController { get; set; }

		public DataRow Row { get; set; }
		/// <summary>
		///    Исполняет компонент.
		/// </summary>
		/// <remarks>
		///    <para>
		///       Получает объекты полей в контроллере, отображаемый текст сущности по ключу в соответствии с менеджером сущностей. Если текст не пуст
		///    </para>
		///    <para>
		///       по полученному отображаемому представлению записанному в строке в поле SourceEntityFieldName ищется конкретная сущность из связанной с полем  TargetEntityFieldName таблицей,
		///    </para>
		///    <para>
		///       если значение найдено - вставляется в строку для TargetEntityFieldName.
		///    </para>
		/// </remarks>
		public void Execute()
		{
			ExecuteResult = false;
			// Both fields are looked up by name in the controller and cast to DataFieldEntity to
			// reach their entity managers.
			DataFieldEntity sourceField = TableController.DataFields.Find(SourceEntityFieldName) as DataFieldEntity;
			DataFieldEntity targetField = TableController.DataFields.Find(TargetEntityFieldName) as DataFieldEntity;
			// The row is indexed by SourceEntityFieldName, so the row's column name must match the
			// controller field name.
			string str=sourceField.EntityManager.GetEntityDisplayName(Row[SourceEntityFieldName]);
			// A blank display name skips the lookup and leaves ExecuteResult false.
			if (!string.IsNullOrWhiteSpace(str))
			{
				object id = targetField.EntityManager.FindEntityObjectIDWithDisplayValue(str, true);
				// A null or DBNull ID means no match, so the row is left unchanged and the result
				// stays false.
				if (!ValueUtils.IsNullOrDBNull(id))
				{
					// The result is whatever the controller's SetValue reports for writing the ID
					// into the target field.
					ExecuteResult = this.TableController.SetValue(Row, targetField, id);
				}
			}
		}


		/// <summary>
		/// Both field names are required; unlike the other components, a missing name returns false
		/// without sending a configuration error.
		/// </summary>
		protected override bool InitInstanceProperties()
		{
			if (string.IsNullOrWhiteSpace(SourceEntityFieldName))
			{
				return false;
			}
			if (string.IsNullOrWhiteSpace(TargetEntityFieldName))
			{
				return false;
			}
			return true;
		}
	}
}
