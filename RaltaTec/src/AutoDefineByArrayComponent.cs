/*
 * Matches rows by their native name against an assortment that is loaded once per run through a
 * select command, comparing names case-insensitively under the current culture. LoadDict reads the
 * result into a dictionary that maps each name to the distinct product codes found for it.
 * DefineOffer accepts a match only when the name maps to exactly one code. ReleaseData clears the
 * dictionary and the loaded flag, so the next DefineOffer reloads using the context of that row's
 * document.
 */
using GingerCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using GingerCore.Config;



namespace RaltaTec
{
    /// <summary>
    /// Компонент, предназначен для сопоставления данных БЕЗ учета регистра
    /// </summary>
    [ConfigDisplayName("Определитель по ассортименту")]
    [ConfigDescription("Загружает ассортимент по команде и ищет БЕЗ учета регистра")]
    public class AutoDefineByArrayComponent : GingerComponentBase, IAutoDefineComponent
    {

        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.SelectCommand)]
        public int SelectSourceCommandID { get; set; }
        [Configurable]
        [PropertyDefaultValue("NativeName")]
        public string DataPropertyNativeName { get; set; } 
        [Configurable]
        [PropertyDefaultValue("ProductID")]
        public string DataPropertyProductID { get; set; } 
        /// <summary>
        /// The comparer makes "Milk" and "MILK" one key. Each list keeps the distinct codes in the
        /// order they were read.
        /// </summary>
        Dictionary<string,List<object>> _dict = new Dictionary<string, List<object>>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Загрузка списка возможных преобразований
        /// </summary>
        /// <param name="selectContext"></param>
        /// <returns></returns>
        bool LoadDict(GingerContext selectContext)
        {
            _dict.Clear();
            // The flag is set before reading, so a failed load is not retried until ReleaseData
            // resets it.
            _loadExecuted = true;
            IDataReader dr = null;
            try
            {
                bool selectResult = AppManager.ExecuteReader(out dr, SelectSourceCommandID, selectContext);
                if (selectResult)
                {
                    // The configured column names, NativeName and ProductID by default, are
                    // resolved to ordinals once before the loop.
                    int nativeNameIndex = dr.GetOrdinal(DataPropertyNativeName);
                    int productIDIndex = dr.GetOrdinal(DataPropertyProductID);
                    while (dr.Read())
                    {
                        string nativeName = dr.GetString(nativeNameIndex);
                        object productID = dr.GetValue(productIDIndex);
                        // A repeated name adds its code only if that code is not already in the
                        // list. For example, reader rows (A,1), (a,1), (A,2) give A → [1,2].
                        if (_dict.ContainsKey(nativeName)) 
                        {
                            if (!_dict[nativeName].Contains(productID))
                            {
                                _dict[nativeName].Add(productID); 
                            }
                            continue;
                        }
                        List<object> productIDs = new List<object>();
                        productIDs.Add(productID);
                        _dict.Add(nativeName, productIDs);
                    }
                    dr.Close();
                    dr.Dispose();
                    return true;
                }
                // When ExecuteReader reports failure, the method returns false without sending a
                // message here.
                return false;
            }
            catch (Exception e)
            {
                // On an exception the reader is disposed and the error is reported under the
                // component's display name.
                if (dr != null) dr.Dispose();
                AppManager.SendMessage(e, GetDisplayName());
                return false;
            }
        }
        bool _loadExecuted = false;
        public bool Stop { get; private set; } = false;
        public bool DefineOffer(IOfferRow row, AutoDefineList outputList)
        {
            Stop = false;
            // The short-circuit means LoadDict runs only on the first row after a reset, using
            // that row's document context.
            if( (!_loadExecuted) && (!LoadDict(row.Document.ValuesController.GetContext())))
            {
                Stop = true;
                return false;
            }
            if( row.NativeName != null && _dict.ContainsKey(row.NativeName) )
            {
                // Ambiguous names that map to two or more codes are left undefined and do not set
                // Stop.
                if (_dict[row.NativeName].Count == 1)
                {
                    outputList.Add(new AutoDefineItem(row, _dict[row.NativeName][0], ConfigID));
                    return true;
                }
            }
            return false;
        }
        public void ReleaseData()
        {
            _dict.Clear();
            _loadExecuted = false;
        }
        protected override bool InitInstanceProperties()
        {
            // Performs no configuration checks.
            return true;
        }
    }
}
