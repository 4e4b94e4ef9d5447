/*
 * Returns the DefineInfo for a row, looked up by its integer index.
 */
using RaltaTec.Models;

namespace RaltaTec
{
    public interface IParfumeDefineItemsList
    {
        DefineInfo GetDefineInfo(int rowIndex);
    }
}
