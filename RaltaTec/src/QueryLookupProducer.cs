using GingerCore;
using System;
using System.Collections.Generic;

namespace RaltaTec
{
    /// <summary>
    /// This class allows to work with full text search query by user.
    /// After parsing user's query, the result is a list of OfferRow which is
    /// satisfied to the query built by user
    /// </summary>
    public class QueryLookupProducer
    {
        private readonly List<string> _inputLexemsList = new List<string>();
        /// <summary>
        /// Indexed results by lexems
        /// </summary>
        private readonly Dictionary<string, List<IOfferRow>> _resultList = new Dictionary<string, List<IOfferRow>>(StringComparer.CurrentCultureIgnoreCase);
        private List<OfferRowDataField> _fieldTemplatesList = new List<OfferRowDataField>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="srv">Service which will be used for calling all methods</param>
        public QueryLookupProducer(IOfferService srv)
        {
            Service = srv;
            _fieldTemplatesList.AddRange(Service.ProduceOfferRowFields());
        }

        /// <summary>
        /// Produce all searchable fields ID
        /// </summary>
        /// <returns></returns>
        private int[] GetAllSearchableFieldsID()
        {
            List<int> lstSearchables = new List<int>();
            for (int i = 0; i < _fieldTemplatesList.Count; i++)
            {
                if (_fieldTemplatesList[i].IndexType != SearchIndexFieldType.none)
                {
                    lstSearchables.Add(_fieldTemplatesList[i].InternalMappingID);
                }
            }
            return lstSearchables.ToArray();
        }

        /// <summary>
        /// Add first term
        /// </summary>
        /// <param name="value"></param>
        private void AddInitial(string value)
        {
            _inputLexemsList.Clear();
            _resultList.Clear();
            _resultList.Add(value, Service.SelectWith(value));
            _inputLexemsList.Add(value);
        }

        /// <summary>
        /// Add next lookup term
        /// </summary>
        /// <param name="value">Additional term to the core</param>
        private void AddLookup(string value)
        {
            int[] lstFields = GetAllSearchableFieldsID();
            List<IOfferRow> lastResult = GetLastResult();
            List<IOfferRow> lst = new List<IOfferRow>();
            for (int i = 0; i < lastResult.Count; i++)
            {
                foreach (OfferRowDataField fld in _fieldTemplatesList)
                {
                    if (fld.IndexType != SearchIndexFieldType.none)
                    {
                        string fldValue = lastResult[i].GetStringValue(fld.InternalMappingID);
                        if (!string.IsNullOrEmpty(fldValue) &&
                            fldValue.Contains(value, StringComparison.CurrentCultureIgnoreCase))
                        {
                            lst.Add(lastResult[i]);
                            break;
                        }
                    }
                }
            }
            _resultList.Add(value, lst);
            _inputLexemsList.Add(value);
        }

        /// <summary>
        /// Get last offer rows
        /// </summary>
        /// <returns></returns>
        public List<IOfferRow> GetLastResult()
        {
            if (_inputLexemsList.Count == 0)
            {
                return new List<IOfferRow>();
            }
            return _resultList[_inputLexemsList[_inputLexemsList.Count - 1]];
        }

        /// <summary>
        /// Indicate that value has beginning which already presents in the core collection
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool KeyExists(string value)
        {
            if (_resultList.ContainsKey(value))
            {
                return true;
            }
            foreach (string key in _resultList.Keys)
            {
                if (value.StartsWith(key, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Add query condition
        /// </summary>
        /// <param name="template">Conditional value added to condition</param>
        /// <returns>TRUE = if condition was successfully added (was doing search and get result). FALSE = if condition has already existed</returns>
        public bool AddCondition(string template)
        {
            if (KeyExists(template))
            {
                ConditionExists?.Invoke(this, new StringEventArgs(template));
                return false;
            }
            SearchBegin?.Invoke(this, new EventArgs());
            if (_resultList.Count == 0)
            {
                AddInitial(template);
            }
            else
            {
                AddLookup(template);
            }
            SearchEnd?.Invoke(this, new EventArgs());
            ConditionChanged?.Invoke(this, new EventArgs());
            return true;
        }

        /// <summary>
        /// Remove the last query condition
        /// </summary>
        public void RemoveLast()
        {
            if (_resultList.Count == 0 || _inputLexemsList.Count == 0)
            {
                _inputLexemsList.Clear();
                _resultList.Clear();
                return;
            }
            string lastInputLexem = _inputLexemsList[_inputLexemsList.Count - 1];
            if (_resultList.ContainsKey(lastInputLexem))
            {
                _resultList[lastInputLexem].Clear();
                _resultList.Remove(lastInputLexem);
                _inputLexemsList.RemoveAt(_inputLexemsList.Count - 1);
            }

            ConditionChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Clear all conditions
        /// </summary>
        public void Clear()
        {
            foreach (string key in _resultList.Keys)
            {
                _resultList[key].Clear();
            }
            _resultList.Clear();
            _inputLexemsList.Clear();
            ConditionChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Get conditions
        /// </summary>
        /// <returns></returns>
        public string[] GetConditions()
        {
            return _inputLexemsList.ToArray();
        }

        /// <summary>
        /// Service facade
        /// </summary>
        public IOfferService Service { get; }

        /// <summary>
        /// User has attempt to add duplicated value 'template'
        /// </summary>
        public event EventHandler<StringEventArgs> ConditionExists;
        public event EventHandler ConditionChanged;
        public event EventHandler SearchBegin;
        public event EventHandler SearchEnd;
    }
}
