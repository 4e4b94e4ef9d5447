/*
 * Extends the delimited string-collection field so that its items are ids of one entity, shown as
 * display names from that entity's manager instead of raw quoted ids. The entity manager can be
 * passed to a constructor, set by ApplyAppManager, or found through the FieldSet's AppManager
 * using EntityID, or the config's entity id when EntityID is 0. The field counts as an entity only
 * with both a non-zero EntityID and a resolvable manager, and that decides which edit rule
 * applies.
 */
using System.Text;
using System.Collections.Generic;
using System.Linq;

using GingerCore.Config;
using GingerCore.Data;

namespace GingerCore {
	/// <summary>
	/// Поле для хранения и редактирования коллекций строковых значений с разделителем, по умолчанию - точка с запятой.
	/// </summary>
	[ConfigDisplayName("Набор сущностей")]
	[ConfigDescription("Текстовое поле для хранения и редактирования наборов id сущности")]
	public class DataFieldStringEntityIDCollection: DataFieldStringCollection {
		private IEntityManager _entityManager;

		public DataFieldStringEntityIDCollection():base() {

		}
		public DataFieldStringEntityIDCollection(int entityID):base() {
			this.EntityID = entityID;

		}
		public DataFieldStringEntityIDCollection(IEntityManager em):base() {
			_entityManager = em;
			this.EntityID = em.ConfigID;
		}

		[Configurable(typeof(ConfigEntityInfo))]
		public int EntityID {
			get;
			set;
		}

		public IEntityManager EntityManager {
			get { return GetEntityManager(); }
		}

		public override void ApplyAppManager(GingerAppManager appManager) {
			_entityManager = appManager.GetEntityManager(EntityID);
		}
		/// <summary>
		/// The manager is cached once found. Without a FieldSet it stays null, and GetIsEntity then
		/// reports false.
		/// </summary>
		private IEntityManager GetEntityManager() {
			if (_entityManager == null && FieldSet != null) {
				if (EntityID != 0) {
					_entityManager = FieldSet.AppManager.GetEntityManager(EntityID);
				} else if (Config != null) {
					_entityManager = FieldSet.AppManager.GetEntityManager(Config.ConfigEntityID);
				}
			}
			return _entityManager;
		}
		private bool GetIsEntity() {
			if (EntityID == 0) {
				return false;
			}
			if (EntityManager == null) {
				return false;
			}
			return true;
		}
		/// <summary>
		/// Example: EntityID 5 with a manager and a reference id above 0 gives
		/// referenceItemsCollection. The same setup with reference id 0 gives
		/// notionItemsCollection. EntityID 0 falls back to valueDirect.
		/// </summary>
		protected override DataFieldEditRule GetEditRule() {
			if (GetIsEntity()) {
				if (GetReferenceID() > 0) {
					return DataFieldEditRule.referenceItemsCollection;
				} else {
					return DataFieldEditRule.notionItemsCollection;
				}
			} else {
				return DataFieldEditRule.valueDirect;
			}
		}

		/// <summary>
		/// Example: ids "3" and "7" are joined as their entity display names, separated by ", ".
		/// Without a manager, the base version quotes the raw ids instead.
		/// </summary>
		protected override string GetItemsInString(string[] ids) {
			if (EntityManager == null) {
				return base.GetItemsInString(ids);
			}
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < ids.Length; ++i) {
				if (i > 0) {
					sb.Append(", ");
				}
				sb.Append(EntityManager.GetEntityDisplayName(ids[i]));
			}
			return sb.ToString();
		}

		protected override bool GetAllowCreate() {
			return false;
		}
		protected override int GetEntityID() {
			if (EntityID == 0) {
				return base.GetEntityID();
			} else {
				return EntityID;
			}
		}

		public override void RetrieveConfigParameter(ConfigParameter parameter) {
			base.RetrieveConfigParameter(parameter);
			// A configured EntityID is kept as it is; only an unset id (0) is taken from the
			// parameter.
			if (EntityID == 0) {
				EntityID = parameter.ConfigEntityID;
			}
		}
		public override bool IsEntity {
			get { return GetIsEntity(); }
		}

		public int[] ConvertToIntArray(object value) {
			if (ValueUtils.IsNullOrDBNull(value)) {
				return new int[0];
			}
			string[] items = GetItems(value);
			List<int> list = new List<int>();
			foreach (string item in items) {
				int id;
				// Items that do not parse as integers are skipped silently. For example, "1;x;3"
				// with the default delimiter gives [1, 3].
				if (int.TryParse(item, out id)) {
					list.Add(id);
				}
			}
			return list.ToArray();
		}
	}
}
