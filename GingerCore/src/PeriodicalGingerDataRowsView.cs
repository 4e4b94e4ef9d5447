/*
 * Adds period handling to the row view by forwarding the begin, end and current period and both
 * SetPeriod variants to the controller cast to IPeriodical. Only a
 * PeriodicalTableControllerCommands can be passed in, and the base constructor attaches it as the
 * view's controller.
 */
using System;

namespace GingerCore
{
    using GingerCore.Data;

    public class PeriodicalGingerDataRowsView: GingerDataRowsView, IPeriodical
    {
        public PeriodicalGingerDataRowsView(PeriodicalTableControllerCommands controller) : base(controller)
        {

        }

        public DateTime Begin
        {
            get
            {
                return ((IPeriodical)_controller).Begin;
            }
        }

        public DateTime End
        {
            get
            {
                return ((IPeriodical)_controller).End;
            }
        }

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
