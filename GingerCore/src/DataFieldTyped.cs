/*
 * Adds two abstract conversions to T, one from an object and one from a string.
 */
namespace GingerCore {
    public abstract class DataFieldTyped<T> : DataField {

        public abstract T GetNativeValue(object value);

        public abstract T ParseToNativeValue(string value);


    }
}
