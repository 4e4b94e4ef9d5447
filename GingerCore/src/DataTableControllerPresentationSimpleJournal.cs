using GingerCore.Config;

namespace GingerCore
{
    /// <summary>
    /// Простой журнал
    /// </summary>
    [ConfigDisplayName("Представление - простой журнал")]
    [ConfigDescription("Представление данных таблицы контроллера как простой журнал документов")]
    public class DataTableControllerPresentationSimpleJournal : DataTableControllerPresentation, IJournal
    {
        /// <summary>
        /// Поле с ID документа
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле - номер документа")]
        public string FieldDocumentID { get; set; }

        /// <summary>
        /// Поле с ID типа документа
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле - тип документа")]
        [PropertyDescription("Для журналов с разными типами документов")]
        [ConfigOptional]
        public string FieldDocumentTypeID { get; set; }

        /// <summary>
        /// ID Типа документа
        /// </summary>
        [Configurable(typeof(ConfigDocument))]
        [PropertyDisplayName("Тип документа")]
        [ConfigDisposable(0)]
        public int DocumentTypeID { get; set; }

        /// <summary>
        /// Разрешить создание документов
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Разрешить создание")]
        public bool AllowCreateDocument { get; set; }

        /// <summary>
        /// Разрешить удаление (аннулирование)
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Разрешить удаление")]
        public bool AllowDeleteDocument { get; set; }

        /// <summary>
        /// Разрешить проведение документов
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Разрешить проведение")]
        public bool AllowRegisterDocument { get; set; }
    }
}
