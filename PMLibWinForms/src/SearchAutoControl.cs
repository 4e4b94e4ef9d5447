/*
 * Shows an OffersFromNameViewControl under an empty tool strip, as a closeable tab captioned
 * "Автопоиск". The service and the input name are passed straight to the inner control, and
 * subclasses can override the column layout restore and the release steps.
 */
using System.Windows.Forms;
using RaltaTec;

namespace PMLibWinForms
{
    /// <summary>
    /// Автоматический поиск предложений по названию: название разбирается на слова, по выбранным словам подбираются предложения
    /// </summary>
    public class SearchAutoControl : UserControl, GingerCore.IVisualGingerElement
    {
        protected ToolStrip toolStrip1 = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
        protected OffersFromNameViewControl offersFromNameViewControl1 = new OffersFromNameViewControl { Dock = DockStyle.Fill };

        public SearchAutoControl()
        {
            // The fill control is added first so the tool strip docks first and the view control
            // fills the remaining area.
            Controls.Add(offersFromNameViewControl1);
            Controls.Add(toolStrip1);
        }

        /// <summary>
        /// Has no backing field of its own; it always returns whatever service the inner control
        /// currently holds.
        /// </summary>
        public IOfferService Service { get { return offersFromNameViewControl1.Service; } }

        public void SetService(IOfferService service)
        {
            offersFromNameViewControl1.SetService(service);
            // Runs after every service change, once the inner control has the new service.
            RestoreResultColumnsLayout();
        }

        /// <summary>
        /// Восстановление раскладки колонок результата
        /// </summary>
        protected virtual void RestoreResultColumnsLayout()
        {
        }

        public void SetInputName(string name)
        {
            offersFromNameViewControl1.NameProducer.InputName = name;
        }

        public bool Closeable { get { return true; } }

        public string Caption { get { return "Автопоиск"; } }

        public virtual void Release()
        {
        }
    }
}
