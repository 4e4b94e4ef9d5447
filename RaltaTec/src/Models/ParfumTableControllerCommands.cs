/*
 * Table controller for a product table whose rows are matched against the parfum language model.
 * LoadData creates one DefineInfo per row with a readable key, built from the native-name field.
 * DetectAll runs the detector over all of them, and FillDetected writes detected values back
 * through a configured command and then reloads the table. The field-name properties let the
 * column names be configured, with defaults given in their attributes.
 */
using System.Collections.Generic;
using System.Data;
using GingerCore;
using GingerCore.Config;
using GingerCore.Data;

namespace RaltaTec.Models
{
    [ConfigDisplayName("Таблица БД с парфюмерией")]
    [ConfigDescription("Таблица с полями полями языковой модели парфюмерии и возможностью автоопределения")]
    public class ParfumTableControllerCommands : TableControllerCommands
    {
        /// <summary>
        /// Returns null while AppManager is unset. The service is looked up again on each access.
        /// </summary>
        private ParfumService getParfumService()
        {
            if (AppManager == null)
                return null;
            return AppManager.GetService(typeof(ParfumService)) as ParfumService;
        }

        /// <summary>
        /// Each DefineInfo created holds this dictionary's Values collection as its Holder, so all
        /// rows share the same set.
        /// </summary>
        private Dictionary<long, DefineInfo> _defineDict = new Dictionary<long, DefineInfo>();

        public ParfumService ParfumService => getParfumService();

        [Configurable]
        [PropertyDisplayName("Поле - название товара")]
        [PropertyDefaultValue("NativeName")]
        public string FieldNameNativeName { get; set; }

        [Configurable]
        [PropertyDisplayName("Поле - ссылка на аромат")]
        [PropertyDefaultValue("AromatID")]
        public string FieldNameAromatID { get; set; }

        [Configurable]
        [PropertyDisplayName("Поле - ссылка на пол")]
        [PropertyDefaultValue("SexID")]
        public string FieldNameSexID { get; set; }

        [Configurable]
        [PropertyDisplayName("Поле - ссылка на тип")]
        [PropertyDefaultValue("ProductTypeID")]
        public string FieldNameTypeID { get; set; }

        [Configurable]
        [PropertyDisplayName("Поле - объем")]
        [PropertyDescription("Название поля с величиной объема")]
        [PropertyDefaultValue("Vol")]
        public string FieldNameVolume { get; set; }

        [Configurable]
        [PropertyDisplayName("Поле - ссылка на упаковку")]
        [PropertyDefaultValue("PackID")]
        public string FieldNamePackID { get; set; }

        [Configurable(typeof (ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.CommandService)]
        [PropertyDisplayName("Запись значений")]
        [PropertyDescription("Команда записи значений из определителя в поля таблицы")]
        public int UpdateLocalFeildsCommandID { get; set; }

        /// <summary>
        /// Only the first primary-key column is used. Rows whose key can't be read as a long are
        /// skipped, and rows already in the dictionary keep their existing DefineInfo, so detection
        /// results survive a reload.
        /// </summary>
        public override bool LoadData()
        {
            if (base.LoadData())
            {
                foreach (DataRow row in Table.Rows)
                {
                    long loadKey;
                    if (!ValueUtils.TryObjectToLong(row[Table.PrimaryKey[0]], out loadKey))
                        continue;
                    if (_defineDict.ContainsKey(loadKey))
                        continue;

                    DefineInfoDataRow defInfo = new DefineInfoDataRow(ParfumService, loadKey, ValueUtils.ValueToString(row[FieldNameNativeName]));
                    _defineDict[loadKey] = defInfo;
                    defInfo.Holder = _defineDict.Values;
                }

                return true;
            }
            return false;
        }

        public void DetectAll()
        {
            DefineInfoDetector detector = new DefineInfoDetector(_defineDict.Values, ParfumService);
            detector.DetectAll();
        }

        /// <summary>
        /// Fills only the columns the row lacks. Aromat and type are filled when they read as zero
        /// or below. Volume is filled when it is zero and a positive volume was detected, and pack
        /// when the row has none and a pack was detected. For example, a row with AromatID 0 whose
        /// detected line maps to local id 17 gets AromatID 17.
        /// </summary>
        private GingerContext getUpdateContext(DataRow row, DefineInfo info)
        {
            GingerContext context = new GingerContext(row);
            if (ValueUtils.ValueAsInteger(row[FieldNameAromatID], 0) <= 0)
            {
                int localID = ParfumService.GetLocalID(info.LineID, ZenlaToItemType.line);
                if (localID > 0)
                {
                    context.Add(FieldNameAromatID, localID);
                }
            }
            // The fallback here is -1 rather than 0, but the <= 0 test treats both as missing.
            if (ValueUtils.ValueAsInteger(row[FieldNameTypeID], -1) <= 0)
            {
                int localID = ParfumService.GetLocalID(info.ConcentreeID, ZenlaToItemType.conc);
                if (localID > 0)
                {
                    context.Add(FieldNameTypeID, localID);
                }
            }
            if (ValueUtils.ValueAsDecimal(row[FieldNameVolume], decimal.Zero) == decimal.Zero && info.Volume > decimal.Zero)
            {
                context.Add(FieldNameVolume, info.Volume);
            }
            if (info.PackID > 0 && ValueUtils.ValueAsInteger(row[FieldNamePackID], 0) <= 0)
            {
                context.Add(FieldNamePackID, info.PackID);
            }
            return context;
        }

        /// <summary>
        /// Rows without a readable key or without a DefineInfo get no context. All contexts are
        /// sent to the command in a single call.
        /// </summary>
        public void FillDetected()
        {
            DataColumn pkColumn = Table.PrimaryKey[0];
            List<GingerContext> contexts = new List<GingerContext>(Table.Rows.Count);
            foreach (DataRow row in Table.Rows)
            {
                long loadKey;
                if (!ValueUtils.TryObjectToLong(row[pkColumn], out loadKey))
                    continue;
                if (!_defineDict.ContainsKey (loadKey))
                    continue;
                DefineInfo info = _defineDict[loadKey];
                GingerContext context = getUpdateContext(row, info);
                contexts.Add(context);
            }
            AppManager.ExecuteCommand(UpdateLocalFeildsCommandID, contexts.ToArray ());
            // Reloads through the base class, so the table shows the written values while the
            // existing DefineInfo entries stay as they are.
            base.LoadData();
        }

    }

}
