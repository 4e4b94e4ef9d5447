/*
 * Represents the offer document: it finds its offer row list among the child controllers and
 * supplies the price conversions that offer rows use. SetAppManager only checks that a child
 * ConfigDataListController with ID OfferRowsDataListConfigID is configured. The list itself is
 * picked up after loading in LoadDataAfter, so Rows is null before then.
 */
using GingerCore.Config;
using System;

namespace GingerCore.ZenlaTo
{
    public class GingerOfferDocument : DocumentController, IGingerOfferDocument
    {
        bool _priceMultiply;
        int _markupRuleID;

        PriceMarkupService _markupService;
        public GingerOfferDocument() : base()
        {

        }

        /// <summary>
        /// Exchange rate, 1 by default, so prices pass through unchanged until it is set.
        /// </summary>
        decimal _exRate = 1M;

        [Configurable(typeof(ConfigDataListController))]
        public int OfferRowsDataListConfigID
        {
            get;
            set;
        }

        GingerOfferDataList _rowsList;
        public IGingerOfferRowsCollection Rows
        {
            get
            {
                return _rowsList;
            }
        }
        
        /// <summary>
        /// Multiplies or divides by the rate: with a rate of 1.5, 150 becomes 225 when
        /// _priceMultiply is true and 100 otherwise.
        /// </summary>
        public decimal GetComparingPrice(decimal originalPrice)
        {
            if (_priceMultiply)
            {
                return originalPrice * _exRate;
            }
            else
            {
                return originalPrice / _exRate;
            }
        }

        /// <summary>
        /// Returns 0 when no markup service is set; otherwise applies markup rule _markupRuleID to
        /// the given price.
        /// </summary>
        public decimal GetSalePrice(decimal originalPrice)
        {
            if (_markupService == null)
            {
                return 0M;
            }
            return this._markupService.GetPrice(_markupRuleID, originalPrice, false);
        }


        public override bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            if (!base.SetAppManager(value, config))
            {
                return false;
            }
            bool findChild = false;
            foreach (ConfigItem item in GetConfigChildControllers())
            {
                // The type must match exactly; subclasses of ConfigDataListController are not
                // counted.
                if (item.GetType().Equals(typeof(ConfigDataListController)))
                {
                    if (item.ID.Equals(this.OfferRowsDataListConfigID))
                    {
                        findChild = true;
                        break;
                    }
                }
            }
            if (!findChild)
            {
                AppManager.SendConfigurationError("Не определен контроллер списка предложений", GetDisplayName());
                return false;
            }
            return true;
        }

        protected override void LoadDataAfter()
        {
            base.LoadDataAfter();
            foreach(IChildDataController child in _childDataControllers)
            {
                if (child.ConfigID == this.OfferRowsDataListConfigID)
                {
                    // Rows stays null if the matching child is not a GingerOfferDataList.
                    _rowsList = child as GingerOfferDataList;
                    return;
                }
            }
        }

        
    }
}
