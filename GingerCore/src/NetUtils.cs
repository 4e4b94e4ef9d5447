using System;
using System.IO;
using System.Net;
using System.Text;

namespace GingerCore
{
    /// <summary>
    /// Содержит часто используемые методы обработки данных веб сервисов
    /// </summary>
    public static class NetUtils
    {
        /// <summary>
        /// Типы запросов к web-серверу
        /// </summary>
        public enum QueryType 
        {
            /// <summary>
            /// GET
            /// </summary>
            GET,
            /// <summary>
            /// POST
            /// </summary>
            POST,
            /// <summary>
            /// PUT
            /// </summary>
            PUT,
            /// <summary>
            /// PATCH
            /// </summary>
            PATCH,
            /// <summary>
            /// DELETE
            /// </summary>
            DELETE
        };

        /// <summary>
        /// Типы данных ответа
        /// </summary>
        public enum ContentType 
        {
            /// <summary>
            /// Текстовый файл
            /// </summary>
            text,
            /// <summary>
            /// Json
            /// </summary>
            json,
            /// <summary>
            /// xml
            /// </summary>
            xml,
            /// <summary>
            /// Excel 97/2003
            /// </summary>
            excel97,
            /// <summary>
            /// Excel 2007
            /// </summary>
            excel2007,
            /// <summary>
            /// Архив
            /// </summary>
            zip,
            /// <summary>
            /// picture png
            /// </summary>
            png
        };

        /// <summary>
        /// Возвращает тип данных в виде строки
        /// </summary>
        /// <param name="value">тип данных</param>
        /// <returns></returns>
        public static string GetContentValue(ContentType value)
        {
            switch (value)
            {
                case ContentType.text: return "text/plain";
                case ContentType.json: return "application/json";
                case ContentType.xml: return "application/xml";
                case ContentType.excel97: return "application/vnd.ms-excel";
                case ContentType.excel2007: return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                case ContentType.zip: return "application/zip";
                case ContentType.png: return "image/png";
                default: return "text/plain";
            }
        }

        /// <summary>
        /// Перенасторивает параметры протоколов подключения. Без этого может зависать при обращении к безопасным ресурсам.
        /// </summary>
        public static void SetSecurityProtocols()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Обработать исключение типа <see cref="System.Net.WebException">WebException</see> 
        /// и сформировать текст сообщения об ошибке.
        /// </summary>
        /// <param name="exception"><see cref="System.Net.WebException">WebException</see></param>
        /// <returns>Сформированный текст сообщения об ошибке</returns>
        public static string GetWebExceptionError(WebException exception)
        {
            StringBuilder error = new StringBuilder();
            error.Append("Ошибка доступа к ресурсу. ");
            error.Append(exception.Message);
            if (exception.Response != null)
            {
                Stream respStream = exception.Response.GetResponseStream();
                StreamReader ioStream = new StreamReader(respStream, true);
                string responseStream = ioStream.ReadToEnd();
                exception.Response.Close();
                respStream.Close();
                error.Append("\r\n");
                error.Append(responseStream);
            }
            return error.ToString();
        }

        /// <summary>
        /// Обработать ответ сервера, который вернулся на исключение типа <see cref="System.Net.WebException">WebException</see> 
        /// </summary>
        /// <param name="exception"><see cref="System.Net.WebException">WebException</see></param>
        /// <returns>Текст ответа сервера</returns>
        public static string GetWebExceptionResponceError(WebException exception)
        {
            string rez;
            using (Stream errorStream = exception.Response.GetResponseStream())
            {
                using (StreamReader ioStream = new StreamReader(errorStream))
                {
                    rez = ioStream.ReadToEnd();
                }
            }
            return rez;
        }

        /// <summary>
        /// Сформировать адрес ресурса, по адресу получения файла и контексту с параметрами выполнения.
        /// </summary>
        /// <param name="baseAdress">Базовый адрес</param>
        /// <param name="context">Контекст выполнения</param>
        /// <returns>Итоговый адрес</returns>
        public static string GetAdressWithParams(string baseAdress, GingerContext context)
        {
            if (context == null)
            {
                return baseAdress;
            }
            if (context.IsEmpty)
            {
                return baseAdress;
            }
            StringBuilder rez = new StringBuilder();
            rez.Append(baseAdress);
            rez.Append("?");
            int i = 0;
            foreach (string key in context.Keys)
            {
                if (i > 0)
                {
                    rez.Append("&");
                }
                rez.Append(Uri.EscapeDataString(key));
                rez.Append("=");
                rez.Append(Uri.EscapeDataString(context.GetStringOrEmpty(key)));
                i++;
            }
            return rez.ToString();
        }
    }
}
