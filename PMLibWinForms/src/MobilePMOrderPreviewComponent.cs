using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;
using GingerWinForms;
using RaltaTec;
namespace PMLibWinForms
{
    public class MobilePMOrderPreviewComponent : MobilePMOrderPreviewControl, IMobilePMOrderProcessingComponent, IVisualGingerComponent
    {
        // Конфигурация компонента представления
        ConfigGingerComponent _config;
        #region Конфигурация

        // Идентификатор конфигурации
        public int ConfigID { get { return _config.ID; } }

        // Менеджер приложения
        public GingerAppManager AppManager { get; private set; }

        // Код конфигурации конечного документа
        [Configurable(typeof(ConfigDocument))]
        public int TargetDocumentTypeID { get; set; }

        // Код скалярной команды создания заголовка конечного документа, возвращающей его код
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Scalar)]
        public int CreateTargetDocTitleCommandID { get; set; }

        // Команда получения кода заказчика (целое число) из логина подписчика. В случае неудачи предупреждение
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Scalar)]
        [PropertyDescription("Команда получения кода заказчика (целое число) из логина подписчика. В случае неудачи предупреждение")]
        public int ValidateSubscriberCommandID { get; set; }

        // Код конфигурации команды импорта строк заказа
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.ImportTable)]
        public int ImportRowCommandID { get; set; }
        // Контекстное имя параметра кода заказчика в команде создания документа
        [Configurable]
        [PropertyDescription("Контекстное имя параметра кода заказчика в команде создания документа")]
        public string ContextNameTargetDocumentClientID { get; set; }


        // Контекстное имя параметра логина заказчика в команде создания документа
        [Configurable]
        public string OrderLoginContextName { get; set; }

        // Контекстное имя параметра дата заказа в команде создания документа
        [Configurable]
        public string OrderDateContextName { get; set; }

        // Контекстное имя параметра наименование в команде импорта строк
        [Configurable]
        public string RowOrderNameContextName { get; set; }

        // Контекстное имя параметра количество в команде импорта строк
        [Configurable]
        public string RowOrderQuantContextName { get; set; }

        // Контекстное имя параметра цена в команде импорта строк
        [Configurable]
        public string RowOrderPriceContextName { get; set; }

        // Контекстное имя параметра код товара в команде импорта строк
        [Configurable]
        public string RowOrderProductIDContextName { get; set; }

        // Контекстное имя параметра код предложения в команде импорта строк
        [Configurable]
        [PropertyDescription("Если не указан то в контекст команды импорта будут добавлены RowOrderNativeName, RowOrderOfferPrice, RowOrderPartnerID")]
        public string RowOrderOfferIDContextName { get; set; }
        // Контекстное имя параметра наименование предложения в команде импорта строк
        [Configurable]
        [PropertyDescription("Требуется если не указан RowOrderOfferIDContextName")]
        public string RowOrderNativeName { get; set; }

        // Контекстное имя параметра цена предложения в команде импорта строк
        [Configurable]
        [PropertyDescription("Требуется если не указан RowOrderOfferIDContextName")]
        public string RowOrderOfferPrice { get; set; }

        // Контекстное имя параметра код партнера в команде импорта строк
        [Configurable]
        [PropertyDescription("Требуется если не указан RowOrderOfferIDContextName")]
        public string RowOrderPartnerID { get; set; }
        #endregion

        #region Реализация интерфейса представления

        // Конфигурация конечного документа
        ConfigDocument _configTargetDocument;
        // Конфигурация команды создания заголовка конечного документа
        ConfigCommand _configCreateTitleCommand;
        // Конфигурация команды импорта строк заказа
        ConfigCommand _configImportRowCommand;

        // Разрешить закрытие окна?
        public bool AllowCloseNow()
        {
            return true;
        }

        // Получить описание компонента
        public string GetDescription()
        {
            return _config.Description;
        }

        // Получить имя компонента
        public string GetDisplayName()
        {
            return _config.DisplayName;
        }

        // Обновить вид
        public void RefreshView()
        {
        }
        // Кнопка "Ok"
        protected override void OkButtonClick()
        {
            // Проверить наличие подписчика в системе, если имя подписчика не зарегистрировано то предупредить
            GingerContext validateSubscriberCommandContext = new GingerContext();
            if (AppManager.ConfigManager.Commands.Exists(ValidateSubscriberCommandID))
            {
                int TargetClientId = ValueUtils.ValueAsInteger( AppManager.ExecuteScalar(ValidateSubscriberCommandID, new GingerContext(OrderLoginContextName, _orderDoc.SubscriberLogin)), 0);
                if (TargetClientId == 0)
                {
                    // Вывести предупреждение
                    AppManager.SendMessage("Логин заказчика '" + _orderDoc.SubscriberLogin + "' не зарегистрирован! Выполните импорт подписчиков или измените данные вручную.", GetDisplayName());
                }
                else
                {
                    validateSubscriberCommandContext.Add(ContextNameTargetDocumentClientID, TargetClientId);
                }
            }

            if (!string.IsNullOrWhiteSpace(OrderLoginContextName))
            {
                validateSubscriberCommandContext.Add(OrderLoginContextName, _orderDoc.SubscriberLogin);
            }

            if (!string.IsNullOrWhiteSpace(OrderDateContextName))
            {
                validateSubscriberCommandContext.Add(OrderDateContextName, _orderDoc.RecieveDate);
            }

            // Получить заголовок уже созданного конечного документа (заданной командой создания заголовка, если она указана)
            IGingerDocument tdoc = CreateTargetDocTitleCommandID > 0
                ? AppManager.DocumentProduceWithDialog(TargetDocumentTypeID, CreateTargetDocTitleCommandID, validateSubscriberCommandContext)
                : AppManager.DocumentProduceWithDialog(TargetDocumentTypeID, validateSubscriberCommandContext);
            // Если заголовок не создался то выход
            if (tdoc == null)
            {
                return;
            }
            // Загрузить в цикле контексты строк
            GingerContext[] rowContextMatrix = new GingerContext[_orderDoc.Rows.Count];
            for (int i = 0; i < _orderDoc.Rows.Count; i++)
            {
                GingerContext rowContext = new GingerContext();
                rowContext.AddNotEmpty(RowOrderNameContextName, _orderDoc.Rows[i].NativeName);
                rowContext.AddNotEmpty(RowOrderQuantContextName, _orderDoc.Rows[i].Quantaty);
                rowContext.AddNotEmpty(RowOrderPriceContextName, _orderDoc.Rows[i].Price);
                rowContext.AddNotEmpty(RowOrderProductIDContextName, _orderDoc.Rows[i].ProductID);
                if (_orderDoc.Rows[i].OfferRow != null)
                {
                    if (string.IsNullOrWhiteSpace(RowOrderOfferIDContextName))
                    {
                        rowContext.AddNotEmpty(RowOrderNativeName, _orderDoc.Rows[i].OfferRow.NativeName);
                        rowContext.AddNotEmpty(RowOrderOfferPrice, _orderDoc.Rows[i].OfferRow.Price);
                        rowContext.AddNotEmpty(RowOrderPartnerID, _orderDoc.Rows[i].OfferRow.Document.GetPartnerID());
                    } else
                    {
                        rowContext.AddNotEmpty(RowOrderOfferIDContextName, _orderDoc.Rows[i].OfferRow.GetRowID());
                    }
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(RowOrderOfferIDContextName))
                    {
                        rowContext.AddNotEmpty(RowOrderNativeName, string.Empty);
                        rowContext.AddNotEmpty(RowOrderOfferPrice, 0);
                        rowContext.AddNotEmpty(RowOrderPartnerID, 0);
                    } else
                    {
                        rowContext.AddNotEmpty(RowOrderOfferIDContextName, 0);
                    }
                }
                rowContext.Add(_configTargetDocument.PrimaryKey, tdoc.PrimaryKeyValue);
                rowContextMatrix[i] = rowContext;
            }
            // Команда имеет несколько контекстов
            if (AppManager.ExecuteCommand(_configImportRowCommand, rowContextMatrix))
            {
                // Обновить заголовок
                tdoc.Reload();
                // Отобразить заголовок
                AppManager.ShowDocument(tdoc);
                // Закрыть текущий компонент
                AppManager.VisualComponentsManager.Close(this);
            }
        }

        // Установить менеджер приложения и конфигурацию
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            AppManager = value;
            if (AppManager == null)
            {
                return false;
            }
            if (config is ConfigGingerComponent)
            {
                _config = (ConfigGingerComponent)config;
            }
            else
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            // Применить конфигурацию
            _config.GetExtendedConfigProperties().Apply(this);
            // Получить конфигурацию типового документа
            _configTargetDocument = AppManager.ConfigManager.Documents.Find(TargetDocumentTypeID);
            // Если нет конфигурации
            if (_configTargetDocument == null)
            {
                AppManager.SendConfigurationError("Не указан тип конечного документа");
                return false;
            }
            // Идентификатор есть
            if (CreateTargetDocTitleCommandID > 0)
            {
                _configCreateTitleCommand = AppManager.ConfigManager.Commands.Find(CreateTargetDocTitleCommandID);
            }
            else
            {
                _configCreateTitleCommand = _configTargetDocument.GetInsertCommand();
            }
            // Если нет конфигурации
            if (_configCreateTitleCommand == null)
            {
                AppManager.SendConfigurationError("Не задана команда создания конечного документа или он не имеет такой команды");
                return false;
            }
            // Найти команду импорта строк в конечном документе
            _configImportRowCommand = AppManager.ConfigManager.Commands.Find(ImportRowCommandID);
            // Если команда не найдена
            if (_configImportRowCommand == null)
            {
                AppManager.SendConfigurationError("Не задана команда импорта записей");
                return false;
            }

            // Показать кнопки
            btnOk.Visible = true;
            btnCancel.Visible = true;
            return true;
        }

        #endregion        
    }
}
