/*
 * Fetches the customer account list from the shop's web API and holds it as a data list the host
 * can bind to. LoadData is the entry point: it clears the list, calls getGetResult for the raw
 * response, deserializes it as a UserQueryResult and appends its userlist plus one extra entry.
 * Url, apiKey, apiSecret and action must be set before LoadData runs, because the request is built
 * from them.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using GingerCore;
using GingerCore.Config;
using static GingerCore.NetUtils;
using Newtonsoft.Json;

namespace DataServices.Extra.TalbeTia
{
    /// <summary>
    /// Shape of the JSON object the list request returns. Only userlist is copied into the data
    /// list, and because it starts as an empty list, a response with no userlist key loads no
    /// accounts instead of failing.
    /// </summary>
    class UserQueryResult
    {
        public int error { get; set; }
        public string text { get; set; }

        public List<UserModel> userlist = new List<UserModel>();
    }

    [ConfigDisplayName("Список пользователей с сайта")]
    [ConfigDescription("DataList с моделью UserModel, получающий данные из интернета")]
    public class UserModelsController : DataListTyped<UserModel>
    {
        [Configurable]
        [PropertyDisplayName("Адрес")]
        [PropertyDefaultValue("https://shop.example/admin/api.php")]
        public string Url { get; set; }

        [Configurable]
        [PropertyDisplayName("Открытый ключ")]
        public string apiKey { get; set; }

        [Configurable]
        [PropertyDisplayName("Секретный ключ")]
        public string apiSecret { get; set; }

        [Configurable]
        [PropertyDisplayName("Api метод")]
        [PropertyDefaultValue("getUsersList")]
        public string action { get; set; }

        /// <summary>
        /// Sends apiKey, apiSecret and action as request parameters with an empty base context. On
        /// failure it shows an error message and leaves result empty.
        /// </summary>
        private bool getGetResult(out string result)
        {
            result = string.Empty;
            GingerContext cmdContextParams = new GingerContext();
            cmdContextParams.Add("apiKey", this.apiKey);
            cmdContextParams.Add("apiSecret", this.apiSecret);
            cmdContextParams.Add("action", this.action);

            string r;
            if (AppManager.GetHttpResultString(Url, out r, new GingerContext(), cmdContextParams)) {
                result = r;
                return true;
            }
            else {
                AppManager.SendMessage("Ошибка выполнения запроса", GetDisplayName(), MessageLevel.Error);
                return false;
            }
        }

        public override bool LoadData()
        {
            // The list is reset before the request, so any failure leaves it empty with DataLoaded
            // false.
            DataLoaded = false;
            Clear();

            string result;
            if (!getGetResult(out result)) {
                return false;
            }
            if (string.IsNullOrWhiteSpace(result)) {
                AppManager.SendPopupMessage("Запрос вернул пустой ответ", GetDisplayName());
            }
            else {
                try {
                    UserQueryResult o = Newtonsoft.Json.JsonConvert.DeserializeObject<UserQueryResult>(result);
                    if (o.error != 0) {
                        AppManager.SendMessage("Ошибка выполнения запроса: " + o.text, GetDisplayName(), MessageLevel.Error);
                        return false;
                    }
                    this.AddRange(o.userlist);
                    // After every successful parse of a reply without error, an extra entry with id 0
                    // and an empty email is added after the server's accounts.
                    this.Add(new UserModel()
                    {
                      id = 0,
                      name = "нет",
                      email = ""
                    });
                    DataLoaded = true;
                }
                catch (Exception e) {
                    AppManager.SendMessage(e, GetDisplayName());
                    return false;
                }
            }

            // Only the success path and the empty-response path reach this call, so listeners hear
            // about the cleared or refilled list. A failed request or parse, or an error reply,
            // returns earlier and skips it.
            noticeListenersCollectionChanged();
            return DataLoaded;
        }
    }
}
