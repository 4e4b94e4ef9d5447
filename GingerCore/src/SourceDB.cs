/*
 * Holds Server, Port, DataBase, UserID and Pass values as plain settable properties.
 */
namespace GingerCore
{
    public class SourceDB
    {
        public string Server { get; set; }
        public int Port { get; set; }
        public string DataBase { get; set; }
        public string UserID { get; set; }
        public string Pass { get; set; }

        public SourceDB()
        {
        }
    }
}
