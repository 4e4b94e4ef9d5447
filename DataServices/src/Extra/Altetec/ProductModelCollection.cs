/*
 * Loads product models from the configured web address as JSON and fills the collection with them.
 * LoadData clears the collection, gets the reply text through getGetResult, deserializes it and
 * appends one extra entry with ID 0, then notifies listeners.
 */
using GingerCore.Config;
using static GingerCore.NetUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using GingerCore;
using GingerCore.Models;
using GingerCore.Data;

namespace DataServices.Extra.Altetec
{
    public class ProductModelCollection : DataListTyped<ProductModel>
    {
        [Configurable]
        [PropertyDisplayName("Адрес")]
        [PropertyDefaultValue("https://shop.example/tovarlist/")]
        public string Url { get; set; }

        /// <summary>
        /// Sends a GET request to Url with no extra headers. It returns true with the body in
        /// result, or reports an error and returns false with result left empty.
        /// </summary>
        private bool getGetResult(out string result)
        {
            result = string.Empty;
            GingerContext headerData = new GingerContext();

            string response;
            if (base.AppManager.GetHttpResultString(Url, out response, new GingerContext(), headerData, QueryType.GET))
            {
                result = response;
                return true;
            }
            base.AppManager.SendMessage("Ошибка выполнения запроса", this.GetDisplayName(), MessageLevel.Error, false, false);
            return false;
        }

        public override bool LoadData()
        {
            // Flag and contents are reset first, so a failed request leaves an empty collection
            // that is marked as not loaded.
            base.DataLoaded = false;
            this.Clear();
            string result;
            if (!getGetResult(out result))
            {
                return false;
            }
            // On an empty reply only a warning popup is shown; DataLoaded stays false, but
            // listeners are still notified and false is returned.
            if (string.IsNullOrWhiteSpace(result))
            {
                AppManager.SendPopupMessage("Запрос вернул пустой ответ", GetDisplayName(), MessageLevel.Warning);
            }
            else
            {
                try
                {
                    List<ProductModel> list = JsonConvert.DeserializeObject<List<ProductModel>>(result);
                    // The ID 0 entry always goes after the deserialized items.
                    list.Add(new ProductModel() { ProductID = 0, ProductName = "нет" });
                    this.AddRange(list);
                    this.DataLoaded = true;
                }
                catch (Exception ex)
                {
                    // On a deserialization error the method returns before listeners are notified.
                    this.AppManager.SendMessage(ex, this.GetDisplayName(), MessageLevel.Error);
                    return false;
                }
            }
            noticeListenersCollectionChanged();
            return this.DataLoaded;
        }
    }  
}
