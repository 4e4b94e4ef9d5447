/*
 * Runs a configured select command, turns the result table into indented JSON, and either saves it
 * to a file the user picks or posts it to HttpUploadAdress. InitInstanceProperties accepts only a
 * command ID the config manager defines. Execute resets ExecuteResult and sets it true only after
 * the file is written or the server's response is read. Upload errors are reported as messages
 * instead of being thrown.
 */
using System;
using System.Data;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using GingerCore;
using GingerCore.Config;

namespace DataServices
{
    /// <summary>
    /// Выгрузка результата запроса в формат JSON
    /// </summary>
    public class JSONExportQueryComponent : GingerComponentBase, IGingerExecutableComponent
    {
        /// <summary>
        /// ID команды выборки
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Select)]
        public int SelectCommandID { get; set; }
        
        /// <summary>
        /// Адрес в интернете для выгрузки. Если пустой то выгружается в файл.
        /// </summary>
        [Configurable]
        [PropertyDescription("Адрес в интернете для выгрузки. Если пустой то выгружается в файл.")]
        public string HttpUploadAdress { get; set; }


        /// <summary>
        /// Passed to ExecuteSelectCommand as the source of values for the select.
        /// </summary>
        GingerContext _execContext = new GingerContext();
        /// <summary>
        /// Контекст выгрузки
        /// </summary>
        public GingerContext ExecuteContext
        { 
            get
            {
                return this._execContext;
            }
        }

        /// <summary>
        /// Результат выгрузки
        /// </summary>
        public bool ExecuteResult { get; private set; }

        public void Execute()
        {
            this.ExecuteResult = false;
            // A null table ends the run with ExecuteResult false and no message from this method.
            DataTable data = this.AppManager.ExecuteSelectCommand(this.SelectCommandID, this.ExecuteContext);            

            if (data == null)
            {
                return;
            }

            // Newtonsoft writes a DataTable as an array with one object per row keyed by column
            // name, e.g. [{"id": 1, "name": "a"}].
            string jsonString = JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented);

            // Only the JSON string is used after this point, so the table is emptied and disposed
            // here.
            DataUtils.EmptyDataTable(data);
            data.Dispose();

            // A blank or whitespace-only address means the data goes to a file.
            if (string.IsNullOrWhiteSpace(this.HttpUploadAdress))
            {
                string fileName;
                // If the dialog is cancelled nothing is written and ExecuteResult stays false;
                // otherwise the saved file is opened through ShellUtils.
                if (this.AppManager.SelectFileNameToSave("JSON|*.json|Any|*.any", out fileName, ".json"))
                {
                    File.WriteAllText(fileName, jsonString);
                    ShellUtils.OpenFile(fileName);
                    this.ExecuteResult = true;
                }
            }
            else
            {
                try
                {
                    // This setting is process-wide and affects later requests made through
                    // ServicePointManager too.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                    // Every path after this point, success or exception, calls WaitEnd.
                    this.AppManager.WaitBegin("Идет отправка данных");
                    HttpWebRequest request = System.Net.WebRequest.CreateHttp(HttpUploadAdress);
                    request.Method = "POST";
                    request.ContentType = "application/json; charset=UTF-8";
                    request.Accept = "application/json";
                    // Disposing the writer closes the request stream, which completes the body
                    // before GetResponse is called.
                    using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                    {
                        streamWriter.Write(jsonString);
                    }
                    string resultDocumentString = "No result";
                    // HttpWebRequest throws a WebException for error status codes; the catch
                    // closes any response carried by that exception.
                    var response = (HttpWebResponse)request.GetResponse();
                    using (var streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        resultDocumentString = streamReader.ReadToEnd();
                    }
                    response.Close();
                    AppManager.WaitEnd();
                    // The server's response body is shown as an info message.
                    this.AppManager.SendMessage(resultDocumentString, this.GetDisplayName(), MessageLevel.Info, false, false);
                    
                    this.ExecuteResult = true;
                    
                }
                catch (Exception exc)
                {
                    (exc as WebException)?.Response?.Close();
                    AppManager.WaitEnd();
                    // Only the exception message is reported, and ExecuteResult stays false.
                    this.AppManager.SendMessage(exc.Message, this.GetDisplayName(), MessageLevel.Error, false, false);
                }
            }
        }

        /// <summary>
        /// Initialization succeeds only when SelectCommandID names a command the config manager
        /// defines.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            return this.AppManager.ConfigManager.IsDefinedCommand(this.SelectCommandID);
        }

    }
}
