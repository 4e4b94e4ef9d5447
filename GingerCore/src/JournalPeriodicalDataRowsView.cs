/*
 * Exposes journal settings and a date period for a row view. Every member casts _controller to
 * IJournal or IPeriodical and forwards to it, so values always reflect the controller's current
 * state. A controller lacking either interface fails with InvalidCastException when that member is
 * first used. The constructor takes a JournalPeriodicalTableControllerCommands and passes it to
 * the GingerDataRowsView base.
 */
using GingerCore.Data;
using System;

namespace GingerCore
{
    public class JournalPeriodicalDataRowsView : GingerDataRowsView, IJournal, IPeriodical
    {
        public string FieldDocumentID
        {
            get { return ((IJournal)_controller).FieldDocumentID; }
        }

        public string FieldDocumentTypeID
        {
            get { return ((IJournal)_controller).FieldDocumentTypeID; }
        }

        public int DocumentTypeID
        {
            get { return ((IJournal)_controller).DocumentTypeID; }
        }

        public bool AllowCreateDocument
        {
            get { return ((IJournal)_controller).AllowCreateDocument; }
        }

        public bool AllowDeleteDocument
        {
            get { return ((IJournal)_controller).AllowDeleteDocument; }
        }

        public bool AllowRegisterDocument
        {
            get { return ((IJournal)_controller).AllowRegisterDocument; }
        }

        public bool UseCommands
        {
            get { return ((IJournal)_controller).UseCommands; }
        }

        public DateTime Begin
        {
            get { return ((IPeriodical)_controller).Begin; }
        }

        public DateTime End
        {
            get { return ((IPeriodical)_controller).End; }
        }

        public JournalPeriodicalDataRowsView(JournalPeriodicalTableControllerCommands controller) : base(controller)
        {
        }

        /// <summary>
        /// The controller applies the period change; Begin and End read it back from the
        /// controller, and the view keeps no copy.
        /// </summary>
        public void SetPeriod(int daysCount)
        {
            ((IPeriodical)_controller).SetPeriod(daysCount);
        }

        public void SetPeriod(DateTime begin, DateTime end)
        {
            ((IPeriodical)_controller).SetPeriod(begin, end);
        }

        public int GetCurrentPeriod()
        {
            return ((IPeriodical)_controller).GetCurrentPeriod();
        }
    }
}
