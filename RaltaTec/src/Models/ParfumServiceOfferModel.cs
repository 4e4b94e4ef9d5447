/*
 * Holds the identifying values of one offer row: aromat, product type, pack, volume and detail.
 * The display properties Comment, ProductType and Pack resolve their IDs through the adapters on
 * ParfumService at each read, so they follow whatever adapters the service holds at that moment.
 * GetIdent packs the values into a ParfumServiceLocalIdent.
 */
using GingerCore;

namespace RaltaTec.Models {
    public class ParfumServiceOfferModel {

        private ParfumService _parfumService;

        private string getAromatLocalName() {
            if(AromatID == 0) {
                return "";
            }
            if(_parfumService.LocalAromatAdapter == null) {
                return "";
            }
            return _parfumService.LocalAromatAdapter.GetLocalName(AromatID);
        }

        private string getBrandLocalName() {
            if(AromatID == 0) {
                return "";
            }
            if(_parfumService.LocalAromatAdapter == null) {
                return "";
            }
            if(_parfumService.LocalAromatAdapter.BrandAdapter == null) {
                return "";
            }
            return _parfumService.LocalAromatAdapter.BrandAdapter.GetLocalName(
                _parfumService.LocalAromatAdapter.GetLocalBrandID(AromatID)) ?? string.Empty;
        }

        private string getSexLocalName() {
            if(AromatID == 0) {
                return string.Empty;
            }
            if(_parfumService.LocalAromatAdapter == null) {
                return string.Empty;
            }
            int sexID = _parfumService.LocalAromatAdapter.GetLocalSexID(AromatID);
            if(sexID < 0) {
                return string.Empty;
            }
            if(_parfumService.LocalAromatAdapter.SexAdapter == null) {
                return string.Empty;
            }
            return _parfumService.LocalAromatAdapter.SexAdapter.GetLocalName(sexID) ?? string.Empty;
        }

        /// <summary>
        /// Unlike getDetail, a missing adapter or a null name gives an empty string here, and
        /// getPackLocalName works the same way.
        /// </summary>
        private string getTypeLocalName() {
            if(_parfumService.LocalProductTypeAdapter == null) {
                return string.Empty;
            }
            return _parfumService.LocalProductTypeAdapter.GetLocalName(ProductTypeID) ?? string.Empty;
        }

        private string getPackLocalName() {
            if(_parfumService.LocalPackAdapter == null) {
                return string.Empty;
            }
            return _parfumService.LocalPackAdapter.GetLocalName(PackID) ?? string.Empty;
        }

        /// <summary>
        /// A DetailID of 0 shows nothing. Otherwise, a missing adapter or a null display text falls
        /// back to the number itself; for example, DetailID 17 shows "17".
        /// </summary>
        private string getDetail() {
            if(DetailID == 0) {
                return string.Empty;
            }
            string ret = _parfumService.LocalDetailAdapter?.GetDisplayText(DetailID);
            if(ret == null) {
                ret = DetailID.ToString();
            }
            return ret;
        }


        public IOfferRow OfferRow { get; }

        public int AromatID { get; set; }

        public int ProductTypeID { get; set; }

        public decimal Volume { get; set; }
        public int PackID { get; set; }

        public int DetailID { get; set; }

       

        public string Comment { get { return getDetail(); } }

        public string ProductType { get { return getTypeLocalName(); } }

        public string Pack { get { return getPackLocalName(); } }

        /// <summary>
        /// The IDs start at -1, and Volume and DetailID start at 0; until the setters are used,
        /// GetIdent carries these starting values.
        /// </summary>
        public ParfumServiceOfferModel(IOfferRow offerRow, ParfumService service) {
            this.OfferRow = offerRow;
            this._parfumService = service;
            AromatID = -1;
            ProductTypeID = -1;
            PackID = -1;
            Volume = 0;
            DetailID = 0;
        }

        /// <summary>
        /// Built from the current property values on each call; the arguments are value types, so
        /// later changes to this model do not alter an ident already returned.
        /// </summary>
        public ParfumServiceLocalIdent GetIdent() {
            return new ParfumServiceLocalIdent(AromatID, ProductTypeID, PackID, Volume, DetailID);
        }


    }
}
