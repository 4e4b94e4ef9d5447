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
        Dictionary<string,List<object>> _dict = new Dictionary<string, List<object>>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Загрузка списка возможных преобразований
        /// </summary>
        /// <param name="selectContext"></param>
        /// <returns></returns>
        bool LoadDict(GingerContext selectContext)
        {
            _dict.Clear();
            _loadExecuted = true;
            IDataReader dr = null;
            try
            {
                bool selectResult = AppManager.ExecuteReader(out dr, SelectSourceCommandID, selectContext);
                if (selectResult)
                {
                    int x = dr.GetOrdinal(DataPropertyNativeName);
                    int y = dr.GetOrdinal(DataPropertyProductID);
                    while (dr.Read())
                    {
                        string q = dr.GetString(x);
                        object w = dr.GetValue(y);
                        if (_dict.ContainsKey(q)) 
                        {
                            if (!_dict[q].Contains(w))
                            {
                                _dict[q].Add(w); 
                            }
                            continue;
                        }
                        List<object> lio = new List<object>();
                        lio.Add(w);
                        _dict.Add(q, lio);
                    }
                    dr.Close();
                    dr.Dispose();
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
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
            if( (!_loadExecuted) && (!LoadDict(row.Document.ValuesController.GetContext())))
            {
                Stop = true;
                return false;
            }
            if( row.NativeName != null && _dict.ContainsKey(row.NativeName) )
            {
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
            return true;
        }
    }
}
