/*
 * Identifies a perfume product by aromat, product type, pack, volume and detail ids, and converts
 * that key to and from the text AromatID-ProductTypeID-PackID-VolumeCode-DetailID. Volume is held
 * as an integer code in tenths, and it is this code, not the decimal, that ToString writes,
 * TryParse reads, and Equals and GetHashCode compare. SetSaved records the current text so that
 * IsEdited can later tell whether any field has changed.
 */
using System;
using System.Text;
using System.Collections.Generic;
using GingerCore;

namespace RaltaTec
{
    /// <summary>
    /// Ключ(указатель) товарной или ситуации
    /// </summary>
    public class ParfumServiceLocalIdent
    {
        /// <summary>
        /// Backs Volume in tenths, so only one decimal place is kept.
        /// </summary>
        int _volumeCode;

        decimal getVolume()
        { return _volumeCode / 10m; }

        /// <summary>
        /// The int cast truncates toward zero: 1.5 gives 15, and 1.55 also gives 15, which reads
        /// back as 1.5.
        /// </summary>
        void setVolume(decimal value)
        {
            _volumeCode = (int)(value * 10);
        }

        void resetUnkown()
        {
            AromatID = -1;
            ProductTypeID = -1;
            PackID = -1;
            Volume = 0;
            DetailID = 0;
        }

        /// <summary>
        /// Starts with ids of -1 and zero volume and detail, a key that IsComplete rejects.
        /// </summary>
        public ParfumServiceLocalIdent()
        {
            AromatID = -1;
            ProductTypeID = -1;
            PackID = -1;
            Volume = 0;
            DetailID = 0;
        }

        public ParfumServiceLocalIdent(int aromatID, int productTypeID, int packID,
            decimal volume, int detailID)
        {
            AromatID = aromatID;
            ProductTypeID = productTypeID;
            PackID = packID;
            Volume = volume;
            DetailID = detailID;
        }

        /// <summary>
        /// Copies the volume code directly, so the copy has exactly the template's code.
        /// </summary>
        public ParfumServiceLocalIdent(ParfumServiceLocalIdent template)
        {
            AromatID = template.AromatID;
            ProductTypeID = template.ProductTypeID;
            PackID = template.PackID;
            _volumeCode = template._volumeCode;
            DetailID = template.DetailID;
        }

        public int AromatID { get; set; }
        public int ProductTypeID { get; set; }
        public int PackID { get; set; }

        /// <summary>
        /// объем - 0,0  - 0,5  - 1,5  - 3,0
        /// хранится в виде кода, равного объему, умноженному на 10
        /// </summary>
        public decimal Volume
        {
            get { return getVolume(); }
            set { setVolume(value); }
        }
        /// <summary>
        /// Детализация(возможно надо будет под пробники отдельно идентификоваться) 
        /// </summary>
        public int DetailID { get; set; }

        /// <summary>
        /// Text of the key at the last SetSaved; it is null until then, so IsEdited returns true
        /// for a key that was never marked saved.
        /// </summary>
        private string _saved;

        /// <summary>
        /// Значения совпадают с записанными (прочитанными)
        /// </summary>
        public ParfumServiceLocalIdent SetSaved()
        {
            _saved = ToString();
            return this;
        }

        /// <summary>
        /// Изменена после чтения или записи
        /// </summary>
        public bool IsEdited()
        {
            return !ToString().Equals(_saved);
        }

        /// <summary>
        /// Заданы тип товара и объем
        /// </summary>
        public bool IsSpecificated()
        {
            // A volume under 0.1 has code 0 and does not count as specified.
            return ProductTypeID > 0 && _volumeCode > 0;
        }

        /// <summary>
        /// A key is complete with positive aromat and product type ids, a pack id of zero or more,
        /// and either a positive volume code or a positive detail id, so 5-2-0-0-3 is complete and
        /// 5-2-0-0-0 is not.
        /// </summary>
        public bool IsComplete()
        {
            if (AromatID <= 0) { return false; }
            if (ProductTypeID <= 0) { return false; }
            if (PackID < 0) { return false; }
            if (_volumeCode <= 0 && DetailID <= 0) { return false; }

            return true;
        }

        /// <summary>
        /// Прочитать строку в каталог/наименование  в виде AromatID-ProductTypeID-PackID-R-D
        /// </summary>
        public bool ReadIdentString(string ident_string)
        {
            ParfumServiceLocalIdent r;
            // When parsing fails, the fields are left as they were.
            if (TryParse(ident_string, out r))
            {
                AromatID = r.AromatID;
                ProductTypeID = r.ProductTypeID;
                PackID = r.PackID;
                _volumeCode = r._volumeCode;
                DetailID = r.DetailID;
                return true;
            }
            return false;
        }

        ///////////////////////////////////////////////////////////////////////
        //

        public override bool Equals(object obj)
        {
            ParfumServiceLocalIdent id = obj as ParfumServiceLocalIdent;
            if (id == null) { return false; }

            // A key that is not complete never equals another key, even one with the same field
            // values.
            if (!IsComplete() || !id.IsComplete())
            { return false; }

            if (AromatID == id.AromatID
                && ProductTypeID == id.ProductTypeID
                && PackID == id.PackID
                && _volumeCode == id._volumeCode
                && DetailID == id.DetailID)
            {
                return true;
            }
            return false;
        }

        ///////////////////////////////////////////////////////////////////////
        //

        public override string ToString()
        {
            // With AromatID 12, ProductTypeID 3, PackID 0, Volume 1.5 and DetailID 0 this gives
            // 12-3-0-15-0; negative ids keep their sign, as in -1-3-0-15-0, which splitIdent puts
            // back together.
            StringBuilder ret = new StringBuilder();
            ret.Append(AromatID);
            ret.Append("-");
            ret.Append(ProductTypeID);
            ret.Append("-");
            ret.Append(PackID);
            ret.Append("-");
            ret.Append(_volumeCode);
            ret.Append("-");
            ret.Append(DetailID);
            return ret.ToString();
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(
                AromatID,
                ProductTypeID,
                PackID,
                _volumeCode,
                DetailID);
        }

        /// <summary>
        /// Вернет локальное наименование(например штрихкод) по заданным локальным параметрам(этой строки)
        /// </summary>
        public string GetItemLocalName(ParfumService ps)
        {
            // Without a service, the key text is returned.
            if (ps == null) { return ToString(); }

            return ps.GetParfumProductLocalName(this);
        }

        /// <summary>
        /// Вернет контекст с параметрами используемыми в SQL запросе локального каталога
        /// </summary>
        public GingerContext GetContext()
        {
            GingerContext ret = new GingerContext();
            ret.Add("AromatID", AromatID);
            ret.Add("ProductTypeID", ProductTypeID);
            ret.Add("PackID", PackID);
            // Volume is passed as the decimal, not the code.
            ret.Add("Volume", Volume);
            ret.Add("DetailID", DetailID);
            return ret;
        }

        /// <summary>
        /// Splits on '-' and treats an empty piece as a minus sign for the next piece, so
        /// -1-3-0-15-0 gives -1, 3, 0, 15, 0 and 5--1-0-15-0 gives 5, -1, 0, 15, 0. A doubled empty
        /// piece or a trailing '-' adds an empty token, which TryParse then rejects.
        /// </summary>
        static string[] splitIdent(string s)
        {
            List<string> list = new List<string>();
            bool neg = false;
            foreach (string p in s.Split('-'))
            {
                if (p.Length == 0)
                {
                    if (neg) { list.Add(""); }
                    neg = true;
                    continue;
                }
                list.Add(neg ? "-" + p : p);
                neg = false;
            }
            if (neg) { list.Add(""); }
            return list.ToArray();
        }

        /// <summary>
        /// Пытается прочитать запись AromatID-ProductTypeID-PackID-Volume-DetailID
        /// в объект
        /// </summary>
        /// <param name="identString"></param>
        /// <param name="result">заполняет только идентификационную часть</param>
        public static bool TryParse(string identString, out ParfumServiceLocalIdent result)
        {
            // result is never null, but after a failure it may hold the fields parsed before the
            // bad token.
            result = new ParfumServiceLocalIdent();
            string[] tokens = splitIdent(identString);
            // Anything other than exactly five tokens fails.
            if (tokens.Length != 5) { return false; }

            if (int.TryParse(tokens[0], out int tradeCode))
            {
                result.AromatID = tradeCode;
            }
            else { return false; }

            if (int.TryParse(tokens[1], out int product_type_id))
            {
                result.ProductTypeID = product_type_id;
            }
            else { return false; }

            if (int.TryParse(tokens[2], out int pack_id))
            {
                result.PackID = pack_id;
            }
            else { return false; }

            if (int.TryParse(tokens[3], out int vol))
            {
                // The fourth token is taken as the volume code, so 15 means Volume 1.5.
                result._volumeCode = vol;
            }
            else { return false; }

            if (int.TryParse(tokens[4], out int detail_id))
            {
                result.DetailID = detail_id;
            }
            else { return false; }
            return true;
        }
    }
}
