/*
 * Pairs a data field with the ADO.NET direction it is bound with; the direction is set at
 * construction and can be changed later.
 */
using System.Data;
namespace GingerCore.Data
{
    public class DBParameterHandler : IDBParameterHandler, IParameterHandler
    {
        private DataField _field;

        public DataField Field { get { return _field; } }

        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public DBParameterHandler(DataField field, ParameterDirection direction)
        { _field = field; Direction = direction; }
    }
}
