using System;
using GingerCore;
using System.Collections.Generic;
using System.Data;

//класс для работы с ассортиментом, загрузка, поиск и т.д.
namespace RaltaTec
{
    /// <summary>
    /// Источник данных для ассортимента
    /// </summary>
    public class AssortmentManager
    {
        //команда, возвращающая в соединении соотвествия 
        public int GetAssortmentListCommandID { get; set; }

        /// <summary>
        /// Загрузить соответствия
        /// </summary>
        /// <returns>True=Если загрузка успешна</returns>
        public  bool LoadAssortment()
        {
             _assortList.Clear();
            using (IDataReader dr = _doc.AppManager.ExecuteReader(GetAssortmentListCommandID, _doc.ValuesController.GetContext()))
            {
                if (dr == null)//не удалось загрузить
                    return false;
                int nativeIDIndex = -1;
                int barCodeIndex = -1;
                int nativeNameIndex = -1;
                int rowIDIndex = -1;
                //номер наименования дополнительно к коду и штрихкоду 
                for (int i = 0; i < dr.FieldCount; i++)
                {
                    String fieldName = dr.GetName(i);
                    if (fieldName.Equals(OfferServiceBase.DN_ROWID))
                        rowIDIndex = i;
                    else
                        if (fieldName.Equals(OfferServiceBase.DN_NATIVE_ID))
                            nativeIDIndex = i;
                        else
                            if (fieldName.Equals(OfferServiceBase.DN_NATIVE_NAME))
                                nativeNameIndex = i;
                            else
                                if (fieldName.Equals(OfferServiceBase.DN_BARCODE))
                                    barCodeIndex = i;
                }
                if (rowIDIndex < 0 || nativeNameIndex < 0)
                {
                    _doc.AppManager.SendConfigurationError("Источник ассортимента не содержит поля кода записи или названия товара и не может быть загружен");
                    return false;
                }

                while (dr.Read())
                {
                    AssortmentRowBase assortRow = new AssortmentRowBase();
                    if (nativeIDIndex >= 0)
                        assortRow.NativeID = dr[nativeIDIndex].ToString();
                    if (barCodeIndex >= 0)
                        assortRow.BarCode = dr[barCodeIndex].ToString();
                    assortRow.NativeName = dr[nativeNameIndex].ToString();
                    assortRow.RowID = dr.GetInt64(rowIDIndex);
                    if (assortRow.IsValid())//Загружаем только валидные строки
                        _assortList.Add(assortRow);
                }
                dr.Close();
                return true;
            }

        }

        /// <summary>
        /// Если истина, соотвествия по артикулу
        /// </summary>
        public static string FIELD_CHECK_NATIVEID = "CheckNativeID";
        /// <summary>
        /// Если истина, соотвествия по штрихкоду
        /// </summary>
        public static string FIELD_CHECK_BARCODE = "CheckBarcode";

        /// <summary>
        /// Создание менеджера из документа-предложения
        /// </summary>
        /// <param name="doc">Документ-источник предложений</param>
        public AssortmentManager(IOfferDocument doc)
        {
            _doc = doc;
            if (_doc == null)
                throw new Exception("Offer document is null");
            if (doc.ValuesController.Contains(FIELD_CHECK_NATIVEID))
                _checkNativeID = ValueUtils.ValueAsBool(doc.ValuesController[FIELD_CHECK_NATIVEID]);
            if (doc.ValuesController.Contains(FIELD_CHECK_BARCODE))
                _checkBarCode = ValueUtils.ValueAsBool(doc.ValuesController[FIELD_CHECK_BARCODE]);
        }

        private IOfferDocument _doc;
        private bool _checkNativeID;
        private bool _checkBarCode;

        private List<AssortmentRowBase> _assortList = new List<AssortmentRowBase>();

        /// <summary>
        /// Возвращает идентификатор записи ассортимента соответсвующей записи
        /// </summary>
        /// <param name="offerRow">Запись предложения</param>
        /// <returns>Идентификатор записи, -1 если не найдено</returns>
        public long GetOfferRowID(IOfferRow offerRow)
        {
            for (int i = 0; i < _assortList.Count; i++)
            {
                if (_assortList[i].CheckEqual(offerRow, _checkNativeID, _checkBarCode))
                    return _assortList[i].RowID;
            }
            return -1;
        }

    }

    /// <summary>
    /// Запись ассортимента
    /// </summary>
    public class AssortmentRowBase
    {
        /// <summary>
        /// Артикул в ассортименте
        /// </summary>
        public string NativeID { get; set; }
        /// <summary>
        /// Штрихкод в ассортименте
        /// </summary>
        public string BarCode { get; set; }
        /// <summary>
        /// Название товара
        /// </summary>
        public string NativeName { get; set; }
        /// <summary>
        /// Идентификатор записи
        /// </summary>
        public long RowID { get; set; }

        /// <summary>
        /// Проверяет на равенство с записью предложения, сравнение по полям включается дополнительными флагами. По умолчанию сравнение только по имени.
        /// </summary>
        /// <param name="row">запись предложения</param>
        /// <param name="checkArtikul">Def=false</param>
        /// <param name="checkBarcode">Def=false</param>
        /// <returns>True - равны</returns>
        public bool CheckEqual(IOfferRow row, bool checkArtikul = false, bool checkBarcode = false)
        {
            if (checkArtikul && !string.IsNullOrWhiteSpace(NativeID) && NativeID.Equals(row.NativeID, System.StringComparison.CurrentCulture))
                return true;
            if (checkBarcode && !string.IsNullOrWhiteSpace(BarCode) && BarCode.Equals(row.BarCode, System.StringComparison.CurrentCultureIgnoreCase))
                return true;
            return !string.IsNullOrWhiteSpace(NativeName) &&  NativeName.Equals(row.NativeName, System.StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Возвращает признак, что запись соответствует минимальным требованиям.
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            if (RowID == 0)
                return false;
            if (string.IsNullOrWhiteSpace(NativeName))
                return false;
            return true;
        }
    }
}
