using GingerCore;
using System;

namespace DataServices.Extra.TalbeTia
{
    /// <summary>
    /// User record with three properties marked by attributes as data fields, with id as the key;
    /// GetValue reads them back by field name.
    /// </summary>
    public class UserModel : IGingerData
    {

        [PropertyIsDataField]
        [PropertyIsKey]
        [PropertyDataFieldType(typeof(DataFieldInteger))]
        [PropertyDisplayName("Код")]
        [PropertyDescription("Код клиента на сайте")]
        public int id { get; set; }

        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldString))]
        [PropertyDisplayName("Имя")]
        [PropertyDescription("Имя клиента")]
        public string name { get; set; }

        [PropertyIsDataField]
        [PropertyDataFieldType(typeof(DataFieldString))]
        [PropertyDisplayName("EMail")]
        [PropertyDescription("Адрес эл. почты")]
        public string email { get; set; }

        /// <summary>
        /// Compares the field name case-sensitively against the three property names and returns
        /// the matching value; any other name yields null.
        /// </summary>
        public object GetValue(DataField df)
        {
            if (df.FieldName.Equals("id"))
                return id;
            if (df.FieldName.Equals("name"))
                return name;
            if (df.FieldName.Equals("email"))
                return email;
            return null;
        }

        /// <summary>
        /// Builds a placeholder record for an id with no match. The id is embedded in the name
        /// text, so id 7 gives a name containing 7, and email is empty rather than null.
        /// </summary>
        public static UserModel NotFoundModel(int id)
        {
            return new UserModel() { id = id, name = $"Пользователь {id} не найден", email = string.Empty};
        }

    }
}
