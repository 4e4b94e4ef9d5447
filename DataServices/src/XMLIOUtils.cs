using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

namespace DataServices
{
    public static class XMLIOUtils
    {
        /// <summary>
        ///     Сериализация объекта в формат XML.
        /// </summary>
        /// <typeparam name="TType">Тип объекта.</typeparam>
        /// <param name="sourceObject">Объект.</param>
        /// <param name="fileName">Имя выходного XML-файла.</param>
        /// <param name="error">Текст исключения.</param>
        /// <param name="encodingName">Имя кодировки(если null то win-1251).</param>
        /// <returns>True - если успешно выполнена сериализация, False - если есть ошибки.</returns>
        public static Boolean Serialize<TType>(TType sourceObject, String fileName, out String error, String encodingName = null)
        {
            error = String.Empty;
            if (sourceObject == null)
            {
                error = @"Не удалось создать объект";
                return false;
            }

            Encoding encoding;
            if (String.IsNullOrWhiteSpace(encodingName))
                encoding = Encoding.GetEncoding("windows-1251");
            else
                encoding = Encoding.GetEncoding(encodingName);

            var serializer = new XmlSerializer(typeof (TType));
            var settings = new XmlWriterSettings {Indent = true, Encoding = encoding};

            try
            {
                using (var stream = XmlWriter.Create(fileName, settings))
                {
                    serializer.Serialize(stream, sourceObject);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }

            return true;
        }


    }
}
