/*
 * Plain data holder for one startup item: the StartupItemMethod to run, the number of the
 * configuration it belongs to, and a message's text, title, level and picture configuration
 * number. It has no behaviour or validation; every property is a public read-write auto-property,
 * so unset numbers stay 0 and strings stay null.
 */
namespace GingerCore
{
    /// <summary>
    /// Стартовый элемент
    /// </summary>
    public class StartupItem
    {
        /// <summary>
        /// Метод для выполнения
        /// </summary>
        public StartupItemMethod Method
        {
            get;
            set;
        }

        /// <summary>
        /// Номер конфигурации, ассоциированной со стартовым элементом
        /// </summary>
        public int ConfigID
        {
            get;
            set;
        }

        /// <summary>
        /// Текст сообщения
        /// </summary>
        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// Титульный текст
        /// </summary>
        public string Title
        {
            get;
            set;
        }

        /// <summary>
        /// Уровень выводимого сообщения
        /// </summary>
        public MessageLevel Level
        {
            get;
            set;
        }

        /// <summary>
        /// Номер поля конфигурации - кадинки сообщения
        /// </summary>
        public int PictureConfigID
        {
            // Holds a configuration number, not the picture itself.
            get;
            set;
        }
    }
}
