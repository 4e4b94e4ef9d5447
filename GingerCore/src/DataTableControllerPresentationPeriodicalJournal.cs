/*
 * Shows a controller table as a journal over a date window from Begin to End. The window and its
 * length in days are published to the controller's select context under three configurable context
 * names. Changing the period rewrites that context and reloads data only when the controller has
 * already loaded, so setting a period before the first load just prepares the context. If the
 * controller is not loaded yet, it is created with the period context. A context is reported as
 * required only when the select command has a parameter other than the three period names.
 */
using GingerCore.Config;
using System;
using System.Linq;

namespace GingerCore
{
    [ConfigDisplayName("Представление - периодический журнал")]
    [ConfigDescription("Представление данных таблицы контроллера как периодический журнал документов")]
    public class DataTableControllerPresentationPeriodicalJournal : DataTableControllerPresentationSimpleJournal, IPeriodical
    {
        #region Properties

        [Configurable]
        [PropertyDefaultValue("Begin")]
        public string ContextNameForBegin { get; set; }

        [Configurable]
        [PropertyDefaultValue("End")]
        public string ContextNameForEnd {get; set;}

        [Configurable]
        [PropertyDefaultValue("Period")]
        public string ContextNameForPeriod { get; set; }

        [Configurable]
        [PropertyDescription("Использовать календарь для выбора периода")]
        public bool UseCalendar {get; set;}

        /// <summary>
        /// Начало периода
        /// </summary>
        public DateTime Begin { get; private set; } = DateTime.Today;

        /// <summary>
        /// Конец периода
        /// </summary>
        public DateTime End { get; private set; } = DateTime.Today.AddDays(1);

        #endregion Properties

        #region Methods

        private DateTime GetDefaultBegin()
        {
            return DateTime.Today;
        }

        private DateTime GetDefaultEnd()
        {
            return DateTime.Today.AddDays(1);
        }

        /// <summary>
        /// A new context is built on each call, so it always reflects the current Begin, End and
        /// period.
        /// </summary>
        private GingerContext getPeriodContext()
        {
            GingerContext context = new GingerContext();
            context.Add(ContextNameForBegin, Begin);
            context.Add(ContextNameForEnd, End);
            context.Add(ContextNameForPeriod, GetCurrentPeriod());

            return context;
        }

        private void resetControllerSelectContext()
        {
            // Merges the period values into the controller's existing select context instead of
            // replacing it, so other parameters stay in place.
            TableController.SelectContext.Join(getPeriodContext(), true);
        }

        public int GetCurrentPeriod()
        {
            // An empty or inverted window counts as one day. Otherwise whole days are counted and
            // partial days are dropped: Today to Today+1 gives 1, and a 36-hour window also gives
            // 1.
            if (End <= Begin)
            {
                return 1;
            }

            TimeSpan dif = End.Subtract(Begin);
            return dif.Days;
        }

        /// <summary>
        /// Задать период. Конец - начало следующего дня, начало - смещение на daysCount дней назад
        /// </summary>
        /// <param name="daysCount">Сколько дней за пределами текущего</param>
        public void SetPeriod(int daysCount)
        {
            // Non-positive counts become 1. Example: on the 10th, daysCount 3 gives Begin the 7th,
            // End the 11th, period 4; daysCount 0 gives the 9th to the 11th, period 2.
            if (daysCount <= 0)
            {
                daysCount = 1;
            }
            End = DateTime.Today.AddDays(1);
            Begin = DateTime.Today.AddDays(daysCount * -1);
            
            SetPeriod(Begin, End);
        }

        /// <summary>
        /// Задать начало и конец интервала
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        public void SetPeriod(DateTime begin, DateTime end)
        {
            Begin = begin;
            End = end;

            resetControllerSelectContext();
            // Setting a period before the first load only updates the context; the later load
            // picks it up.
            if (base.TableController.DataLoaded)
            {
                base.TableController.LoadData();
            }
        }

        /// <summary>
        /// Получить объект табличных данных
        /// </summary>
        /// <returns></returns>
        protected override IDataTableController GetDataTableController()
        {
            // An already loaded controller is taken through the base path; otherwise it is created
            // with the current period context for its first load.
            if (AppManager.IsDataTableControllerLoaded(base.Configuration.ConfigDataControllerID))
            {
                return base.GetDataTableController();
            }
            return AppManager.GetDataController(base.Configuration.ConfigDataControllerID, getPeriodContext(), (IDataControllerListener)null, false) as IDataTableController;
        }

        protected override bool GetContextRequied()
        {
            // A select command without parameters needs no context. Names are compared
            // case-insensitively under the current culture.
            GingerCore.Config.ConfigParametersList parameters = TableController.CommandsSet.SelectCommand.GetConfigParametersList();
            if (parameters.Count == 0)
            {
                return false;
            }
            foreach (ConfigParameter p in parameters)
            {
                if (!p.ContextName.Equals(ContextNameForBegin, StringComparison.CurrentCultureIgnoreCase) &&
                    !p.ContextName.Equals(ContextNameForEnd, StringComparison.CurrentCultureIgnoreCase) &&
                    !p.ContextName.Equals(ContextNameForPeriod, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }
            return false;
        }
        #endregion Methods
    } 
}
