/*
 * Supplies the library's images and UI strings as static read-only properties. Every image is a
 * new blank square bitmap made by Blank, not a loaded picture, and the single icon is made from
 * one of those bitmaps. Each property is an auto-property with an initializer, so its value is
 * created once when the type is initialized and every caller gets that same object. The strings
 * are fixed Russian captions and messages, some of which are format strings that callers fill with
 * string.Format.
 */
using System.Drawing;

namespace PMLibWinForms.Properties
{
    /// <summary>
    /// Картинки (пустые заготовки) и строки библиотеки
    /// </summary>
    public class Resources
    {
        /// <summary>
        /// Makes a new size-by-size bitmap: called with no argument it gives 16x16, and Blank(32)
        /// gives 32x32. Each call creates a separate Bitmap object.
        /// </summary>
        private static Bitmap Blank(int size = 16)
        {
            return new Bitmap(size, size);
        }

        /// <summary>
        /// Static initializers run together when the type is initialized, so the first use of any
        /// member here creates every bitmap in the class, not only the one asked for. Because
        /// callers share the same instance, disposing or drawing on one of these bitmaps affects
        /// every other place that uses it.
        /// </summary>
        public static Bitmap Collapse_16 { get; } = Blank();
        public static Bitmap Expand_16 { get; } = Blank();
        public static Bitmap add { get; } = Blank();
        public static Bitmap add2 { get; } = Blank();
        public static Bitmap add_16 { get; } = Blank();
        public static Bitmap arrow_down_green { get; } = Blank();
        public static Bitmap bell_16 { get; } = Blank();
        public static Bitmap bell_error_16 { get; } = Blank();
        public static Bitmap bell_go_16 { get; } = Blank();
        public static Bitmap bell_link_16 { get; } = Blank();
        public static Bitmap brush1 { get; } = Blank();
        public static Bitmap calculator { get; } = Blank();
        public static Bitmap check { get; } = Blank();
        public static Bitmap check2 { get; } = Blank();
        public static Bitmap clipboard { get; } = Blank();
        public static Bitmap copy { get; } = Blank();
        public static Bitmap delete { get; } = Blank();
        public static Bitmap delete2 { get; } = Blank();
        public static Bitmap disk_blue { get; } = Blank();
        public static Bitmap disks { get; } = Blank();
        public static Bitmap document { get; } = Blank();
        public static Bitmap document_add { get; } = Blank();
        public static Bitmap document_check { get; } = Blank();
        public static Bitmap document_error { get; } = Blank();
        public static Bitmap document_gear { get; } = Blank();
        public static Bitmap document_new { get; } = Blank();
        public static Bitmap document_out { get; } = Blank();
        public static Bitmap document_plain { get; } = Blank();
        public static Bitmap document_text { get; } = Blank();
        public static Bitmap down_alt { get; } = Blank();
        public static Bitmap earth_network { get; } = Blank();
        public static Bitmap element { get; } = Blank();
        public static Bitmap element_new { get; } = Blank();
        public static Bitmap element_ok { get; } = Blank();
        public static Bitmap element_stop { get; } = Blank();
        public static Bitmap elements2 { get; } = Blank();
        public static Bitmap elements_selection { get; } = Blank();
        public static Bitmap environment { get; } = Blank();
        public static Bitmap error { get; } = Blank();
        public static Bitmap excel_16 { get; } = Blank();
        public static Bitmap exclamation { get; } = Blank();
        public static Bitmap export2 { get; } = Blank();
        public static Bitmap find_text { get; } = Blank();
        public static Bitmap folder_add { get; } = Blank();
        public static Bitmap font_subscript { get; } = Blank();
        public static Bitmap fra_16 { get; } = Blank();
        /// <summary>
        /// The only image built at 32 pixels, which matches the size in its name; every other image
        /// uses the 16-pixel default.
        /// </summary>
        public static Bitmap fragrantica_32 { get; } = Blank(32);
        public static Bitmap funnel { get; } = Blank();
        public static Bitmap funnel_new { get; } = Blank();
        public static Bitmap gear { get; } = Blank();
        public static Bitmap gear_add { get; } = Blank();
        public static Bitmap gear_preferences { get; } = Blank();
        public static Bitmap gear_refresh { get; } = Blank();
        public static Bitmap index_add { get; } = Blank();
        public static Bitmap index_up { get; } = Blank();
        public static Bitmap lightbulb { get; } = Blank();
        public static Bitmap lightbulb_on { get; } = Blank();
        public static Bitmap lightning_16 { get; } = Blank();
        public static Bitmap mail_edit { get; } = Blank();
        public static Bitmap mail_out { get; } = Blank();
        public static Bitmap mail_server { get; } = Blank();
        public static Bitmap mail_view { get; } = Blank();
        public static Bitmap media_play_green { get; } = Blank();
        public static Bitmap minus_16 { get; } = Blank();
        public static Bitmap nav_up_green { get; } = Blank();
        public static Bitmap nav_up_red { get; } = Blank();
        public static Bitmap preferences { get; } = Blank();
        /// <summary>
        /// Used by the price markup editor's refresh button, as disk_blue is for its save button.
        /// </summary>
        public static Bitmap refresh { get; } = Blank();
        public static Bitmap row_delete { get; } = Blank();
        public static Bitmap scroll { get; } = Blank();
        public static Bitmap shield { get; } = Blank();
        public static Bitmap shield_delete { get; } = Blank();
        public static Bitmap shield_go { get; } = Blank();
        public static Bitmap shoppingcart { get; } = Blank();
        public static Bitmap spellcheck_16 { get; } = Blank();
        public static Bitmap star_blue { get; } = Blank();
        public static Bitmap star_green { get; } = Blank();
        public static Bitmap star_grey { get; } = Blank();
        public static Bitmap star_red { get; } = Blank();
        public static Bitmap star_yellow { get; } = Blank();
        public static Bitmap table_sql_run { get; } = Blank();
        public static Bitmap view { get; } = Blank();
        public static Bitmap warning { get; } = Blank();

        /// <summary>
        /// Icon.FromHandle wraps the handle returned by GetHicon, and an icon made this way does
        /// not own that handle, so disposing the Icon does not free it. The bitmap from Blank() is
        /// used only to produce the handle and is not kept.
        /// </summary>
        public static Icon bottle { get; } = Icon.FromHandle(Blank().GetHicon());

        /// <summary>
        /// The strings below are the text shown to users as captions, column headers and prompts.
        /// Callers display them exactly as written, so changing one changes what users see
        /// everywhere it is used.
        /// </summary>
        public static string strAttachmentForDownload { get; } = "Вложение для загрузки";
        public static string strBarCode { get; } = "Штрих-код";
        public static string strCheckAndUpdate { get; } = "Проверка и обновление прайс-листов";
        public static string strCheckMailForUpdates { get; } = "Проверка почты на обновления";
        public static string strComment { get; } = "Комментарий";
        /// <summary>
        /// Used as a caption together with a confirmation question such as
        /// strConfirmToClearRowsSelection.
        /// </summary>
        public static string strConfirmRequied { get; } = "Требуется подтверждение";
        public static string strConfirmToClearRowsSelection { get; } = "Очистить выборку предложений?";
        public static string strContextListening { get; } = "Отслеживать контекст";
        public static string strDelete { get; } = "Удалить";
        public static string strFileSelect { get; } = "Выбор файла";
        /// <summary>
        /// Prompt shown when a mail has more than one attachment and the user must pick the file to
        /// load.
        /// </summary>
        public static string strFileSelectFroMailDescription { get; } = "Письмо содержит несколько вложений. Выберите файл для загрузки";
        public static string strMailAccountReciever { get; } = "Учетная запись получателя";
        public static string strMailDate { get; } = "Дата письма";
        public static string strMailSender { get; } = "Отправитель";
        public static string strMails { get; } = "Письма";
        /// <summary>
        /// Prompt shown when a source file contains several tables and the user marks the ones to
        /// load.
        /// </summary>
        public static string strManySourceExcelDescription { get; } = "Файл содержит несколько таблиц. Отметьте таблицы для загрузки";
        public static string strNativeID { get; } = "Код поставщика";
        public static string strNativeName { get; } = "Наименование поставщика";
        public static string strNativePrice { get; } = "Цена поставщика";
        /// <summary>
        /// Message saying the price list has no markup, so it cannot be loaded automatically.
        /// </summary>
        public static string strNoMarkupExists { get; } = "Не задана разметка прайс-листа. Автоматическая загрузка невозможна";
        public static string strNotReadyForUpdate { get; } = "Прайс-лист не готов к обновлению";
        public static string strOfferDate { get; } = "Дата прайс-листа";
        public static string strOfferPrice { get; } = "Цена";
        public static string strOffersList { get; } = "Прайс-листы";
        public static string strOpen { get; } = "Открыть";
        public static string strOrder { get; } = "Заказ";
        public static string strPartner { get; } = "Партнер";
        /// <summary>
        /// Format string with three placeholders: string.Format(strProgressStatus, "Step", 5, 20)
        /// gives "Step: 5 из 20", meaning 5 of 20.
        /// </summary>
        public static string strProgressStatus { get; } = "{0}: {1} из {2}";
        /// <summary>
        /// One placeholder for the count: string.Format(strSearchResultTotal, 12) gives "Найдено:
        /// 12".
        /// </summary>
        public static string strSearchResultTotal { get; } = "Найдено: {0}";
        public static string strSelectSource { get; } = "Выбор источника";
        public static string strSelectedOfferRows { get; } = "Выбранные предложения";
        public static string strSubject { get; } = "Тема";
        /// <summary>
        /// One placeholder for the total: string.Format(strTotalFormat, 3) gives "Итого: 3".
        /// </summary>
        public static string strTotalFormat { get; } = "Итого: {0}";
        public static string strUpdate { get; } = "Обновить";
    }
}
