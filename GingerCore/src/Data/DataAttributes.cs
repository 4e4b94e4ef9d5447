/*
 * Declares two empty marker attributes, for tagging members as a primary key or as not a data
 * field.
 */
namespace GingerCore.Data
{
    public class PrimaryKeyAttribute : System.Attribute { }
   
    public class NotDataFieldAttribute : System.Attribute { }
}
