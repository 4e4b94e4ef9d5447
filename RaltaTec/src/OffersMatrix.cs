/*
 * Indexes offer rows three ways at once: by product code, by partner id and by active state. Each
 * index is its own OffersKeyCollection, whose key function reads the row or its document. Load
 * fills all three indexes from every offer document of a service, and LoadEnabledOffers fills them
 * only from active documents; both clear first. AddRange and Remove keep the three indexes in step
 * afterwards. Select looks rows up by product code, either passed through the service's price sort
 * or filtered to given documents.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RaltaTec
{
    /// <summary>
    /// Матрица предложений, используется для выборки совпадений для конкретных предложений по ProductID и по фильтрам
    /// </summary>
    public class OffersMatrix
    {
        IOfferService _service;

        OffersKeyCollection<string> _productDict;
        OffersKeyCollection<int> _partnersDict;
        OffersKeyCollection<bool> _activeDict;

        private string GetOfferProductCode(IOfferRow row)
        {
            // Rows with no product share the key "0", so Select("0") returns every unmatched row.
            if(row.ProductID == null)
            {
                return "0";
            }
            return row.ProductID.ToString();
        }

        private int GetOfferPartnerID(IOfferRow row)
        {
            return row.Document.GetPartnerID();
        }

        private bool GetOfferActive(IOfferRow row)
        {
            // Active means the row's document is not disabled; the key is read at the moment the
            // row is added.
            return !row.Document.Disabled;
        }

        public OffersMatrix()
        {
            _productDict = new OffersKeyCollection<string>()
            {
                OnGetKey = GetOfferProductCode
            };
            _partnersDict = new OffersKeyCollection<int>() { OnGetKey = GetOfferPartnerID };
            _activeDict = new OffersKeyCollection<bool>() { OnGetKey = GetOfferActive };
        }

        public void Clear()
        {
            _productDict.Clear();
            _partnersDict.Clear();
            _activeDict.Clear();
        }

        public void Load(IOfferService service)
        {
            Clear();
            _service = service;
            // A null service leaves the matrix empty after the Clear above.
            if (_service == null) return;

            foreach (var doc in _service.OfferDocuments)
            {
                int count = doc.Rows.Count;
                for (int i = 0; i < count; i++)
                {
                    _productDict.Add(doc.Rows[i]);
                    _partnersDict.Add(doc.Rows[i]);
                    _activeDict.Add(doc.Rows[i]);
                }
            }
        }

        public void LoadEnabledOffers(IOfferService service)
        {
            Clear();
            _service = service;
            if (_service == null) return;

            foreach (var doc in _service.OfferDocuments.GetActiveDocuments())
            {
                int count = doc.Rows.Count;
                for (int i = 0; i < count; i++)
                {
                    _productDict.Add(doc.Rows[i]);
                    _partnersDict.Add(doc.Rows[i]);
                    _activeDict.Add(doc.Rows[i]);
                }
            }
        }

        /// <summary>
        /// Each index recomputes the row's key, so a row must be removed before its product,
        /// partner or document state changes; otherwise it is looked up under the new key and stays
        /// under the old one.
        /// </summary>
        public void Remove(IOfferRow[] rows)
        {
            for (int i = 0; i < rows.Length; i++)
            {
                _productDict.Remove(rows[i]);
                _partnersDict.Remove(rows[i]);
                _activeDict.Remove(rows[i]);
            }
        }

        /// <summary>
        /// Does not check for rows already present; a row added twice is listed twice in each
        /// index, though Select returns it once because the result goes through a HashSet.
        /// </summary>
        public void AddRange(IOfferRow[] rows)
        {
            for (int i = 0; i < rows.Length; i++)
            {
                _productDict.Add(rows[i]);
                _partnersDict.Add(rows[i]);
                _activeDict.Add(rows[i]);
            }
        }

        public List<IOfferRow> Select(string productKey)
        {
            var list = new List<IOfferRow>();
            // The HashSet drops duplicate references and has no set order, so the
            // SortOfferRowsByPrice call decides the order of the result.
            list.AddRange( _productDict.Select(productKey));
            OfferServiceBase.SortOfferRowsByPrice(list);
            return list;
        }

        /// <summary>
        /// Keeps only rows whose document is in docs and leaves them unsorted, unlike the overload
        /// above; an empty docs array gives an empty list.
        /// </summary>
        public List<IOfferRow> Select(string productKey, IOfferDocument[] docs)
        {
            var list = new List<IOfferRow>();
            foreach (var row in _productDict.Select(productKey))
            {
                if (docs.Contains(row.Document))
                {
                    list.Add(row);
                }
            }
            return list;
        }
    }

    /// <summary>
    /// Maps each key computed by OnGetKey to the rows that produced it; a key is present only while
    /// its list is non-empty.
    /// </summary>
    class OffersKeyCollection<T>
    {
        public delegate T GetKey(IOfferRow row);


        /// <summary>
        /// Делегат получения ключа сопоставления
        /// </summary>
        public GetKey OnGetKey;

        /// <summary>
        /// Словарь сопоставлений товар-предложения, при наличии товара - один список без сортировки.
        /// </summary>
        public Dictionary<T, List<IOfferRow>> OfferDictionary { get; }

        public OffersKeyCollection()
        {
            OfferDictionary = new Dictionary<T, List<IOfferRow>>();
        }

        /// <summary>
        /// Очищает матрицу
        /// </summary>
        public void Clear()
        {
            OfferDictionary.Clear();
        }

        public void Add(IOfferRow offer)
        {
            // OnGetKey must be set before Add or Remove is called.
            T key = OnGetKey(offer);
            if (OfferDictionary.ContainsKey(key))
            {
                OfferDictionary[key].Add(offer);
            }
            else
            {
                var list = new List<IOfferRow>();
                list.Add(offer);
                OfferDictionary.Add(key, list);
            }
        }

        public void Remove(IOfferRow offer)
        {
            T key = OnGetKey(offer);
            if (OfferDictionary.ContainsKey(key))
            {
                if (OfferDictionary[key].Contains(offer))
                {
                    // List.Remove takes out one occurrence only, so a row added twice needs two
                    // Remove calls.
                    OfferDictionary[key].Remove(offer);
                    // Emptied keys are dropped so that ContainsKey in Select means there really
                    // are rows.
                    if (OfferDictionary[key].Count == 0)
                    {
                        OfferDictionary.Remove(key);
                    }
                }
            }
        }

        public HashSet<IOfferRow> Select(T key)
        {
            if (OfferDictionary.ContainsKey(key))
            {
                // Returns a copy, so callers may change the set without touching the index.
                return new HashSet<IOfferRow>(OfferDictionary[key]);
            }
            return new HashSet<IOfferRow>();
        }

        /// <summary>
        /// Returns the union of the rows under each given key; keys not present are skipped and a
        /// null array yields an empty set. For keys [1, 2] holding rows {a, b} and {b, c}, the
        /// result is {a, b, c}.
        /// </summary>
        public HashSet<IOfferRow> Select(T[] keys)
        {
            if(keys == null)
            {
                return new HashSet<IOfferRow>();
            }

            List<IOfferRow> lst = new List<IOfferRow>();
            for (int i = 0; i < keys.Length; i++)
            {
                if (OfferDictionary.ContainsKey(keys[i]))
                {
                    lst.AddRange(OfferDictionary[keys[i]]);
                }
            }
            return new HashSet<IOfferRow>(lst);
        }

    }
}
