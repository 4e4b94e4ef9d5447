/*
 * Contract that maps an input price to an output price, with a MinPrice, a settable rounder and
 * string serialization; generators are also equatable and comparable.
 */
using GingerCore;
using System;

namespace RaltaTec
{
    public interface IOutputPriceGenerator : IEquatable<IOutputPriceGenerator>, IComparable<IOutputPriceGenerator>
    {
        decimal MinPrice
        {
            get;
        }

        decimal GetOutputPrice(decimal inputPrice);

        string GetSerializeString();

        void SetSerializeString(string value);

        IOutputPriceRounder Rounder { get; set; }
    }

}
