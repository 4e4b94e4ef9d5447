/*
 * Moves product data between the local database and a remote site over HTTP. ExecutePost builds
 * one product from the output context of a configured command and posts it as JSON. On a numeric
 * reply it stores the returned site ID and has the product table controller ensure the local key.
 * ExecuteNewSync and ExecuteFullSync download a JSON product list, the first from the largest
 * stored site ID and the second unfiltered. They bulk-post it as ProductsAltetec rows, run the
 * after-post command and reload the controller. Execute does nothing; the other three reset
 * ExecuteResult to false and set it true only after a successful run.
 */
using GingerCore;
using GingerCore.Config;
using GingerCore.Data;
using GingerCore.Models;
using static GingerCore.NetUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text;

namespace DataServices.Extra.Altetec
{
    public class PrestoHelper : GingerComponentBase, IGingerExecutableComponent
    {

        /// <summary>
        /// ExecuteNewSync reads it as a scalar with an empty context; a null or DBNull result stops
        /// the sync.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Query)]
        [PropertyDisplayName("Последний ID")]
        [PropertyDescription("Команда получения макс идентификатора номенклатуры")]
        public int CommandLastExistsID { get; set; }

        /// <summary>
        /// Connector that receives the bulk post of the downloaded list in both sync methods.
        /// </summary>
        [Configurable(typeof(ConfigDataConnector))]
        public int DataConnectorID { get; set; }

        /// <summary>
        /// Runs with an empty context after the bulk post; if it fails, the sync stops before the
        /// controller reload.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ExecuteNonQuery)]
        public int AfterPostCommandID { get; set; }

        /// <summary>
        /// Its PrimaryKey names the context entry that holds the local product ID in ExecutePost,
        /// and it is reloaded by this ID as text after each sync.
        /// </summary>
        [Configurable(typeof(ConfigDataTableController))]
        public int ProductTableControllerID { get; set; }

        /// <summary>
        /// Run with the local product ID under LocalProductIDContextName; entries of its output
        /// context fill model properties of the same name.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Read)]
        public int GetParfumModelExportCommand { get; set; }

        [Configurable]
        [PropertyDisplayName("Адрес списка товаров")]
        [PropertyDefaultValue("https://shop.example/tovarlist/")]
        public string TovarListUrl { get; set; }

        /// <summary>
        /// Receives the model as a UTF-8 JSON body and must answer with the new site ID as plain
        /// integer text.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Адрес записи товара")]
        [PropertyDefaultValue("https://shop.example/v1/api/")]
        public string PostAdressUrl { get; set; }

        /// <summary>
        /// Names only the parameter passed to GetParfumModelExportCommand; ExecutePost reads the ID
        /// from the context entry named by the controller's primary key.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Контекст - локальный код товара")]
        [PropertyDefaultValue("GingerID")]
        public string LocalProductIDContextName { get; set; }

        /// <summary>
        /// Called with the local product ID and the new site ID, in that order.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.InplaceEdit)]
        [PropertyDisplayName("Команда записи ID Сайта")]
        public int UpdateSiteIDCommand { get; set; }

        private GingerContext _executeContext = new GingerContext();
        public GingerContext ExecuteContext { get { return _executeContext; } }

        public bool ExecuteResult { get;  private set; }

        /// <summary>
        /// Leaves ExecuteResult unchanged; the work is done by ExecutePost, ExecuteNewSync and
        /// ExecuteFullSync.
        /// </summary>
        public void Execute()
        {
        }


        public void ExecutePost()
        {
            ExecuteResult = false;
            // The 'as' cast makes a controller of another type count as not found.
            IDataTableController controller = this.AppManager.GetDataController(this.ProductTableControllerID, null) as IDataTableController;
            if (controller == null)
            {
                AppManager.SendConfigurationError("Не найден контроллер номенклатуры", GetDisplayName());
                return;
            }
            string keyField = controller.Configuration.PrimaryKey;
            if (!ExecuteContext.Contains(keyField))
            {
                AppManager.SendMessage("Контекст выполнения не содержит локального идентификатора", GetDisplayName(), MessageLevel.Error, false, false);
                return;
            }
            // Zero is the fallback of the conversion and is rejected, so an entry that converts to
            // 0, or yields the fallback, ends the call here.
            int localProductID = ValueUtils.ValueAsInteger(ExecuteContext[keyField], 0);
            if (localProductID == 0)
            {
                AppManager.SendMessage("Контекст выполнения содержит недопустимое значение идентификатора товара", GetDisplayName(), MessageLevel.Error, false, false);
                return;
            }
            ParfumExportModel model;
            if (!getParfumExportModel(localProductID, out model))
            {
                AppManager.SendMessage("Не удалось получить данные для записи", GetDisplayName(), MessageLevel.Error, false, false);
                return;
            }
            string json = getJson(model);
            
            string result;

            // Example: a reply of '1534' writes 1534 back as the site ID, while a reply such as
            // '{"id":1534}' fails to parse, so only a warning is shown and nothing is written
            // although the post went through.
            if (AppManager.PostHttpString(this.PostAdressUrl, json, out result, new GingerContext(), new GingerContext(), Encoding.UTF8))
            {
                if (int.TryParse(result, out int id))
                {
                    // The site ID is written before the controller ensures the local key, and
                    // ExecuteResult is set only after both.
                    AppManager.ExecuteInplaceEdit(UpdateSiteIDCommand, localProductID, id);
                    controller.InsureKey(localProductID);
                    ExecuteResult = true;
                }
                else
                {
                    AppManager.SendMessage("Не удалось получить новый идентификатор товара на сайте. Проверьте данные вручную!", GetDisplayName(), MessageLevel.Warning, false, false);
                    return;
                }
            }
            else
            {
                AppManager.SendMessage("Ошибка записи нового товара в на сайт", GetDisplayName(), MessageLevel.Error, false, false);
                return;
            }
            // Reached only on success, since both failure branches return before it.
            AppManager.SendPopupMessage("Новый товар добавлен на сайт и синхронизирован с БД", GetDisplayName(), MessageLevel.Info);
        }

        private bool getParfumExportModel(int localProductID, out ParfumExportModel item)
        {
            // The model is created before the command runs, so on failure the caller still gets an
            // empty model along with the false result.
            item = new ParfumExportModel();
            GingerContext context;
            if (AppManager.ExecuteContext(GetParfumModelExportCommand, out context, new GingerContext(this.LocalProductIDContextName, localProductID)))
            {
                // Reflection covers the model's public properties; each matching context value is
                // assigned as is, with no conversion, so its runtime type must fit the property or
                // SetValue throws. Properties with no matching entry keep their defaults.
                PropertyInfo[] properties = item.GetType().GetProperties();
                foreach (PropertyInfo property in properties)
                {
                    if (context.Contains(property.Name))
                    {
                        property.SetValue(item, context[property.Name]);
                    }
                }
                return true;
            }
            return false;
        }

        private string getJson(ParfumExportModel item)
        {
            return JsonConvert.SerializeObject(item);
        }

        public void ExecuteNewSync()
        {
            ExecuteResult = false;
            object lastID;
            if (!AppManager.ExecuteScalar(CommandLastExistsID, new GingerContext(), out lastID))
            {
                AppManager.SendMessage("Не удалось получить макс. ID сайта в БД", GetDisplayName(), MessageLevel.Error, false, false);
                return;
            }
            // No stored site ID means there is no starting point, so the sync ends with a warning
            // before any HTTP call.
            if (ValueUtils.IsNullOrDBNull(lastID))
            {
                AppManager.SendMessage("Vакс. ID сайта в БД не установлен. Операция прервана.", GetDisplayName(), MessageLevel.Warning, false, false);
                return;
            }
            // From here on every return path calls WaitEnd before reporting, so the wait indicator
            // is closed on each handled failure.
            AppManager.WaitBegin("Получение данных с сайта");
            string jsonResult;
            // The stored maximum is sent as the 'from' parameter of the GET request.
            if (!AppManager.GetHttpResultString(TovarListUrl, out jsonResult, new GingerContext("from", lastID), new GingerContext(), QueryType.GET))
            {
                AppManager.WaitEnd();
                AppManager.SendMessage("Ошибка при получении данных", GetDisplayName(), MessageLevel.Error, false, false);
                return;
            }
            if (string.IsNullOrWhiteSpace(jsonResult))
            {
                AppManager.WaitEnd();
                AppManager.SendMessage("Сервер вернул пустой ответ", GetDisplayName(), MessageLevel.Warning, false, false);
                return;
            }
            AppManager.WaitUpdate("Формирование списка");
            // The rows are filled by index, so ProductID must stay column 0 and ProductName column
            // 1.
            DataTable dt = new DataTable("ProductsAltetec");
            dt.Columns.Add("ProductID", typeof(int));
            dt.Columns.Add("ProductName", typeof(string));
            try
            { 
                // A JSON body of 'null' yields a null list; the loop's exception is then caught
                // below like a parse error and nothing is posted.
                List<ProductModel> products = JsonConvert.DeserializeObject<List<ProductModel>>(jsonResult);
                foreach (ProductModel prm in products)
                {
                    DataRow dr = dt.NewRow();
                    dr[0] = prm.ProductID;
                    dr[1] = prm.ProductName;
                    dt.Rows.Add(dr);
                }
                dt.AcceptChanges();
                products.Clear();
            } catch (Exception ex)
            {
                AppManager.WaitEnd();
                AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
                return;
            }
            IDataConnector dataConnector = AppManager.GetDataConnector(DataConnectorID);
            AppManager.WaitUpdate("Запись списка в БД");
            if (!dataConnector.ExecuteBulkPost(dt, "ProductsAltetec"))
            {
                AppManager.WaitEnd();
                AppManager.SendMessage("Не удалось записать данные в БД", GetDisplayName(), MessageLevel.Error, false, false);
                return;
            }
            AppManager.WaitUpdate("Обработка списка");
            if (!AppManager.ExecuteCommand(AfterPostCommandID, new GingerContext()))
            {
                AppManager.WaitEnd();
                AppManager.SendMessage("Ошибка обработки списка", GetDisplayName(), MessageLevel.Error, false, false);
                return;
            }
            AppManager.WaitUpdate("Обновление номенклатуры");
            // The controller is reloaded by its ID as text, after the database has been updated.
            AppManager.ReloadTableController(ProductTableControllerID.ToString());
            AppManager.WaitEnd();
            // The downloaded rows are cleared only after the reload and the wait indicator are
            // done.
            DataUtils.EmptyDataTable(dt);

            ExecuteResult = true;
            AppManager.SendPopupMessage("Обновление данных с сайта успешно завершено", GetDisplayName(), MessageLevel.Info);


        }

        public void ExecuteFullSync()
        {
            ExecuteResult = false;
            AppManager.WaitBegin("Получение данных с сайта");
            string jsonResult;
            // No 'from' parameter or extra contexts, so the whole list is requested.
            if (!AppManager.GetHttpResultString(TovarListUrl, out jsonResult))
            {
                AppManager.WaitEnd();
                AppManager.SendMessage("Ошибка при получении данных", GetDisplayName(), MessageLevel.Error, false, false);
                return;
            }
            AppManager.WaitUpdate("Формирование списка");
            DataTable dt = new DataTable("ProductsAltetec");
            dt.Columns.Add("ProductID", typeof(int));
            dt.Columns.Add("ProductName", typeof(string));
            try
            {
                // An empty JSON array still runs the bulk post, the after-post command and the
                // reload with zero rows.
                List<ProductModel> products = JsonConvert.DeserializeObject<List<ProductModel>>(jsonResult);
                foreach (ProductModel prm in products)
                {
                    DataRow dr = dt.NewRow(); 
                    dr[0] = prm.ProductID;
                    dr[1] = prm.ProductName;
                    dt.Rows.Add(dr);
                }
                dt.AcceptChanges();
                products.Clear();
            }
            catch (Exception ex)
            {
                AppManager.WaitEnd();
                AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
                return;
            }
            IDataConnector dataConnector= AppManager.GetDataConnector(DataConnectorID);
            AppManager.WaitUpdate("Запись списка в БД");
            if (!dataConnector.ExecuteBulkPost(dt, "ProductsAltetec"))
            {
                AppManager.WaitEnd();
                AppManager.SendMessage("Не удалось записать данные в БД", GetDisplayName(), MessageLevel.Error, false, false);
                return;
            }
            AppManager.WaitUpdate("Обработка списка");
            if (!AppManager.ExecuteCommand(AfterPostCommandID, new GingerContext()))
            {
                AppManager.WaitEnd();
                AppManager.SendMessage("Ошибка обработки списка", GetDisplayName(), MessageLevel.Error, false, false);
                return;
            }
            AppManager.WaitUpdate("Обновление номенклатуры");
            AppManager.ReloadTableController(ProductTableControllerID.ToString());
            AppManager.WaitEnd();
            DataUtils.EmptyDataTable(dt);

            ExecuteResult = true;
            AppManager.SendPopupMessage("Обновление данных с сайта успешно завершено", GetDisplayName(), MessageLevel.Info);


        }

        /// <summary>
        /// No configured command, connector or controller is checked at initialisation.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            return true;
        }
    }
}
