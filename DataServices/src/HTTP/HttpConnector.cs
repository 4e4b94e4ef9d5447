/*
 * Holds one HttpClient plus the configured root address for a web resource, with helpers that
 * build request addresses and default headers from a GingerContext. SetAppManager must be called
 * first: it stores the app manager, requires a ConfigService configuration, and applies its
 * extended properties onto RootAdress and UseHttps. getBaseAdress writes "root/page?key=value&..."
 * with escaped keys and values. appendHeaderFromContext replaces client default headers under a
 * lock, and getContentType turns a ContentType value into its MIME string. Release and Dispose
 * only cancel pending requests, and TestConfig reports no results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using GingerCore;
using GingerCore.Config;
using Newtonsoft.Json;

namespace DataServices.HTTP
{
    public class HttpConnector : IGingerService, ITestable
    {
        /// <summary>
        /// One client per connector; headers set through appendHeaderFromContext stay on it for
        /// every later request.
        /// </summary>
        public readonly HttpClient HttpClient = new HttpClient();

        /// <summary>
        /// Static, so one lock is shared by every connector instance even though each has its own
        /// client.
        /// </summary>
        private static readonly object HeadersLock = new object();

        /// <summary>
        /// Converted to MIME strings by getContentType.
        /// </summary>
        public enum ContentType
        {
            text,
            json,
            xml,
            excel97,
            excel2007,
            zip,
            png
        }

        /// <summary>
        /// Appended verbatim in front of "/", so a value ending in a slash yields a doubled slash
        /// in the address.
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Адрес")]
        [PropertyDescription("Корневой адрес ресурса без http(s) и окончания. (Например shop.example)")]
        public string RootAdress { get; set; }

        [Configurable]
        [PropertyDisplayName("Использовать https")]
        [PropertyDescription("Использовать протокол https для подключения.")]
        [PropertyDefaultValue(true)]
        public bool UseHttps { get; set; }

        private ConfigService _config;

        /// <summary>
        /// The default branch returns text/plain for any integer cast to ContentType that matches
        /// no declared member.
        /// </summary>
        private string getContentType(ContentType value) {
            switch (value) {
                case ContentType.text: return "text/plain";
                case ContentType.json: return "application/json";
                case ContentType.xml: return "application/xml";
                case ContentType.excel97: return "application/vnd.ms-excel";
                case ContentType.excel2007: return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                case ContentType.zip: return "application/zip";
                case ContentType.png: return "image/png";
                default:
                    return "text/plain";
            }
        }

        /// <summary>
        /// Example: RootAdress "shop.example", pageUrl "api/items", and a context whose values
        /// convert to "5" and "a b" under keys id and q give
        /// "shop.example/api/items?id=5&amp;q=a%20b". Parameters follow the order of context.Keys.
        /// </summary>
        private string getBaseAdress(string pageUrl, GingerContext paramContext = null)
        {
            var builder = new StringBuilder();

            builder.Append(RootAdress);
            builder.Append("/");

            builder.Append(pageUrl);

            if (paramContext == null)
                return builder.ToString();

            // A null context and an empty context both give the bare address with no "?".
            if (paramContext.IsEmpty)
                return builder.ToString();

            builder.Append("?");

            int argIndex = 0;
            foreach (var key in paramContext.Keys)
            {
                if (argIndex > 0)
                    builder.Append("&");
                
                builder.Append(Uri.EscapeDataString(key));
                builder.Append("=");
                // The ?? string.Empty is needed because Uri.EscapeDataString throws on null, so a
                // value that converts to null becomes "key=".
                builder.Append(Uri.EscapeDataString(ValueUtils.ValueToString(paramContext[key]) ?? string.Empty));
                argIndex++;
            }
            
            return builder.ToString();
        }

        /// <summary>
        /// Each key's existing header is removed before it is added, so values replace rather than
        /// accumulate. A null or blank value leaves the header removed altogether. The lock
        /// serialises changes to the client's shared header collection.
        /// </summary>
        private void appendHeaderFromContext(GingerContext context)
        {
            lock (HeadersLock)
            {
                foreach (var key in context.Keys)
                {
                    var value = ValueUtils.ValueToString(context[key]);
                    
                    HttpClient.DefaultRequestHeaders.Remove(key);
                    if (String.IsNullOrWhiteSpace(value) == false )
                        HttpClient.DefaultRequestHeaders.Add(key, value);
                }
            }
        }

        
        /// <summary>
        /// Throws on any read.
        /// </summary>
        public int ConfigID { get { throw new NotImplementedException(); } }
        public GingerAppManager AppManager { get; private set; }
        public void RunStartWorkMethods() {
        }
        public void RunEndWorkMethods() {
        }

        /// <summary>
        /// Returns false when the manager is null. It also returns false, after reporting a
        /// configuration error, when the config is not a ConfigService. On success it copies the
        /// extended config properties onto this object's configurable properties.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem config) {
            AppManager = value;
            if (AppManager == null) return false;

            _config = config as ConfigService;
            if (_config == null) {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            _config.GetExtendedConfigProperties().Apply(this);

            return true;
        }

        public string GetDisplayName() {
            // Empty until SetAppManager has stored a ConfigService.
            return _config?.DisplayName ?? string.Empty;
        }

        public string GetDescription() {
            return _config?.Description ?? string.Empty;
        }

        public void Dispose() {
            Release();
        }

        /// <summary>
        /// Only cancels in-flight requests; Dispose delegates here, and the client object itself is
        /// not disposed.
        /// </summary>
        public void Release() {
            HttpClient.CancelPendingRequests();
        }
        

        /// <summary>
        /// Returns an empty array whatever the config.
        /// </summary>
        public ConfigTestingResult[] TestConfig(GingerAppManager appManager, ConfigItem config)
        {
            return new ConfigTestingResult[] { };
        }
    }
}
