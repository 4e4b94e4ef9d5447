/*
 * Searches offers by words: an input-word control feeds an OfferQueryProducer, and the result grid
 * shows the rows returned by the producer's service. Each Changed event from the producer re-runs
 * the query, unless the input control reports that it is ignoring query changes. Grid events
 * re-query directly, append exception words, or edit result limits and then re-query.
 * SetQueryProducer has to be called before any of these events fire, because every handler reads
 * _queryProducer without a null check.
 */
using GingerCore;
using System;
using System.Windows.Forms;
using RaltaTec;

namespace PMLibWinForms
{
    /// <summary>
    /// Поиск предложений по словам и синонимам: строка слов запроса сверху, результат в таблице.
    /// Каждое изменение запроса (OfferQueryProducer.Changed) перевыполняет поиск
    /// </summary>
    public class SearchControl2 : UserControl, IVisualGingerElement
    {
        /// <summary>
        /// Subscribed to in SetQueryProducer and unsubscribed when it is replaced and in Release,
        /// so only the current producer can trigger searches.
        /// </summary>
        private OfferQueryProducer _queryProducer;
        private InputWordInfoSetControl inputWordInfoSetControl1 = new InputWordInfoSetControl { Dock = DockStyle.Top, Height = 34 };
        protected OfferSearchResultGridControl offerSearchResultGridControl1 = new OfferSearchResultGridControl { Dock = DockStyle.Fill };
        /// <summary>
        /// Hidden by default; a subclass can make it visible and override EditProperties, which
        /// runs when it is clicked.
        /// </summary>
        protected Label lblSettings = new Label { Text = "Настройки...", Dock = DockStyle.Bottom, Height = 18, Visible = false, ForeColor = System.Drawing.Color.Blue, Cursor = Cursors.Hand };

        public SearchControl2()
        {
            Controls.Add(offerSearchResultGridControl1);
            Controls.Add(inputWordInfoSetControl1);
            Controls.Add(lblSettings);
            lblSettings.Click += (s, e) => EditProperties();
            offerSearchResultGridControl1.NeedRequery += (s, e) => ExecuteQuery();
            offerSearchResultGridControl1.AddExceptions += OfferSearchResultGridControl1_AddExceptions;
            offerSearchResultGridControl1.EditLimitResults += (s, e) =>
            {
                // Re-queries after the limits are edited so the grid reflects the new limit right
                // away.
                _queryProducer.Service.EditLimitResults();
                ExecuteQuery();
            };
        }

        private void OfferSearchResultGridControl1_AddExceptions(object sender, StringArrayEventArgs e)
        {
            // Every lexem from the event is appended with the flag true, and the producer is
            // executed once after all of them are added, not once per lexem.
            foreach (string lexem in e.Value)
                inputWordInfoSetControl1.AppendQueryLexem(lexem, true);
            _queryProducer.Execute();
        }

        public void SetQueryProducer(OfferQueryProducer producer)
        {
            // Detaching from the old producer stops it from still triggering searches on this
            // control after it has been replaced.
            if (_queryProducer != null)
                _queryProducer.Changed -= QueryProducer_Changed;
            _queryProducer = producer;
            offerSearchResultGridControl1.SetService(producer.Service);
            inputWordInfoSetControl1.SetQueryProducer(producer);
            // Subscribing last means the grid and input control already hold the new producer when
            // its first change arrives.
            _queryProducer.Changed += QueryProducer_Changed;
        }

        private void QueryProducer_Changed(object sender, EventArgs e)
        {
            // While the input control sets this flag, producer changes are not turned into
            // queries.
            if (!inputWordInfoSetControl1.IgnoreQueryChangeEvent)
                ExecuteQuery();
        }

        /// <summary>
        /// Строки предложений со всеми выбранными словами запроса без слов-исключений
        /// </summary>
        private void ExecuteQuery()
        {
            bool limited;
            // The service reports through limited whether the result was cut short, and that flag
            // is passed to the grid with the list.
            var list = _queryProducer.Service.SelectOffersRows(_queryProducer.GetSelectLexems(), _queryProducer.GetExceptLexems(), out limited);
            offerSearchResultGridControl1.SetResultList(list, limited);
        }

        /// <summary>
        /// Настройка пользовательских свойств поиска
        /// </summary>
        protected virtual void EditProperties()
        {
        }

        public bool Closeable { get { return true; } }

        public string Caption { get { return "Поиск названий"; } }

        public void Release()
        {
            // Safe to call even if no producer was ever set; it only detaches the handler.
            if (_queryProducer != null)
                _queryProducer.Changed -= QueryProducer_Changed;
        }
    }
}
