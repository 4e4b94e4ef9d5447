/*
 * Presents the pack property table as a parfum data entity, fixing its item type to pack and
 * answering existence checks by ID.
 */
using GingerCore;
using GingerCore.Config;
using RaltaTec.Models;

namespace RaltaTec
{
	#region Парфюмерная библиотека
	/// <summary>
	/// Упаковка PM
	/// </summary>

    [ConfigHidden(false)]
    [ConfigDescription("Упаковка PM на локальном кеше в таблице БД")]
	[ConfigDisplayName("Упаковка PM")]
	public class ParfumPackTableEntity : ParfumPropertyTableEntity<PackPM>, IParfumDataEntity
	{		
		public ZenlaToItemType EntityType
		{
			get{ return ZenlaToItemType.pack; }
		}

        public bool Exist(long id)
        {
            // Checks only the key; the stored value is never read.
            return _dict.ContainsKey(id);
        }
	}
	#endregion
}
