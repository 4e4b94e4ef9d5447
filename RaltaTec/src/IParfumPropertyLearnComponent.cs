/*
 * Visual Ginger component that carries a DefineInfo which can be read and set.
 */
using GingerCore;
using RaltaTec.Models;

namespace RaltaTec
{
    public interface IParfumPropertyLearnComponent: IVisualGingerComponent
    {
        DefineInfo DefineInfo { get; set; }
    }
}
