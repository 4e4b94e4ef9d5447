/*
 * Grid control that exposes its base List typed as SelfOfferRowList: the getter returns null when
 * the base list is null or of another type, and the setter stores any value into the base List.
 */
using GingerCore;
using RaltaTec;

namespace PMLibWinForms
{
    public class SelfOfferRowListViewControl : GingerWinForms.ListObjectGridControl
    {
        private SelfOfferRowList GetSelfOfferRowList()
        {
            if (base.List == null)
                return null;
            return base.List as SelfOfferRowList;
        }

        public new SelfOfferRowList List
        {
            get
            {
                return GetSelfOfferRowList();
            }
            set
            {
                base.List = value;
            }
        }
    }
}
