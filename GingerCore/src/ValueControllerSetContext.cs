/*
 * Exposes a ValueControllerSet as an IGingerValuesContext, reading each field's current Value by
 * name; the set uses it to compute virtual fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerCore
{
    public class ValueControllerSetContext : IGingerValuesContext
    {
        private ValueControllerSet _valuesController;

        /// <summary>
        /// Lists distinct field names, compared case-sensitively, and skips controllers without a
        /// field.
        /// </summary>
        private string[] GetKeys()
        {
            List<string> keys = new List<string>(_valuesController.Count);

            foreach (ValueController vc in _valuesController)
            {
                if (vc.Field != null && !keys.Contains(vc.Field.FieldName))
                    keys.Add(vc.Field.FieldName);
            }

            return keys.ToArray();
        }

        public ValueControllerSetContext(ValueControllerSet vcset)
        {
            _valuesController = vcset;
        }

        /// <summary>
        /// The set's indexer returns null for an unknown name, so callers check Contains first.
        /// </summary>
        public object this[string key] => _valuesController[key].Value;

        public string[] Keys => GetKeys();

        public bool IsEmpty => _valuesController.Count == 0;

        public bool Contains(string dataPropertyName)
        {
            return _valuesController.Contains(dataPropertyName);
        }
    }
}
