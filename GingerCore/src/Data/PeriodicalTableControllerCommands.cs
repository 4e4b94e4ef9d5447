/*
 * Adds a date period to a command-driven table: the selection context carries Begin and End dates
 * for the select command, and the number of days is saved in settings under ConfigID. End is
 * exclusive and set to midnight after the last day, so a period of N days ends tomorrow and begins
 * N days earlier. The journal subclass adds document settings and applies the saved period at load
 * only when data is not loaded on request.
 */
using System;
using System.Linq;
using GingerCore.Data;
using GingerCore.Config;

namespace GingerCore.Data
{
    [ConfigDisplayName("Таблица с командами периодическая")]
    [ConfigDescription("Таблица управляемая командами. В команду выбора передаются параметры периода")]
    public class PeriodicalTableControllerCommands : TableControllerCommands, IPeriodical
    {
        static string SELECT_BEGIN_NAME = "Begin";
        static string SELECT_END_NAME = "End";
        static string PERIOD_NAME = "Period";

        /// <summary>
        /// Default begin and end cover exactly today: from today at midnight up to tomorrow at
        /// midnight.
        /// </summary>
        private DateTime GetDefaultBegin()
        {
            return DateTime.Today;
        }

        private DateTime GetDefaultEnd()
        {
            return DateTime.Today.AddDays(1);
        }

        /// <summary>
        /// A missing key falls back to the default; ValueAsDateTime also receives the default for a
        /// stored value it cannot read as a date.
        /// </summary>
        private DateTime GetBegin()
        {
            if (SelectContext.Contains(SELECT_BEGIN_NAME))
            {
                return ValueUtils.ValueAsDateTime(SelectContext[SELECT_BEGIN_NAME], GetDefaultBegin());
            }
            else return GetDefaultBegin();
        }

        private DateTime GetEnd()
        {
            if (SelectContext.Contains(SELECT_END_NAME))
            {
                return ValueUtils.ValueAsDateTime(SelectContext[SELECT_END_NAME], GetDefaultEnd());
            }
            else return GetDefaultEnd();
        }

        [Configurable, PropertyDescription("Использовать календарь для выбора периода")]
        public bool UseCalendar { get; set; }

        /// <summary>
        /// Whole days between Begin and End, at least 1. For example, begin two days before today
        /// and end tomorrow gives 3; an end not after begin gives 1.
        /// </summary>
        public int GetCurrentPeriod()
        {
            DateTime begin = GetBegin();
            DateTime end= GetEnd();
            if (end <= begin)
            {
                return 1;
            }
            return end.Subtract(begin).Days;
        }

        /// <summary>
        /// Reads the saved period, 3 days if none is saved, and applies it, which also loads data.
        /// </summary>
        protected override void SetSelectContext()
        {
            int period = AppManager.Settings.ReadIntegerProperty(ConfigID, PERIOD_NAME, 3);
            SetPeriod(period);
        }

        /// <summary>
        /// Fills the same keys as SetPeriod but without loading data or saving settings.
        /// </summary>
        protected override void SetDefaultSelectContext()
        {
            int period = AppManager.Settings.ReadIntegerProperty(ConfigID, PERIOD_NAME, 3);
            SelectContext.Add(PERIOD_NAME, period);
            SelectContext.Add(SELECT_END_NAME, GetDefaultEnd());
            DateTime begin = GetDefaultEnd().AddDays(-period);
            SelectContext.Add(SELECT_BEGIN_NAME, begin);
        }

        public DateTime Begin
        {
            get
            {
                return GetBegin();
            }
        }

        public DateTime End
        {
            get
            {
                return GetEnd();
            }
        }

        /// <summary>
        /// Values below 1 are applied as 1. With daysCount 3, End becomes tomorrow and Begin two
        /// days before today, so today and the two days before it are selected; data then reloads
        /// and the resulting day count is saved.
        /// </summary>
        public void SetPeriod(int daysCount)
        {
            if (daysCount < 1)
            {
                SetPeriod(1);
                return;
            }

            SelectContext.Add(SELECT_END_NAME, GetDefaultEnd());
            DateTime begin = GetDefaultEnd().AddDays(-daysCount);
            SelectContext.Add(SELECT_BEGIN_NAME, begin);
            LoadData();
            AppManager.Settings.SaveIntegerProperty(ConfigID, PERIOD_NAME, GetCurrentPeriod());
        }

        /// <summary>
        /// Rejects a begin that is not earlier than end with a warning. Both dates are cut to
        /// midnight and End moves one day past the end date so that day is included; begin and end
        /// on the same day with begin earlier give a one-day period. Unlike SetPeriod(int), this
        /// does not call LoadData.
        /// </summary>
        public void SetPeriod(DateTime begin, DateTime end)
        {
            if (begin >= end)
            {
                AppManager.SendMessage("Дата начала не может быть больше даты конца", GetDisplayName(), MessageLevel.warning, false, false);
                return;
            }
            SelectContext.Add(SELECT_BEGIN_NAME, begin.Date);
            SelectContext.Add(SELECT_END_NAME, end.Date.AddDays(1));
            AppManager.Settings.SaveIntegerProperty(ConfigID, PERIOD_NAME, GetCurrentPeriod());
        }


        #region overrides
        /// <summary>
        /// The view is registered through AddListenCollection before it is returned.
        /// </summary>
        public override IGingerDataObjectsCollection CreateView()
        {
            IGingerDataRowsCollection result = new PeriodicalGingerDataRowsView(this);
            AddListenCollection(result);
            return result;
        }
        #endregion
    }

    [ConfigDisplayName("Таблица - периодический журнал")]
    public class JournalPeriodicalTableControllerCommands : PeriodicalTableControllerCommands, IJournal
    {
        [Configurable, ConfigImportant, PropertyDisplayName("Поле - номер документа")]
        public string FieldDocumentID { get; set; }

        [Configurable, ConfigOptional, PropertyDisplayName("Поле - код типа документа")]
        public string FieldDocumentTypeID { get; set; }

        [Configurable(typeof(ConfigDocument))]
        [PropertyDisplayName("Тип документа")]
        public int DocumentTypeID { get; set; }

        [Configurable, PropertyDisplayName("Разрешить создание"), PropertyDescription("Разрешить создание документа в интерфейсе таблицы")]
        public bool AllowCreateDocument { get; set; }

        [Configurable, PropertyDisplayName("Разрешить удаление"), PropertyDescription("Разрешить удаление документа в интерфейсе таблицы")]
        public bool AllowDeleteDocument { get; set; }

        [Configurable, PropertyDisplayName("Разрешить проведение"), PropertyDescription("Разрешить проведение документа в интерфейсе таблицы")]
        public bool AllowRegisterDocument { get; set; }

        #region overrides
        public override IGingerDataObjectsCollection CreateView()
        {
            IGingerDataRowsCollection result = new JournalPeriodicalDataRowsView(this);
            AddListenCollection(result);
            return result;
        }

        /// <summary>
        /// With the on-request load model the period is not applied here, so no data is loaded at
        /// this point.
        /// </summary>
        protected override void SetSelectContext()
        {
            if(Configuration.LoadModel!= DataLoadModel.onRequest)
            {
                base.SetSelectContext();
            }
        }
        /// <summary>
        /// True when any of insert, update or delete is allowed in the commands set.
        /// </summary>
        private bool getUseCommands()
        {
            if (CommandsSet.AllowInsert == false && CommandsSet.AllowUpdate == false && CommandsSet.AllowDelete == false)
                return false;
            else return true;
        }

        public bool UseCommands {get{ return getUseCommands(); }} 


        #endregion
    }
}
