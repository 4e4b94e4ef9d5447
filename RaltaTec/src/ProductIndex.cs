/*
 * Specializes GingerIndex for DataRow items and adds no members.
 */
using GingerCore;
using System.Data;

namespace RaltaTec
{
    public class ProductIndex : GingerIndex<DataRow>
    {
    }
}
