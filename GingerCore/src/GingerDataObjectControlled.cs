/*
 * A row created by a list controller that reads its field set live from that controller; Values is
 * sized once from the field count at construction, so it stays aligned only while the controller
 * keeps that field set.
 */
using System.Runtime;
using GingerCore.Config;

namespace GingerCore
{
    public class GingerDataObjectControlled : GingerDataObjectBase
    {
        private IDataListController _controller;

        private DataFieldSet GetDataFields()
        {
            return _controller.DataFields;
        }

        public override DataFieldSet DataFields
        {
            get { return GetDataFields(); }
        }

        public GingerDataObjectControlled(IDataListController controller) : base()
        {
            _controller = controller;
            Values = new object[_controller.DataFields.Count];
        }
    }
}
