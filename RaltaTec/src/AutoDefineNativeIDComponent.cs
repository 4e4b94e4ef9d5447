/*
 * Matches rows by article code. For each document it loads one table through the select command,
 * run in that document's values context, and caches the table by document ID until ReleaseData.
 * Each call filters the cached table on the article field and takes the product code from the
 * first match. Stop is raised only when a document's table cannot be loaded.
 * InitInstanceProperties requires the command to exist and both field names to be set.
 */
using GingerCore;
using System;
using System.Collections.Generic;
using System.Data;
using GingerCore.Config;
using System.Linq;

namespace RaltaTec
{
    /// <summary>
    /// Поиск в ассортименте по артиклю или в словаре многие-на-один. Успех в случе нахождения. При множественном нахождении определяется первый
    /// </summary>
    [ConfigDisplayName("Определитель по артикулу")]
    [ConfigDescription("Поиск в ассортименте или словаре кодов артикула. Успех в случае любого нахождения")]
    public class AutoDefineNativeIDComponent : GingerComponentBase, IAutoDefineComponent
    {
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.SelectCommand)]
        /// <summary>
        /// Команда, которая читает артикулы из базы
        /// </summary>
        public int SelectArticulsCommand { get; set; }
        /// <summary>
        /// Поле с артикулами
        /// </summary>
        [Configurable]
        public string FieldNameNativeID { get; set; } 
        /// <summary>
        /// Поле с кодами
        /// </summary>
        [Configurable]
        public string FieldNameProductID { get; set; }

        /// <summary>
        /// кэш для хранения указатекй на указарики артикулов для документа. Очищается в ReleaseData 
        /// </summary>
        Dictionary<string,DataTable> _articulsBase = new Dictionary<string, DataTable>();

        /// <summary>
        /// Same flow as the barcode definer, except that the table is kept per document.
        /// </summary>
        public bool DefineOffer(IOfferRow row, AutoDefineList outputList)
        {
            _stop = false;
            // A row with no article code fails without running a query.
            if (String.IsNullOrWhiteSpace(row.NativeID))
            {
                return false;
            }
            // The key is the string form of DocumentID, so rows of one document share a single
            // query and each new document triggers another.
            if(!_articulsBase.Keys.Contains(row.Document.DocumentID.ToString()))
            {
                DataTable dt = AppManager.ExecuteSelectCommand(SelectArticulsCommand, row.Document.ValuesController.GetContext());
                if(dt == null )
                {
                    // A failed load is not cached, so the next row of the same document tries the
                    // query again.
                    _stop = true;
                    return false;
                }
                _articulsBase.Add(row.Document.DocumentID.ToString(), dt);
            }
            DataTable dtPtr = _articulsBase[row.Document.DocumentID.ToString()];
            // Quotes are doubled to keep the literal valid; for example O'K becomes 'O''K'.
            DataRow[] foundData = dtPtr.Select(FieldNameNativeID + " = '" + row.NativeID.Replace("'", "''") + "'");
            if (foundData.Length == 0)
            {
                return false;
            }
            // When several records match, the first one wins.
            var productID = foundData[0][FieldNameProductID];
            if (productID.IsNullOrDBNull())
            {
                return false;
            }
            outputList.Add(new AutoDefineItem(row, productID, this.ConfigID));
            return true;
        }

        public void ReleaseData()
        {
            // Each cached table is emptied and disposed. The dictionary is cleared only after the
            // loop, so enumerating Keys is not disturbed.
            foreach (var val in _articulsBase.Keys)
            {
                DataUtils.EmptyDataTable(_articulsBase[val]);
                _articulsBase[val].Dispose();
            }
            _articulsBase.Clear();
        }
        /// <summary>
        /// Reset on every DefineOffer call.
        /// </summary>
        bool _stop = false;
        public bool Stop { get => _stop; }

        /// <summary>
        /// Each failure reports a configuration error and returns false.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            if (!AppManager.ConfigManager.Commands.Exists(SelectArticulsCommand))
            {
                AppManager.SendConfigurationError("Не задана команда получения артикулов");
                return false;
            }
            if ((String.IsNullOrWhiteSpace(FieldNameNativeID)) || (String.IsNullOrWhiteSpace(FieldNameProductID)))
            {
                AppManager.SendConfigurationError("Не заданы необходимые поля");
                return false;
            }

            return true;
        }
    }
}
