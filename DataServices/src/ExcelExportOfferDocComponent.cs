/*
 * Price-list export bound to a document: it works like the base export, except that command
 * parameters come from the document's values.
 */
using GingerCore;
using GingerCore.Config;

namespace DataServices
{
    [ConfigDescription("Выгрузка из БД прайс - листа по документу")]
    public class ExcelExportOfferDocComponent : ExcelExportOfferComponent, GingerCore.IGingerDocumentExecutableComponent
    {
        /// <summary>
        /// Reads Document, so SetDocument must be called before Execute whenever the select command
        /// has parameters.
        /// </summary>
        protected override GingerCore.GingerContext GetParametersContext(GingerCore.Config.ConfigCommand cmdSel)
        {
            return Document.ValuesController.GetContext();
        }

        /// <summary>
        /// признак блокировки при регистрации
        /// </summary>
        [Configurable]
        [PropertyDefaultValue(false)]
        public bool LockOnRegistered { get; set; }

        #region Public members

        public IGingerDocument Document { get; private set; }

        #endregion

        public void SetDocument(IGingerDocument value)
        {
            Document = value;
        }
    }
}
