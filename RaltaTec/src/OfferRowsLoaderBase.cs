using System;
using System.Data;

namespace RaltaTec
{
  /// <summary>
  /// Базовый класс для объектов - загрузчиков (которые конвертируют входные данные самых различных форматов в документ ПМ)
  /// </summary>
  public abstract class OfferRowsLoaderBase
  {
    /// <summary>
    /// Collection of loaded rows
    /// </summary>
    public OfferRowsCollection Rows {get; protected set;}

    /// <summary>
    /// Parent document that created this loader
    /// </summary>
    public IOfferDocument Document { get; private set; }

    public OfferRowsLoaderBase(IOfferDocument doc)
    {
      Document = doc;
      Rows = doc.Rows;
    }

    /// <summary>
    /// Фактически загружает и заполняет строки документа для обработки
    /// </summary>
    /// <param name="collection">Контейнер строк документа</param>
    /// <param name="fileName">Имя (путь) к файлу источника</param>
    /// <param name="leaveSampleDataset">"Ужать" и сохранить исходные данные до загрузки в пример, для последующей возможности настройки сопоставления</param>
    public abstract OfferLoadResult FillRows(OfferRowsCollection collection, string fileName, bool leaveSampleDataset);

    /// <summary>
    /// Загружает данные используя существующие параметры (устанавливаются через другие методы\свойства)
    /// </summary>
    public abstract OfferLoadResult FillDocument();

    /// <summary>
    /// Загружает данные используя существующие параметры (устанавливаются через другие методы\свойства)
    /// </summary>
    /// <param name="fileName">Имя (путь) к файлу источника</param>
    public abstract OfferLoadResult FillDocument(string fileName);

    /// <summary>
    /// Сохраняет настройки документа (мапирование и т.п.)
    /// </summary>
    public abstract void WriteSettings();

    /// <summary>
    /// Возвращает то, что будет выступать как источник данных для обработки на экране мапирования (UI). Лучше всего тут подойдет DataSet...
    /// </summary>
    public abstract System.Data.DataSet GetMappingDataSet();

    private bool _fullPreloaded;
    protected string _lastMappingString;
    /// <summary>
    /// Начальное чтение всех "исходных данных". Для файлов это означает полное чтение. Для БД - частичное соответственно.
    /// </summary>
    public abstract OfferLoadResult FullPreload(string fileName);

    /// <summary>
    /// Обновление документа с использованием его старых "исходных данных"
    /// </summary>
    public abstract OfferLoadResult UpdateFromPreload();

    /// <summary>
    /// Получает признак того, был ли вызван метод полной предзагрузки (<seealso cref="FullPreload"/>). Содержащий код приложения, имеет возможность обрабатывать событие <seealso cref="FullPreloadedChanged"/>
    /// </summary>
    public bool FullPreloaded
    {
      get
      {
        return _fullPreloaded;
      }
    }

    protected void SetFullPreloaded(bool value)
    {
      _fullPreloaded = value;
      if (FullPreloadedChanged != null)
        FullPreloadedChanged(this, new EventArgs());
    }

    public event EventHandler FullPreloadedChanged;
    /// <summary>
    /// Возвращает последнюю сохраненную строку мапирования.
    /// </summary>
    public string GetLastMappingString()
    {
      return _lastMappingString;
    }

    public abstract OfferSourceType GetOfferSourceType();
  }
}
