/*
 * Holds one lower-cased word with flags whose setters keep them consistent: Ignored and IsKey
 * never both hold, and a required lexem is also a key.
 */
using System;

namespace RaltaTec.ZenlaToCore
{
    public class Lexem
    {
        private string _value;
        private bool _isBase;
        private bool _ignored;
        private bool _isKey;
        private bool _requied;

        /// <summary>
        /// Null becomes an empty string. Other values are lowered with the current culture, so
        /// "Steel" is stored as "steel".
        /// </summary>
        private void setValue(string value)
        {
            if (value == null)
            {
                _value = string.Empty;
                return;
            }
            _value = value.ToLower();
        }

        private void setIgnored(bool value)
        {
            _ignored = value;
            if (_ignored)
            {
                _isKey = false;
            }
        }

        private void setIsKey(bool value)
        {
            _isKey = value;
            if (_isKey)
            {
                _ignored = false;
            }
        }

        /// <summary>
        /// Setting Requied to true sets IsKey, which also clears Ignored. Setting Ignored later
        /// clears IsKey but leaves Requied true, and setting Requied to false changes no other
        /// flag.
        /// </summary>
        private void setRequied(bool value)
        {
            _requied = value;
            if (_requied)
            {
                this.IsKey = true;
            }
        }

        public Lexem(string value)
        {
            setValue(value);
        }

        public string Value
        {
            get { return _value; }
        }

        public bool IsBase
        {
            get { return _isBase; }
            set { _isBase = value; }
        }

        public bool Ignored
        {
            get { return _ignored; }
            set { setIgnored(value); }
        }

        public bool IsKey
        {
            get { return _isKey; }
            set { setIsKey(value); }
        }

        public bool Requied
        {
            get { return _requied; }
            set { setRequied(value); }
        }

        public override string ToString()
        {
            return _value;
        }
    }
}
