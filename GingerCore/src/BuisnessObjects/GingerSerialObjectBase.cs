/*
 * Defines plain data holders that derive from GingerSerialObjectBase, each exposing string
 * properties tagged with Russian PropertyDisplayName captions. Only Adress adds behavior: its
 * GetFormattedValue override assembles the non-blank parts into one comma-separated line, while
 * the other classes only carry values.
 */
using System.Linq;
using System.Text;

namespace GingerCore.BuisnessObjects
{
    /// <summary>
    /// Adress object for various purpose
    /// </summary>
    public class Adress : GingerSerialObjectBase
    {
        [PropertyDisplayName("Код региона")]
        public string CodeRegion { get; set; }

        [PropertyDisplayName("Название региона")]
        public string RegionName { get; set; }

        [PropertyDisplayName("Индекс")]
        public string PostalCode { get; set; }

        [PropertyDisplayName("Город")]
        public string City { get; set; }

        [PropertyDisplayName("Район")]
        public string Area { get; set; }

        [PropertyDisplayName("Насел. пункт")]
        public string Village { get; set; }

        [PropertyDisplayName("Улица")]
        public string Street { get; set; }

        [PropertyDisplayName("Дом")]
        public string Building { get; set; }

        [PropertyDisplayName("Корпус")]
        public string Housing { get; set; }

        [PropertyDisplayName("Кварт.")]
        public string Room { get; set; }


        /// <summary>
        /// Builds the line in a fixed order (postal code, locality, street, building, housing,
        /// room) and appends each part with its separator only when the part is present. Example:
        /// PostalCode 123456, Area A, City C, Street S, Building 5, Room 7 and no Housing give
        /// "123456, A C, S, 5, 7".
        /// </summary>
        public override string GetFormattedValue()
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(PostalCode))
            {
                sb.Append(PostalCode);
                sb.Append(", ");
            }
            
            // A city takes priority over a village: when City is set, Area is written in front of
            // it and Village is not written at all.
            if (!string.IsNullOrWhiteSpace(City))
            {
                if (!string.IsNullOrWhiteSpace(Area))
                {
                    sb.Append(Area);
                    sb.Append(" ");
                }

                sb.Append(City);
                sb.Append(", ");
            }
            else if (!string.IsNullOrWhiteSpace(Area) && !string.IsNullOrWhiteSpace(Village))
            {
                sb.Append(Area);
                sb.Append(" ");
                sb.Append(Village);
                sb.Append(", ");
            }

            if (!string.IsNullOrWhiteSpace(Street))
            {
                sb.Append(Street);
                sb.Append(", ");
            }

            // Building is written without a trailing separator, whereas Housing and Room below put
            // the separator in front of themselves.
            if (!string.IsNullOrWhiteSpace(Building))
            {
                sb.Append(Building);
            }

            // Unlike the other parts this check uses IsNullOrEmpty, so a Housing made only of
            // spaces is still appended after a comma.
            if (!string.IsNullOrEmpty(Housing))
            {
                sb.Append(", ");
                sb.Append(Housing);
            }

            if (!string.IsNullOrWhiteSpace(Room))
            {
                sb.Append(", ");
                sb.Append(Room);
            }

            return sb.ToString();
        }


    }

    /// <summary>
    /// Holds bank details as four strings; no formatting or validation is applied to them here.
    /// </summary>
    public class Bank : GingerSerialObjectBase
    {
        [PropertyDisplayName("Расчет. счет")]
        public string RS { get; set; }

        [PropertyDisplayName("Название")]
        public string BankName { get; set; }

        [PropertyDisplayName("БИК")]
        public string BIK { get; set; }

        [PropertyDisplayName("Кор. счет")]
        public string KorSchet { get; set; }



    }

    public class Contragent : GingerSerialObjectBase
    {
        [PropertyDisplayName("Юридическая форма")]
        public string JurForm { get; set; }

        [PropertyDisplayName("Полное наименование")]
        public string FullName { get; set; }

        [PropertyDisplayName("ИНН")]
        public string INN { get; set; }

        [PropertyDisplayName("КПП")]
        public string KPP { get; set; }

        [PropertyDisplayName("Свид. регистрации")]
        public string RegistrationCode { get; set; }

    }

    public class CustomsDesclaration : GingerSerialObjectBase
    {
        [PropertyDisplayName("Номер ТД")]
        public string GTD { get; set; }

        [PropertyDisplayName("Код страны происхождения")]
        public string CountryCode { get; set; }

        [PropertyDisplayName("Страна происхождения")]
        public string CountryName { get; set; }

    }

    public class IdentProductCode : GingerSerialObjectBase
    {
        [PropertyDisplayName("Код полный")]
        public string FullCode { get; set; }

        [PropertyDisplayName("Тип кода")]
        public string CodeType { get; set; }

    }

}
